/*
 * Record of one submission's settings, derived from ModelBase. It holds identity (application key,
 * sequence number, locator id), ICH and regional versions, destination and default folders, a
 * status number, a privilege value and a set of boolean switches. It also carries lists of related
 * and relating sequence numbers, node groups and folders. The type has no logic of its own.
 */
#region

using VELTATIA.TRS.API.Core.Models;
using System;
using System.Collections.Generic;

#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class Submission : ModelBase
    {
        public long ApplicationKey { get; set; }
        public string SequenceNumber { get; set; }
        public string Description { get; set; }
        public string Destination { get; set; }
        public string DefaultCopyFolder { get; set; }
        public string DefaultOutputFolder { get; set; }
        /// <summary>
        /// Status is a 64-bit number, not an enum, so any value fits here.
        /// </summary>
        public long Status { get; set; }
        public string LocatorID { get; set; }
        public string IchVersion { get; set; }
        public string ElnerenVersion { get; set; }
        public string Region { get; set; }
        public string RegionVersion { get; set; }
        public bool SupportedRegion { get; set; }
        public bool IsBelongToGroupSubmission { get; set; }
        public bool IsPrimarySubmission { get; set; }
        public bool IsNonPrimarySubmission { get; set; }
        public bool IsELNERENRequired { get; set; }
        public bool IsNodeExtensionRequired { get; set; }
        /// <summary>
        /// These lists hold ints while SequenceNumber is a string, so comparing them needs a parse.
        /// Like NodeGroups and Folders, they stay null until assigned, so check for null before
        /// iterating.
        /// </summary>
        public IList<int> RelatedSequenceNumbers { get; set; }
        public IList<int> RelatingSequenceNumbers { get; set; }
        public IList<NodeGroup> NodeGroups { get; set; }
        public IList<FolderNode> Folders { get; set; }
        public Int64 Privilege { get; set; }
        /// <summary>
        /// As an int it reads 0 until set.
        /// </summary>
        public int MaxHrefLength { get; set; }
        public bool IsRegionMaxLengthAsGuideline { get; set; }
        public bool HasRelatedSequence { get; set; }
        public bool IsDisabledICHMetadata { get; set; }
        public bool IsSupportCustomProperty { get; set; }
        public string SpecificICHNodeGroup { get; set; }
        public bool HideICHEAEUFieldsForM1 { get; set; }
        /// <summary>
        /// If false, bypass checking import valid file type for submission
        /// </summary>
        public bool IsValidFileTypesRequired { get; set; }
        /// <summary>
        /// File Types regional
        /// </summary>
        public IEnumerable<string> ValidFileTypesRegional { get; set; }
        /// <summary>
        /// File Types ich
        /// </summary>
        public IEnumerable<string> ValidFileTypesICH { get; set; }
        /// <summary>
        /// If true, bypass checking locked section when updating lifecycle status
        /// </summary>
        public bool IsBypassCheckingLockedSection { get; set; }
    }
}
