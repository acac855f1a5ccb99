/*
 * Settable fields only, describing one rendition and the DMS version it belongs to.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A DMS rendition of a document as the client sees it.
    /// </summary>
    public class DmsRenditionModel
    {
        public long ID { get; set; }
        public string InitialID { get; set; }
        /// <summary>
        /// These three are nullable, so null means unknown and must be told apart from zero or
        /// false.
        /// </summary>
        public long? DmsVersionKey { get; set; }
        public string ContentType { get; set; }
        public bool? IsPrimaryRendition { get; set; }
        public long? PageCount { get; set; }
        public string ReferencePath { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// IsPdf is stored apart from ContentType; nothing here derives one from the other.
        /// </summary>
        public bool IsPdf { get; set; }
        public string Volume { get; set; }
        public string Dms { get; set; }
        public string VersionLabel { get; set; }
        public string VersionID { get; set; }
    }
}
