/*
 * Lists ways bookmarks are included; with no explicit values, Document is 0 and the default, and
 * inserting a member renumbers every later one.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum BookmarkOptions
    {
        Document,
        Both,
        DoNotInclude,
        NodeAndBookmarks,
        LeafNodeOnly,
        CurrentLevel,
        CurrentLevelAndMerge,
        Merge,
        MergeAndCurrentLevel,
        IfBookmarks,
        SectionTitle,
        None,
        PublicationDefault,
        Inherit,
        Destination,
        NodeTitle
    }
}
