/*
 * Sheet colours numbered 0 to 19 in declared order, so Pink is the default and White is 19.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum SheetColor
    {
        Pink,
        Yellow,
        Blue,
        Green,
        Buff,
        Goldenrod,
        Red,
        Clear,
        Gray,
        Ivory,
        Orange,
        Cyan,
        Magenta,
        Black,
        Turquoise,
        Violet,
        Brown,
        Gold,
        Silver,
        White
    }
}
