/*
 * Xiu bet post: user id, gold amount, both running totals as long, and a map string.
 */
namespace CalviVel.Models.ViewModels
{
    public class PlayXiuData
    {
        public string UserID { get; set; }
        public int XiuTransactionGold { get; set; }
        public long PlayTai { get; set; }
        public long PlayXiu { get; set; }
        public string PlayMap { get; set; }
    }
}
