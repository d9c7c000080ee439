/*
 * Roll control page: the current roll and its id, a time setting, a replay flag, a stream string
 * and the Tai and Xiu totals.
 */
using CalviVel.Models;

namespace CalviVel.Models.ViewModels
{
    public class RollingControlModel
    {
        public TblRoll CurentRoll { get; set; }
        public int CurrentRollID { get; set; }
        public int TimeSet { get; set; }
        public int Replay { get; set; }
        public string WebStream { get; set; }
        public int TotalTai { get; set; }
        public int TotalXiu { get; set; }
    }
}
