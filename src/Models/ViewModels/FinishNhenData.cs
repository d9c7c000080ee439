/*
 * Carries one roll's finish data: two roll IDs, a win value and three win-type integers.
 */
namespace CalviVel.Models.ViewModels
{
    public class FinishNhenData
    {
        public int Rollid { get; set; }
        public int roll_id_xiu_nhen { get; set; }
        public int win_xiu_nhen { get; set; }
        public int winType_xiu_nhen1 { get; set; }
        public int winType_xiu_nhen2 { get; set; }
        public int winType_xiu_nhen3 { get; set; }
    }
}
