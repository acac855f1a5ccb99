/*
 * Table content kinds; NotSet is 0, so an unset value reads as NotSet, and NONE is a separate
 * value, 9.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum TableContentType
    {
        NotSet,
        Toc,
        Structured,
        Plain,
        Default,
        HorizontalHeader,
        HorizontalVerticalHeader,
        VerticalHeader,
        Table_Of_Contents,
        NONE,
        TOF,
        TOL,
        TOT,
        Table,
        List,
        Figure,
        Transparency
    }
}
