namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
    /// <summary>
    /// The Custom Process Importance Enumeration is used by the PostPublishingProcess
    /// interface to indicate the importance of the tool and what should happen if
    /// a certain state of importance is returned.
    /// 
    /// This is an indicator only and should have its return value checked to exit
    /// the process completely.
    /// 
    /// </summary>
    public enum CustomProcessImportance
    {
        /// <summary>
        /// Importance is only a hint; the caller must still check the return value to decide
        /// whether to stop.
        /// </summary>
        Low,
        Normal,
        High,
        Essential,

        // Other names the post publishing processes use.
        NotImportant = Low,
        Important = Normal,
        VeryImportant = High
    }
}
