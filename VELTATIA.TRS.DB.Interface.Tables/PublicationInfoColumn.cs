/*
 * Upper-case, underscore-separated column names for publication info; several members differ from
 * their values, such as JobEndDate for END_DATE and NodeKey for TREENODEKEY.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class PublicationInfoColumn
    {
        public const string PublicationKey = "PUBLICATION_KEY";
        public const string ActionDate = "ACTION_DATE";
        public const string JobStatus = "JOB_STATUS";
        public const string JobEndDate = "END_DATE";
        public const string MaxJobKey = "MAX_JOB_KEY";
        public const string NodeKey = "TREENODEKEY";
        public const string LastQueuedDate = "LAST_QUEUED_DATE";
        public const string LastModifiedDate = "LAST_MODIFIED_DATE";
    }
}
