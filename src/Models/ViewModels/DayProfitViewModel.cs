/*
 * One day's profit summary: the date, the record count and the total gold.
 */
using System;

namespace CalviVel.Models.ViewModels
{
    public class DayProfitViewModel
    {
        public DateTime Day { get; set; }
        public int TotalRecords { get; set; }
        public long TotalGold { get; set; }
    }
}
