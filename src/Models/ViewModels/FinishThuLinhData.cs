/*
 * Holds posted integers for finishing a roll: two roll ids, a win value and five win-type values.
 */
namespace CalviVel.Models.ViewModels
{
    public class FinishThuLinhData
    {
        public int Rollid { get; set; }
        public int roll_id_wt_tl { get; set; }
        public int win_wt_tl { get; set; }
        public int winType_wt_tl1 { get; set; }
        public int winType_wt_tl2 { get; set; }
        public int winType_wt_tl3 { get; set; }
        public int winType_wt_tl4 { get; set; }
        public int winType_wt_tl5 { get; set; }
    }
}
