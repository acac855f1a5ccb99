/*
 * Represents one node of a submission tree and derives from ModelBase, so it can sit in another
 * node's Children list. It mixes numeric keys to parent, folder, submission and referenced nodes
 * with leaf file data, DMS location, version and lifecycle fields. It also holds image strings,
 * study data, error-leaf details and section lock state. Its two nullable PDF flags are left out
 * of JSON when null under both Newtonsoft.Json and System.Text.Json.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// IsLeaf is a plain flag set by whoever builds the node; it is not derived from Children.
    /// </summary>
    public class LeafNode : ModelBase
    {
        /// <summary>
        /// Key is a string, while ParentId, FolderNodeKey and SubmissionKey are 64-bit numbers that
        /// read 0 when not set.
        /// </summary>
        public string Key { get; set; }
        public long ParentId { get; set; }
        public long FolderNodeKey { get; set; }
        public long SubmissionKey { get; set; }
        public string Sequence { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string FullTitle { get; set; }
        /// <summary>
        /// SortOrder is a double, so fractional values are possible, such as 1.5 between 1 and 2.
        /// </summary>
        public double SortOrder { get; set; }
        public long DmsRenditionKey { get; set; }
        public string CheckSum { get; set; }
        public string LeafID { get; set; }
        public string Operation { get; set; }
        public string ModifiedFile { get; set; }
        public string ModifiedFileID { get; set; }
        public string XlinkHref { get; set; }
        /// <summary>
        /// LifecycleOrigin is a long, while Operation and LeafNodeStatus are plain strings here;
        /// LeafObjectModel uses the LeafStatus type for status instead.
        /// </summary>
        public long LifecycleOrigin { get; set; }
        public string LeafNodeStatus { get; set; }
        /// <summary>
        /// The reference keys point to another leaf and its submission, and both read 0 when unset.
        /// </summary>
        public long ReferenceLeafNodeKey { get; set; }
        public long ReferenceSubmissionKey { get; set; }
        public long NodeGroupKey { get; set; }
        public string LeafType { get; set; }
        public string Filetag { get; set; }
        public string SiteId { get; set; }
        public string FileLocator { get; set; }
        public string FullName { get; set; }
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string ContentType { get; set; }
        public string VersionLabel { get; set; }
        public string ReferencePath { get; set; }
        public string InitialId { get; set; }
        public string VersionId { get; set; }
        public string Module { get; set; }
        /// <summary>
        /// SequenceNumber is an int beside the string Sequence, and nothing here keeps the two in
        /// step.
        /// </summary>
        public int SequenceNumber { get; set; }
        public string BindVersion { get; set; }
        public string LatestVersion { get; set; }
        /// <summary>
        /// The image properties are strings, one per icon shown for file type, link, file status,
        /// operation, comments and group submission.
        /// </summary>
        public string FileTypeImage { get; set; }
        public string LinkFileImage { get; set; }
        public string FileStatusImage { get; set; }
        public string OperationImage { get; set; }
        public string CommentsImage { get; set; }
        public string GroupSubmissionImage { get; set; }
        public string CompiledPdfVersion { get; set; }

        public bool IsCurrent { get; set; }
        public bool IsCompiled { get; set; }

        /// <summary>
        /// Being bool?, this property has a third state, null. Newtonsoft.Json's
        /// NullValueHandling.Ignore and System.Text.Json's WhenWritingNull both turn null into an
        /// absent property, while true and false are still written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? IsPdfRenditionAvailable { get; set; }

        /// <summary>
        /// The same rule applies here: null leaves IsNewVersionAvailable out of the output.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? IsNewVersionAvailable { get; set; }


        public bool IsLeaf { get; set; }
        public bool HasComments { get; set; }
        public string StudyName { get; set; }
        public string StudyTitle { get; set; }
        public string StudyId { get; set; }
        public string StudyLeafCount { get; set; }
        public string StudySequence { get; set; }
        /// <summary>
        /// Children is typed as IList&lt;ModelBase&gt;, so it can hold any ModelBase subtype and
        /// not only LeafNode. It starts null.
        /// </summary>
        public IList<ModelBase> Children { get; set; }
        public ELNERENNodeType ElnerenNodeType { get; set; }
        public string Property { get; set; }
        /// <summary>
        /// IsErrorLeaf is a separate bool from the ErrorLeaf and ErrorLeafId strings, and none of
        /// the three is derived from the others.
        /// </summary>
        public bool IsErrorLeaf { get; set; }
        public string ErrorLeaf { get; set; }
        public string ErrorLeafId { get; set; }

        /// <summary>
        /// Both lock flags default to false.
        /// </summary>
        public bool IsSectionLocked { get; set; }
        public bool IsSectionOwner { get; set; }

        public bool DraftDocument { get; set; }
    }
}
