namespace CalviVel.Models.ViewModels
{
    public class ImportGoldByAdminViewModel
    {
        public string AdminImport_Username { get; set; }
        public int AdminImport_NumberOfGold { get; set; }
        public string AdminImport_ReasonForImport { get; set; }
    }
}
