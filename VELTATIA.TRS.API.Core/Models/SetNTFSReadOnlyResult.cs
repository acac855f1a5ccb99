/*
 * Outcome of a read-only request: success, message or error, folder path and DMS type.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class SetNTFSReadOnlyResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
        public string FolderPath { get; set; }
        public string DmsType { get; set; }
    }
}
