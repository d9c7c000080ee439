/*
 * Carries one roll's finish data: a roll ID, a second roll ID, a win value and five win-type
 * integers.
 */
namespace CalviVel.Models.ViewModels
{
    public class FinishKhiData
    {
        public int Rollid { get; set; }
        public int roll_id_wt_khi { get; set; }
        public int win_wt_khi { get; set; }
        public int winType_wt_khi1 { get; set; }
        public int winType_wt_khi2 { get; set; }
        public int winType_wt_khi3 { get; set; }
        public int winType_wt_khi4 { get; set; }
        public int winType_wt_khi5 { get; set; }
    }
}
