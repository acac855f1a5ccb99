/*
 * Queue model for task notifications. Each TaskNotificationQueueItem is one message for one
 * recipient, typed by TaskNotificationEventType and TaskNotificationType. It is scheduled by
 * ExecuteAt and tracked through TaskNotificationQueueStatus, an attempt count, the last error, the
 * lock owner and time, and the sent time.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    /// <summary>
    /// Unknown is 3, not 0, so an unset value reads as Remind.
    /// </summary>
    public enum TaskNotificationType
    {
        Remind = 0,
        DueDate = 1,
        Escalation = 2,
        Unknown = 3,
        Closed = 4,
        NewSubmission = 5,
        Alert = 6,
        Email = 7,
        EcoGroup = 8,
        Notification = 9
    }

    /// <summary>
    /// Pending is 0, so an item whose Status is never set counts as Pending.
    /// </summary>
    public enum TaskNotificationQueueStatus
    {
        Pending = 0,
        Processing = 1,
        Sent = 2,
        Failed = 3,
        Canceled = 4
    }

    /// <summary>
    /// Maps to TS_TASK_NOTIFICATION_QUEUE.
    /// Keep it simple: just enough fields for the email worker.
    /// </summary>
    public class TaskNotificationQueueItem
    {
        public long QueueId { get; set; }

        public TaskNotificationEventType EventType { get; set; }
        public TaskNotificationType NotificationType { get; set; }

        public long? TaskId { get; set; }
        public long? AssignmentId { get; set; }

        /// <summary>
        /// Recipient userId (TB_USER.USERID) to store for throttle.
        /// </summary>
        public long? RecipientUserId { get; set; }
        public string RecipientUserName { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Non-nullable: left unset it is DateTime.MinValue, which is earlier than any real time.
        /// </summary>
        public DateTime ExecuteAt { get; set; }

        public TaskNotificationQueueStatus Status { get; set; }

        public int AttemptCount { get; set; }

        public string LastError { get; set; }

        public string LockedBy { get; set; }
        public DateTime? LockedAt { get; set; }
        public DateTime? SentAt { get; set; }

        public string DedupKey { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string UpdatedBy { get; set; }
    }
}
