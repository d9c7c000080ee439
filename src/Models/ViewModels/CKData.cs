/*
 * A plain data carrier: an id, a Rollid, one int value and three string values.
 */
namespace CalviVel.Models.ViewModels
{
    public class CKData
    {
        public int id { get; set; }
        public int Rollid { get; set; }
        public int value_1 { get; set; }
        public string value_2 { get; set; }
        public string value_3 { get; set; }
        public string value_4 { get; set; }
    }
}
