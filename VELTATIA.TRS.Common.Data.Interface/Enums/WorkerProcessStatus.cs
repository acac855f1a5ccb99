/*
 * Worker process states; FinishedWithErrors is 0, so an unset status reads as that rather than as
 * Idle, which is 2.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum WorkerProcessStatus
    {
        FinishedWithErrors,
        FinishedSuccessfully,
        Idle,
        Working,
        Preworking,
        Cancelled,
        Failed,
        Cleanup,
        Closed,
        Successful,
        Completed
    }
}
