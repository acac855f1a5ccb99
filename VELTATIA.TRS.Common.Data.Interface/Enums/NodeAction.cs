/*
 * Node changes numbered 0 to 4 in order; None is 0.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum NodeAction
    {
        None,
        Deleted,
        Added,
        Reorder,
        Move
    }
}
