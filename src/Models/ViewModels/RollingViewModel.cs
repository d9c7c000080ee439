/*
 * Roll display: the current roll and its id, a note, and the Tai and Xiu totals.
 */
using CalviVel.Models;

namespace CalviVel.Models.ViewModels
{
    public class RollingViewModel
    {
        public TblRoll CurentRoll { get; set; }
        public int CurrentRollID { get; set; }
        public string RD_Note { get; set; }
        public int TotalTai { get; set; }
        public int TotalXiu { get; set; }
    }
}
