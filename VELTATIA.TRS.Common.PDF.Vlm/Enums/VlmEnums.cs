/*
 * VlmStatus gives status codes 1 to 6 stored on records; VlmUserType tells a user (1) from a group
 * (2).
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum VlmStatus
    {
        VlmStatusCreated = 1,
        VlmStatusUpdated,
        VlmStatusDeleted,
        VlmStatusReconciled,
        VlmStatusSuccessReload,
        VlmStatusMigrated

    }
    public enum VlmUserType
    {
        TYPE_USER=1,
        TYPE_GROUP
    }
}
