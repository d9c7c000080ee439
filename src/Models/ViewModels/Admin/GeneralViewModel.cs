/*
 * Data for an admin page: totals of gold held, imported and exported, with the import and export
 * rows as TblAccountGeneral lists.
 */
using System.Collections.Generic;
using CalviVel.Models;

namespace CalviVel.Models.ViewModels.Admin
{
    public class GeneralViewModel
    {
        public long Total_Have { get; set; }
        public long Total_Import { get; set; }
        public long Total_Export { get; set; }
        public IEnumerable<TblAccountGeneral> Imports { get; set; }
        public IEnumerable<TblAccountGeneral> Exports { get; set; }
    }
}
