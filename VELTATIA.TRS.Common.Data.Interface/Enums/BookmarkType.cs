/*
 * Picks bookmark sources; Combined is 0 and the default, InheritFromPublication is 6.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum BookmarkType
    {
        Combined,
        AcrobatOrTrs,
        TrsOnly,
        AcrobatOnly,
        VlmOnly,
        VlmIfPresent,
        InheritFromPublication
    }
}
