/*
 * Insert placement choices; BEFORE is 0 and so the default.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum InsertCriteria
    {
        BEFORE,
        AS_CHILD_FOLDER,
        Alphabetically,
        Top,
        BeforeTarget
    }
}
