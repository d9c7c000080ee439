/*
 * Profit report: today's and total profit, the opening balance, detail rows and a list of per-day
 * profits.
 */
using System.Collections.Generic;
using CalviVel.Models;

namespace CalviVel.Models.ViewModels
{
    public class ProfitViewModel
    {
        public long Today_Profit { get; set; }
        public IEnumerable<TblAccountProfit> Details { get; set; }
        public long First_Balance { get; set; }
        public List<DayProfitViewModel> Profits { get; set; }
        public long Total_Profit { get; set; }
    }
}
