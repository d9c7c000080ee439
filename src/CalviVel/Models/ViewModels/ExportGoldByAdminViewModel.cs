namespace CalviVel.Models.ViewModels
{
    public class ExportGoldByAdminViewModel
    {
        public string AdminExport_Username { get; set; }
        public int AdminExport_NumberOfGold { get; set; }
        public string AdminExport_ReasonForExport { get; set; }
    }
}
