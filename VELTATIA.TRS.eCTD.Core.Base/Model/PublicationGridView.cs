/*
 * Carries one row of publication data: four strings plus a numeric long identifier.
 */
namespace VELTATIA.TRS.eCTD.Core.Base.Model
{
    public class PublicationGridView
    {
        public string Category { get; set; }
        public string Product { get; set; }
        public string PublicationType { get; set; }
        public string PublicationName { get; set; }
        public long PublicationID { get; set; }
    }
}
