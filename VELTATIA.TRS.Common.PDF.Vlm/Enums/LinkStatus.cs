/*
 * Link status codes 1 to 6, in the same order as VlmStatus.
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum LinkStatus
    {
        VCM_STATUS_CREATEED = 1,
        VCM_STATUS_UPDATED,
        VCN_STATUS_DELETED,
        VCM_STATUS_RECONCILED,
        VCM_STATUS_SUCCESS_RELOAD,
        VCM_STATUS_MIGRATED

    }
}
