/*
 * Carries string inputs locating a document in a DMS, plus the requesting user and group name;
 * every property defaults to null.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class AnnotationDmsInfoRequestModel
    {
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string InitialID { get; set; }
        public string Version { get; set; }
        public string ContentType { get; set; }
        public string GroupName { get; set; }
        public string FileName { get; set; }
        public string CurrentUser { get; set; }
    }
}
