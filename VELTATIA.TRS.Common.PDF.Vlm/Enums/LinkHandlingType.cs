/*
 * Codes stored in a link record's Action field; they are numbered from 1001, so VCM_CONVERT is
 * 1010.
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum LinkHandlingType
    {
        VCM_CREATE=1001,
        VCM_UPDATE,
        VCM_DELETE,
        VCM_MIGRATE,
        VCM_RECONCILED,
        VCM_UNRECONCILED,
        VCM_FAILED_RECONCILE,
        VCM_EXPORT,
        VCM_IMPORT,
        VCM_CONVERT,
        VCM_TAKEOWNER,
        VCM_ARCHIVE
    }
}
