/*
 * Kinds of match rule; Prefix is 0 and so the default.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum TableMatchRuleType
    {
        Prefix,
        Regex,
        EntireMatch,
        Postfix,
        ContainsInside
    }
}
