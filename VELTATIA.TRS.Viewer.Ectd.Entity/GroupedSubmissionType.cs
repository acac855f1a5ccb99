/*
 * Data-contract grouping kinds for a submission. Their values are implicit and follow declaration
 * order, from Normal at 0 to NonPrimarySubmission at 21.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract]
    public enum GroupedSubmissionType
    {
        /// <summary>
        /// Normal is 0, so a field of this type that is never set reads as Normal. NotGroupType has
        /// the same value, so it compares equal to Normal.
        /// </summary>
        [EnumMember]
        Normal,

        [EnumMember]
        Primary,

        [EnumMember]
        NonPrimary,
        [EnumMember]
        CLM,
        [EnumMember]
        ChildOfGroupedSubmission,
        [EnumMember]
        HideInNavigation,
        [EnumMember]
        Mixed,
        [EnumMember]
        NDA,
        /// <summary>
        /// None is 8, not 0, so it is not the default value.
        /// </summary>
        [EnumMember]
        None,
        [EnumMember]
        NonpriSubmisson,
        [EnumMember]
        RelatedSubmission,
        [EnumMember]
        TapeBackup,
        [EnumMember]
        Workspace,
        [EnumMember]
        PR,
        [EnumMember]
        NPR,
        [EnumMember]
        LitigationCategory,
        [EnumMember]
        GroupedChild,
        [EnumMember]
        GroupingGroup,
        [EnumMember]
        ChildSubmission,
        [EnumMember]
        Grouped,
        [EnumMember]
        BodStudy,
        [EnumMember]
        NonPrimarySubmission,
        /// <summary>The type the viewer's agents read a submission in no group under: the same type as Normal.</summary>
        NotGroupType = Normal
    }
}
