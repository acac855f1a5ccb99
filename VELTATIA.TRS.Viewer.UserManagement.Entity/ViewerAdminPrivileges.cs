/*
 * Gives each viewer administration privilege one bit of a 64-bit flag set, so a user's privileges
 * combine with | and are tested with &. The members take bits 0 to 45, each a distinct power of
 * two. The last members are aliases that reuse the value of an earlier member rather than adding
 * bits.
 */
using System;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>
    /// Viewer administration privileges of a user or group, stored as bit flags in one long
    /// (Security.Base.Privileges reads the members as long).
    /// </summary>
    [Serializable]
    [Flags]
    public enum ViewerAdminPrivileges : long
    {
        /// <summary>
        /// With value 0, None holds no bit; testing any flag against a set of 0 fails.
        /// </summary>
        None = 0,
        /// <summary>
        /// The 1L keeps every shift in 64-bit arithmetic.
        /// </summary>
        ViewerDmaManage = 1L << 0,
        ViewerPublish = 1L << 1,
        ViewerAnnotationAdd = 1L << 2,
        Viewer = 1L << 3,
        ViewerAnnotationAdminUpdate = 1L << 4,
        ViewerTocEdit = 1L << 5,
        ViewerTranslationAnnotationRemove = 1L << 6,
        ViewerRemove = 1L << 7,
        ViewerCreateSubmit = 1L << 8,
        ViewerUpdateSmsAuditTrailStatus = 1L << 9,
        ViewerRemoveAuditTrailEntry = 1L << 10,
        ViewerValidation = 1L << 11,
        ViewerVLM = 1L << 12,
        ViewerDossierPermanenetlyDelete = 1L << 13,
        ViewerDossierRestore = 1L << 14,
        ViewerAnnotationGroupManage = 1L << 15,
        ConfigWorkflow = 1L << 16,
        ReviewWorkflow = 1L << 17,
        AdjustEstarFlag = 1L << 18,
        ViewerECopy = 1L << 19,
        ESGNextGen = 1L << 20,
        ViewerDownloadRenditionFile = 1L << 21,
        ViewTaskAssignmentDashboard = 1L << 22,
        AcceptDocumentsForTaskManagement = 1L << 23,
        ManageAdvancedSearch = 1L << 24,
        CacheConfiguration = 1L << 25,
        ViewAdministration = 1L << 26,
        ViewJobs = 1L << 27,
        ViewCorrespondenceSettings = 1L << 28,
        ManageDossierClassification = 1L << 29,
        AdministerESGNextGen = 1L << 30,
        UpdateExistingWorkflow = 1L << 31,
        /// <summary>
        /// From bit 32 on the values fit only because of the long literal: with an int 1, 1
        /// &lt;&lt; 32 would wrap to 1 and collide with ViewerDmaManage.
        /// </summary>
        ExportDossierToc = 1L << 32,
        ViewLogin = 1L << 33,
        ManageRepositorySettings = 1L << 34,
        RunCacheData = 1L << 35,
        RunDataDiscovery = 1L << 36,
        ManageReviewWorkflow = 1L << 37,
        ManageSequenceManagement = 1L << 38,
        ShareDossier = 1L << 39,
        ConfigureSubtypes = 1L << 40,
        TaskAssignment = 1L << 41,
        RunValidationJob = 1L << 42,
        Configuration = 1L << 43,
        System = 1L << 44,
        /// <summary>
        /// Bit 45 is the highest in use; bits up to 62 stay free without touching the sign bit of
        /// the long.
        /// </summary>
        ActionT4ExporterAs = 1L << 45,
        // Names the license checks use for the privileges above
        ViewerVlmPrivilege = ViewerVLM,
        /// <summary>
        /// An alias has the same value as its target, so a name printed for such a value may be
        /// either one.
        /// </summary>
        ViewerEctdValidationPrivilege = ViewerValidation,
        ViewerEStarPrivilege = AdjustEstarFlag,
        ViewerECopyPrivilege = ViewerECopy,
        ViewerEsgNextGenPrivilege = ESGNextGen,
        TaskAssignmentPrivilege = TaskAssignment,
        ViewerWorkflowReviewPrivilege = ReviewWorkflow,
        ViewerWorkflowEditPrivilege = ConfigWorkflow,
    }
}
