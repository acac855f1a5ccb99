/*
 * Folder states numbered from 0 in declared order, New being the default; members that differ only
 * in case are separate values, for example NONE is 11 and None is 21.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum FolderStatus
    {
        New,
        Review,
        Validation,
        Submit,
        Locked,
        Draft,
        Finalized,
        Destoried,
        Finalize,
        DoesNotExist,
        Original_NodeGroup,
        NONE,
        Open,
        VALID,
        Pending,
        Unlocked,
        Compiled,
        PendingReview,
        InitialCompare,
        FinalReview,
        Active,
        None,
        Delete,
        NoTransaction,
        Deleted,
        Abandon,
        Normal,
        Standard
    }
}
