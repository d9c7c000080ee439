/*
 * Gold amount and reason; an empty posted reason stays an empty string, not null.
 */
using System.ComponentModel.DataAnnotations;

namespace CalviVel.Models.ViewModels
{
    public class ImportGoldData
    {
        public int Numgold { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Reasonim { get; set; }
    }
}
