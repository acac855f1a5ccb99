/*
 * Names a driver, a volume and a document type for an attribute lookup.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class GetAttributeModel
    {
        public string DriverName { get; set; }
        public string VolumeName { get; set; }
        public string DocumentType { get; set; }
    }
}
