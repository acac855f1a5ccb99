using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum JobQueueStatus
    {
        Ready,
        Wait,
        Completed,
        Failed,
        InProcess,
        InProgress,
        Succeeded,
        Processing,
        Pending,
        Sendnow,
        Waiting
    }
}
