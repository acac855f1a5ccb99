/*
 * Names the node kinds of the ELNEREN tree; StudyFolder is 0, the value of an unset field.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum ELNERENNodeType
    {
        StudyFolder,
        CategoryFolder,
        Category,
        StudyLeaf,
        StudyInfo,
        LeafContent,
        Identifier,
        Site,
        FileTag
    }
}
