/*
 * Workflow statuses numbered 0 to 17 with no gaps; NotStart is another name for NotStarted (0), so
 * both are the default, while Completed (3) and Complete (5) stay different values.
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public enum WorkflowStatusEnum
    {
        NotStarted = 0,
        InReview = 1,
        OnHold = 2,
        Completed = 3,
        None = 4,
        Complete = 5,
        Default = 6,
        InProgress = 7,
        NoSubStatus = 8,
        Draft = 9,
        Published = 10,
        Active = 11,
        All = 12,
        Available = 13,
        DeveloperMode = 14,
        Discard = 15,
        NA = 16,
        Undefined = 17,
        // The report's name for NotStarted
        NotStart = NotStarted
    }
}
