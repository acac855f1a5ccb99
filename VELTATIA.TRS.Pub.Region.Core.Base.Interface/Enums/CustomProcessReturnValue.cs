namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
    /// <summary>
    /// A custom process return value will indicate the success or failure
    /// of the processing tool as well as the result of the publication build
    /// that may take place.
    /// </summary>
    public enum CustomProcessReturnValue
    {
        /// <summary>
        /// Tells the main process the return success.
        /// </summary>
        Success,

        /// <summary>
        /// Tells the main process that the tool was cancelled and that the
        /// main process can continue (i.e. return Unspecified).
        /// </summary>
        Cancelled,

        /// <summary>
        /// Tells the main process to cancel and not run any tools, but to
        /// mark the publication build as successful (i.e. return Success).
        /// </summary>
        CancelAllProcesses,

        /// <summary>
        /// Tells the main process that the tool run failed, but to continue
        /// running the tools.  Also, mark the build as failed and not successful
        /// when finished (i.e. return Failure).
        /// </summary>
        Failed,

        /// <summary>
        /// Tells the main process that the tool has failed badly and to stop
        /// running any tools any not continue publishing.
        /// </summary>
        FailAllProcesses,

        /// <summary>
        /// Tells the main process that the tool failed for a reason severe enough
        /// that the publication build will not successfully complete.
        /// </summary>
        CriticalFailure,

        /// <summary>
        /// A generic return status indicating that the tool has completed and no
        /// return value is indicated.  The main process ignores this return value
        /// and continue running the next tool.
        /// </summary>
        Unspecified,

        // Other names the post publishing processes use.
        Completed = Success,
        Cancel = Cancelled,
        StopProcesses = CancelAllProcesses,
        Failure = Failed,
        FailureStopProcesses = FailAllProcesses,
        FailJob = CriticalFailure
    }
}
