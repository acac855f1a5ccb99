/*
 * Explorer grouping kinds; Publication_Type is 0 and PublicationType is 3.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum PubExplorerType
    {
        Publication_Type,
        Product,
        Category,
        PublicationType
    }
}
