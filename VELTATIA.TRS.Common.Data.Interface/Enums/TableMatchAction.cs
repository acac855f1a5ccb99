/*
 * Match outcomes; Include is 0 and so the default.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum TableMatchAction
    {
        Include,
        IncludeChildren,
        ExcludeIncludeChildren,
        Exclude
    }
}
