using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum MasterPageType
    {
        Custom,
        Left,
        Delivered,
        PUBLICATION,
        PubDefault,
        VolDefault,
        Override,
        Publication,
        Volume,
        None,
        Global,
        Implicit,
        Local,
        LEFT
    }
}
