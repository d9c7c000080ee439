/*
 * Opening balance: an integer amount and its date kept as text.
 */
namespace CalviVel.Models.ViewModels
{
    public class FirstBalance
    {
        public int Init_Balance { get; set; }
        public string Init_Balance_Date { get; set; }
    }
}
