/*
 * Table filter choices with plain sequential values 0 to 4; AllTables is the default.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum TableFilterFlags
    {
        AllTables,
        OnlyUsed,
        OmitFromTOC,
        OnlyUnused,
        SearchForTable
    }
}
