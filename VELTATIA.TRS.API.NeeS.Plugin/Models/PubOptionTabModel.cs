/*
 * Holds tab options: a tab format string and its default, the master page and tab template IDs,
 * and whether a label is printed. The constructor takes the two format strings first and then the
 * IDs, unlike the property order, and it leaves IsChange false.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionTabModel
    {
        public string TabFormat { get; set; }
        public long MasterPageID { get; set; }
        public long TabTemplateID { get; set; }
        public string TabFormatDefault { get; set; }
        public bool PrintLabel { get; set; }
        public bool IsChange { get; set; }

        public PubOptionTabModel(string tabFormat, string tabFormatDefault, long masterPageID, long tabTemplateID, bool printLabel) {
            TabFormat = tabFormat;
            TabFormatDefault = tabFormatDefault;
            MasterPageID = masterPageID;
            TabTemplateID = tabTemplateID;
            PrintLabel = printLabel;
        }

        public PubOptionTabModel()
        {
        }
    }
}
