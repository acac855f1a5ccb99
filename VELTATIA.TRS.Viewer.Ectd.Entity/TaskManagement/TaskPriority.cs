namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    /// <summary>
    /// Starts at 1, so a default 0 is not a valid priority.
    /// </summary>
    public enum TaskPriority
    {
        High = 1,
        Normal = 2,
        Low = 3
    }
}
