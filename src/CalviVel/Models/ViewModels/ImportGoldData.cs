namespace CalviVel.Models.ViewModels
{
    public class ImportGoldData
    {
        public int Numgold { get; set; }
        public string Reasonim { get; set; }
    }
}
