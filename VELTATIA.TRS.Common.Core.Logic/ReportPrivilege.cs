/*
 * Plain data holder for one report entry, carrying a numeric key, report name, product, category
 * and a checked flag.
 */
namespace VELTATIA.TRS.Common.Core.Logic
{
    public class ReportPrivilege
    {
        #region Properties
        public long Key { get; set; }
        public string ReportName { get; set; }
        public string Product { get; set; }
        public string Category { get; set; }
        public bool Checked { get; set; }
        #endregion
    }
}
