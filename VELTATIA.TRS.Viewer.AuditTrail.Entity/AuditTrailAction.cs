/*
 * Defines the action codes written into audit trail records, as string constants grouped by area:
 * users and groups, login failures, administration and access privileges, repositories,
 * correspondence settings, eCTD connections, subtype configuration, dossier and document access
 * and export, caching, transition and recalculation updates, favorites, submission, sequence and
 * dossier management, auto-assignment, and task management. The class has no state or methods. The
 * values are const, so each referencing assembly copies them in at compile time. A changed value
 * only reaches a caller once that caller is rebuilt.
 */
namespace VELTATIA.TRS.Viewer.AuditTrail.Entity
{
    /// <summary>
    /// Static, so it cannot be instantiated and only exposes the constants.
    /// </summary>
    public static class AuditTrailAction
    {
        /// <summary>
        /// Codes in this block are lowercase words joined by hyphens. Code that compares actions
        /// sees only these string values, never the field names.
        /// </summary>
        public const string USER_ADD = "user-add";
        public const string USER_MODIFY = "user-modify";
        public const string USER_CHANGE_PASSWORD = "user-change-password";
        public const string USER_DELETE = "user-delete";
        public const string USER_ENABLE = "user-enable";
        public const string USER_DISABLE = "user-disable";
        public const string USER_GROUP_ADD = "user-group-add";
        public const string USER_GROUP_DELTE = "user-group-delete";
        public const string GROUP_ADD = "group-add";
        public const string GROUP_MODIFY = "group-modify";
        public const string GROUP_DELETE = "group-delete";
        public const string GROUP_USER_ADD = "group-user-add";
        public const string GROUP_USER_DELETE = "group-user-delete";
        public const string USER_USERPREFERENCE_MODIFY = "user-userpreference-modify";
        /// <summary>
        /// This code is separate from LOGIN_FAILED_USER_DEACTIVATED below, so deactivating a user
        /// and a later refused login by that user stay distinguishable by value.
        /// </summary>
        public const string USER_DEACTIVATED = "user-deactivated";
        /// <summary>
        /// Three login outcomes each get their own code: a plain failure, a failure because the
        /// user is deactivated, and a user without permission to log in.
        /// </summary>
        public const string LOGIN_FAILED = "login-failed";
        public const string LOGIN_FAILED_USER_DEACTIVATED = "login-failed-user-deactivated";
        public const string NO_PERMISSION_TO_LOGIN = "no-permission-to-login";
        public const string USER_MAPPING_ADD = "user-mapping-add";
        public const string USER_MAPPING_MODIFY = "user-mapping-modify";
        public const string USER_MAPPING_DELETE = "user-mapping-delete";
        public const string USER_ADMINISTRATION_MODIFY = "user-administration-modify";
        /// <summary>
        /// This value does not start with "user-administration", so a prefix match on
        /// "user-administration" finds the line above but not this one.
        /// </summary>
        public const string USER_ADMINISTRATION_SUBMISSIONGATEWAY_UPDATE = "user-updatesubmissiongateway";
        public const string USER_VLM_ADMINISTRATION_MODIFY = "user-vlm-administration-modify";
        public const string GROUP_ADMINISTRATION_MODIFY = "group-administration-modify";
        public const string GROUP_VLM_ADMINISTRATION_MODIFY = "group-vlm-administration-modify";
        /// <summary>
        /// Access privilege changes are recorded separately for a single user and for a group.
        /// </summary>
        public const string ACCESS_PRIVILEGE_USER_MODIFY = "access-privilege-user-modify";
        public const string ACCESS_PRIVILEGE_GROUP_MODIFY = "access-privilege-group-modify";
        /// <summary>
        /// Repository add, modify, delete and set-status each have a plain code and a second code
        /// ending in "-tortenex". REPOSITORY_MODIFY_FROM_TORTENEX is a third, distinct modify
        /// value.
        /// </summary>
        public const string REPOSITORY_ADD = "repository-add";
        public const string REPOSITORY_MODIFY = "repository-modify";
        public const string REPOSITORY_MODIFY_FROM_TORTENEX = "repository-modify-from-tortenex";
        public const string REPOSITORY_DELETE = "repository-delete";
        public const string REPOSITORY_SET_STATUS = "repository-set-status";
        public const string REPOSITORY_ADD_TORTENEX = "repository-add-tortenex";
        public const string REPOSITORY_MODIFY_TORTENEX = "repository-modify-tortenex";
        public const string REPOSITORY_DELETE_TORTENEX = "repository-delete-tortenex";
        public const string REPOSITORY_SET_STATUS_TORTENEX = "repository-set-status-tortenex";
        /// <summary>
        /// Docbase, auto-validation and cache-refresh changes on a repository each have their own
        /// code instead of sharing REPOSITORY_MODIFY.
        /// </summary>
        public const string REPOSITORY_DOCBASE_MODIFY = "repository-docbase-modify";
        public const string REPOSITORY_AUTOVALIDATION_MODIFY = "repository-autovalidation-modify";
        public const string REPOSITORY_REFRESH_CACHE = "repository-refresh-cache";
        /// <summary>
        /// Correspondence settings come in three sets, dms, fd and vv, and each set has its own
        /// add, modify and delete code.
        /// </summary>
        public const string CORRESPONDENCE_SETTINGS_DMS_ADD = "correspondence-settings-dms-add";
        public const string CORRESPONDENCE_SETTINGS_DMS_MODIFY = "correspondence-settings-dms-modify";
        public const string CORRESPONDENCE_SETTINGS_DMS_DELETE = "correspondence-settings-dms-delete";
        public const string CORRESPONDENCE_SETTINGS_FD_ADD = "correspondence-settings-fd-add";
        public const string CORRESPONDENCE_SETTINGS_FD_MODIFY = "correspondence-settings-fd-modify";
        public const string CORRESPONDENCE_SETTINGS_FD_DELETE = "correspondence-settings-fd-delete";
        public const string CORRESPONDENCE_SETTINGS_VV_ADD = "correspondence-settings-vv-add";
        public const string CORRESPONDENCE_SETTINGS_VV_MODIFY = "correspondence-settings-vv-modify";
        public const string CORRESPONDENCE_SETTINGS_VV_DELETE = "correspondence-settings-vv-delete";
        /// <summary>
        /// eCTD connections have lifecycle codes (add, modify, delete), on/off codes (enable,
        /// disable) and a separate status code.
        /// </summary>
        public const string ECTD_CONNECTION_ADD = "ectd-connection-add";
        public const string ECTD_CONNECTION_MODIFY = "ectd-connection-modify";
        public const string ECTD_CONNECTION_DELETE = "ectd-connection-delete";
        public const string ECTD_CONNECTION_ENABLE = "ectd-connection-enable";
        public const string ECTD_CONNECTION_DISABLE = "ectd-connection-disable";
        public const string ECTD_CONNECTION_STATUS = "ectd-connection-status";
        public const string SUBTYPE_CONFIGURATION_ADD = "subtype-configuration-add";
        public const string SUBTYPE_CONFIGURATION_MOIFY = "subtype-configuration-new-modify";
        public const string SUBTYPE_CONFIGURATION_DELETE = "subtype-configuration-delete";
        public const string SUBTYPE_CONFIGURATION_ENABLE = "subtype-configuration-enable";
        public const string SUBTYPE_CONFIGURATION_DISABLE = "subtype-configuration-disable";
        /// <summary>
        /// Reordering a subtype configuration is logged as one move up or one move down, so a move
        /// of two positions produces two entries.
        /// </summary>
        public const string SUBTYPE_CONFIGURATION_MOVE_UP = "subtype-configuration-move-up";
        public const string SUBTYPE_CONFIGURATION_MOVE_DOWN = "subtype-configuration-move-down";
        public const string DOSSIER_CLASSIFICATION_MODIFY = "dossier-classification-modify";
        /// <summary>
        /// Opening, downloading and exporting are logged per object, so opening a dossier and
        /// opening a document inside it are two different codes.
        /// </summary>
        public const string DOSSIER_OPEN = "dossier-open";
        public const string DOCUMENT_OPEN = "document-open";
        public const string DOCUMENT_DOWNLOAD = "document-download";
        public const string SUBMISSON_DOWNLOAD = "submission-download";
        public const string EXPORT_SECTION = "export-section";
        public const string EXPORT_DOSSIER = "export-dossier";
        /// <summary>
        /// This is the only value here containing an uppercase letter ("allSeqs"), so a
        /// case-sensitive comparison must use it exactly as written.
        /// </summary>
        public const string EXPORT_DOSSIER_ALLSEQS = "export-dossier-allSeqs";
        public const string DOSSIER_DOWNLOAD = "dossier-download";
        public const string FOLDER_STRUCTURE_SUBMISSON_DOWNLOAD = "folder-structure-submission-download";
        public const string EXPORT_DOSSIER_LIST = "export-dossier-list";
        public const string SEND_DOSSIER_URL = "send-dossier-url";
        public const string EXPORT_CDIS = "export-cdis";
        public const string PASSWORD_SETTINGS_MODIFY = "password-settings-modify";
        /// <summary>
        /// Re-caching has both a success and a failure code. The manual cache and manual discovery
        /// codes below exist only as success codes.
        /// </summary>
        public const string RECACHE_DOSSIER_SUCCESSFUL = "recache-dossier-successful";
        public const string RECACHE_DOSSIER_FAILURE = "recache-dossier-failure";
        public const string MANUAL_CACHE_DOSSIER_SUCCESSFUL = "manual-cache-dossier-successful";
        public const string MANUAL_DISCOVERY_DOSSIER_SUCCESSFUL = "manual-discovery-dossier-successful";
        /// <summary>
        /// Transition and recalculation updates each have one code per level: dossier, sequence,
        /// section and document.
        /// </summary>
        public const string UPDATE_DOSSIER_TRANSITION_SUCCESSFUL = "update-dossier-transition-successful";
        public const string UPDATE_SEQUENCE_TRANSITION_SUCCESSFUL = "update-sequence-transition-successful";
        public const string UPDATE_SECTION_TRANSITION_SUCCESSFUL = "update-section-transition-successful";
        public const string UPDATE_DOCUMENT_TRANSITION_SUCCESSFUL = "update-document-transition-successful";
        public const string UPDATE_DOSSIER_RECALCULATE_SUCCESSFUL = "update-dossier-recalculate-successful";
        public const string UPDATE_SEQUENCE_RECALCULATE_SUCCESSFUL = "update-sequence-recalculate-successful";
        public const string UPDATE_SECTION_RECALCULATE_SUCCESSFUL = "update-section-recalculate-successful";
        public const string UPDATE_DOCUMENT_RECALCULATE_SUCCESSFUL = "update-document-recalculate-successful";
        /// <summary>
        /// This code separates document transitions made by interactive rules from the plain
        /// document transition code above.
        /// </summary>
        public const string UPDATE_DOCUMENT_TRANSITION_SUCCESSFUL_BY_INTERACTIVE_RULES = "update-document-transition-successful-by-interactive-rules";
        public const string SEQUENCE_UPDATE_DOCUMENT_TRANSITION_SUCCESSFUL_BY_INTERACTIVE_RULES_FAILURE = "sequence-update-document-transition-successful-by-interactive-rules";
        public const string SCAN_DOCUMENT = "scan-document";
        /// <summary>
        /// Favorite and unfavorite are separate values, so the current state comes from the latest
        /// of the two for an object.
        /// </summary>
        public const string FAVORITE = "favorite";
        public const string UNFAVORITE = "unfavorite";
        public const string SUBMIT_TO_ESG_NEXTGEN = "submit-to-esg-nextgen";
        /// <summary>
        /// These three values share the prefix "user-fdacenter", not "user-administration".
        /// </summary>
        public const string USER_ADMINISTRATION_FDAESGCENTER_SAVE = "user-fdacentersave";
        public const string USER_ADMINISTRATION_FDAESGCENTER_SAVE_WITHOUT_SUBTYPE = "user-fdacentersave-without-subtype";
        public const string USER_ADMINISTRATION_FDAESGCENTER_REMOVE = "user-fdacenter-remove";
        /// <summary>
        /// These four codes use dots instead of hyphens. Any code that splits or matches action
        /// codes on "-" will treat them differently from the rest.
        /// </summary>
        public const string SEQUENCE_MANAGEMENT_INACTIVE_WITH_ACTIVE = "sequence.management.inactive.with.active";
        public const string SEQUENCE_MANAGEMENT_INACTIVE_WITHOUT_ACTIVE = "sequence.management.inactive.without.active";
        public const string DOSSIER_MANAGEMENT_INACTIVE_WITH_ACTIVE = "dossier.management.inactive.with.active";
        public const string DOSSIER_MANAGEMENT_INACTIVE_WITHOUT_ACTIVE = "dossier.management.inactive.without.active";
        /// <summary>
        /// Rule codes, task status codes and the alert codes below all begin with
        /// "autoassignment-task-".
        /// </summary>
        public const string AUTOASSIGNMENT_RULE_ADD = "autoassignment-task-rule-add";
        public const string AUTOASSIGNMENT_RULE_DELETE = "autoassignment-task-rule-delete";
        public const string AUTOASSIGNMENT_RULE_MODIFY = "autoassignment-task-rule-modify";
        public const string AUTOASSIGNMENT_RULE_MODIFY_PRIORITY = "autoassignment-task-rule-modify-priority";
        public const string AUTOASSIGNMENT_TASK_STATUS_ADD = "autoassignment-task-stauts-add";
        public const string AUTOASSIGNMENT_TASK_STATUS_DELETE = "autoassignment-task-stauts-delete";
        public const string AUTOASSIGNMENT_TASK_STATUS_MODIFY = "autoassignment-task-stauts-modify";
        /// <summary>
        /// Each alert setting has its own code, and every alert value ends in "-modify".
        /// </summary>
        public const string AUTOASSIGNMENT_TASK_ALERT_DUEDATE = "autoassignment-task-alert-duedate-modify";
        public const string AUTOASSIGNMENT_TASK_ALERT_ESCALATETO = "autoassignment-task-alert-escalateto-modify";
        public const string AUTOASSIGNMENT_TASK_ALERT_AFTERDUEDATE = "autoassignment-task-alert-afterduedate-modify";
        public const string AUTOASSIGNMENT_TASK_ALERT_AUTOREMIDER = "autoassignment-task-alert-autoreminder-modify";
        public const string AUTOASSIGNMENT_TASK_ALERT_TOGROUP = "autoassignment-task-alert-togroup-modify";
        /// <summary>
        /// This value and TASKMANAGEMENT_CREATE_NEW_TASK differ only by a "-task" suffix. A prefix
        /// match on "task-management-create" therefore catches both, plus every create variant
        /// further down.
        /// </summary>
        public const string TASKMANAGEMENT_CREATE_TASK = "task-management-create";
        public const string TASKMANAGEMENT_CREATE_NEW_TASK = "task-management-create-task";
        public const string TASKMANAGEMENT_CREATE_TASK_MODULE = "task-management-create-task-module";
        /// <summary>
        /// The update codes follow the same pattern as create: "task-management-update" is a prefix
        /// of the three update values after it.
        /// </summary>
        public const string TASKMANAGEMENT_UPDATE_TASK = "task-management-update";
        public const string TASKMANAGEMENT_UPDATE_TASK_EXISTS = "task-management-update-task";
        public const string TASKMANAGEMENT_UPDATE_TASK_FIELD = "task-management-update-task-field";
        public const string TASKMANAGEMENT_UPDATE_TASK_MODULE = "task-management-update-task-module";
        /// <summary>
        /// Linking and unlinking RFIs and related tasks on an existing task each have an add and a
        /// remove code.
        /// </summary>
        public const string TASKMANAGEMENT_ADD_RFI = "task-management-add-rfi";
        public const string TASKMANAGEMENT_REMOVE_RFI = "task-management-remove-rfi";
        public const string TASKMANAGEMENT_ADD_RELATED_TASK = "task-management-add-related-task";
        public const string TASKMANAGEMENT_REMOVE_RELATED_TASK = "task-management-remove-related-task";
        /// <summary>
        /// While a task is being created, related tasks and RFI links are logged as a whole, per
        /// item, and as item updates, each with its own value.
        /// </summary>
        public const string TASKMANAGEMENT_CREATE_TASK_RELATED_TASK = "task-management-create-task-related-task";
        public const string TASKMANAGEMENT_CREATE_TASK_RELATED_TASK_ITEM = "task-management-create-task-related-task-item";
        public const string TASKMANAGEMENT_CREATE_TASK_LINK_RFI = "task-management-create-task-link-rfi";
        public const string TASKMANAGEMENT_CREATE_TASK_LINK_RFI_ITEM = "task-management-create-task-link-rfi-item";
        public const string TASKMANAGEMENT_CREATE_TASK_UPDATE_RELATED_TASK_ITEM = "task-management-create-task-update-related-task-item";
        public const string TASKMANAGEMENT_CREATE_TASK_UPDATE_LINK_RFI_ITEM = "task-management-create-task-update-link-rfi-item";
    }
}
