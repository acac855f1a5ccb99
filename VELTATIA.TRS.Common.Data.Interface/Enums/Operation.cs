/*
 * Operation kinds numbered from 0 in declaration order, so default(Operation) is Append; adding a
 * member mid-list renumbers the later ones.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum Operation
    {
        Append,
        Delete,
        Replace,
        NONE,
        NoOperation,
        Add,
        New,
        Deleted,
        NotSpecified,
        Create,
        /// <summary>
        /// This is 10, a separate member from Delete (1) and DELETE (11).
        /// </summary>
        delete,
        DELETE,
        INSERT,
        DeletedOperate,
        None,
        Modify,
        MoveUp,
        MoveDown,
        add,
        ADDED,
        UNCHANGED,
        MODIFIED,
        LifeCycle_Delete,
        OPERATION_NONE,
        NoModification,
        Reference,
        Copy,
        Undefined,
        DELETE_CHILD,
        Default
    }
}
