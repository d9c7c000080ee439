/*
 * Carries one roll's finish data: two roll IDs, a win value and three win-type integers.
 */
namespace CalviVel.Models.ViewModels
{
    public class FinishLamNgocData
    {
        public int Rollid { get; set; }
        public int roll_id_xiu_lamngoc { get; set; }
        public int win_xiu_lamngoc { get; set; }
        public int winType_xiu_ln1 { get; set; }
        public int winType_xiu_ln2 { get; set; }
        public int winType_xiu_ln3 { get; set; }
    }
}
