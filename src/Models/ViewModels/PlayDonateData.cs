/*
 * Donation record keyed by ID for Entity Framework, with a time, amounts, a recipient and reasons;
 * empty posted Touser and Reasonim bind as empty strings, not null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CalviVel.Models.ViewModels
{
    public class PlayDonateData
    {
        [Key]
        public int ID { get; set; }
        public DateTime TransDateTime { get; set; }
        public int InputGoldForDonate { get; set; }
        public string ReasonForDonate { get; set; }
        public int Numgold { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Touser { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Reasonim { get; set; }
    }
}
