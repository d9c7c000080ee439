/*
 * Pairs two settings rows, one for import and one for export guidance.
 */
using CalviVel.Models;

namespace CalviVel.Models.ViewModels
{
    public class ImExGuideViewModel
    {
        public TblSettings ImportGuide { get; set; }
        public TblSettings ExportGuide { get; set; }
    }
}
