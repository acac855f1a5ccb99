/*
 * Leaf states numbered from 0 in declared order, so an unset value reads as Available; DEFAULT is
 * member 11, not the value an unset field takes.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum LeafStatus
    {
        Available,
        Locked,
        Current,
        New,
        Review,
        Replace,
        Draft,
        Finalized,
        Destoried,
        Attributes,
        Open,
        DEFAULT,
        Pending,
        Retired,
        Compiled,
        PendingReview,
        InitialCompare,
        FinalReview,
        STORED,
        STORED_UNREFERENCED,
        Normal,
        None,
        Accepted,
        Final,
        Native,
        Standard,
        Compile,
        Unspecified
    }
}
