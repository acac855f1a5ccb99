/*
 * Notification event codes with explicit numbers. ModuleOverDue is 7 and comes before TaskClosed
 * at 5, so the numbers, not the declaration order, identify each event.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    public enum TaskNotificationEventType
    {
        Unknown = 0,
        TaskDueSoon = 1,
        TaskOverdue = 2,
        TaskEscalated = 3,
        ModuleDueSoon = 4,
        ModuleOverDue = 7,
        TaskClosed = 5,
        NewSubmissionDossier = 6,
        Closed = 8,
        TaskAssigned = 9,
        NewSubmission = 10
    }
}
