/*
 * Three counts: total rolls, Tai and Xiu.
 */
namespace CalviVel.Models.ViewModels
{
    public class RollStatisticViewModel
    {
        public int Total_Rolls { get; set; }
        public int Total_Tai { get; set; }
        public int Total_Xiu { get; set; }
    }
}
