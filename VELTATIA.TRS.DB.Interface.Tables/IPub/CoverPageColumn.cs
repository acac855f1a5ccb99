/*
 * Column names for cover page rows in the IPub namespace, with DmsRenditionKey, MasterPageKey,
 * MasterPageType and CountAsPage columns.
 */
namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    public class CoverPageColumn
    {
        public const string CoverPageKey = "CoverPageKey";
        public const string DmsRenditionKey = "DmsRenditionKey";
        public const string MasterPageKey = "MasterPageKey";
        public const string MasterPageType = "MasterPageType";
        public const string CountAsPage = "CountAsPage";
    }
}
