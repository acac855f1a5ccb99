using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum JobQueuePriority
    {
        High,
        AboveNormal,
        Normal,
        BelowNormal,
        Low
    }
}
