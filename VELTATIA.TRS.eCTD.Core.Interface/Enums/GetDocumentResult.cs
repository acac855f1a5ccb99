/*
 * Lists the outcomes a document fetch can report: success, failure, cancellation, not found, and
 * specific content, permission, version and rendition errors.
 */
namespace VELTATIA.TRS.eCTD.Core.Interface.Enums
{
    public enum GetDocumentResult
    {
        Successed,
        Failed,
        Cancelled,
        NotFound,
        NoRendition,
        ContentTypeMissing,
        PermissionsError,
        VersionError,
        DmsObjectOrContentMissingError,
        DmsRenditionRecordError,
        UnKnown
    }
}
