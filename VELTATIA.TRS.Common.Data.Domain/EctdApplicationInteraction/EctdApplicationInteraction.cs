/*
 * Plain data types that describe a tree of submission content. An application holds submissions,
 * and each submission holds a regional and an ICH node group. Node groups nest further node groups
 * and carry leaves, and each leaf points to its file record, its parent folders and, optionally,
 * another leaf. EctdNodeGroup is the only type with behaviour: a one-level lookup of child groups
 * by parent template node ID. Folders, leaves, node groups and leaf properties each refer to their
 * own type, so the data forms trees and chains rather than flat rows. Some collections start empty
 * and others stay null until assigned, so readers must check which before iterating.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction
{
    /// <summary>
    /// Top of the tree. ParseModules starts as an empty list, but Submissions and Children stay
    /// null until assigned. Children is typed as ModelBase, so it can hold EctdNodeGroup and
    /// SubmissionInteraction objects side by side, and a reader must test the runtime type before
    /// using their own members.
    /// </summary>
    public class ApplicationInteraction
         {
            public long Id { get; set; }
            public List<string> ParseModules { get; set; } = new List<string>();
            /// <summary>
            /// IsDeleted is a nullable int rather than a bool, so null, 0 and other numbers are
            /// distinct states; this class does not decide what each number means.
            /// </summary>
            public int? IsDeleted { get; set; }
            public DateTime? CreatedDate { get; set; }
            public string ApplicationName { get; set; }
            public int ApplicationNumber { get; set; }
            public string ApplicationType { get; set; }
            public string Description { get; set; }
            public IList<SubmissionInteraction> Submissions { get; set; }
            public IList<ModelBase> Children { get; set; }
         }

    /// <summary>
    /// Items is typed object, so it can hold any value, including null, and callers have to cast it
    /// back to whatever type was stored.
    /// </summary>
    public class MetaDataList
         {
            public string IchVersion { get; set; }
            public string DtdVersion { get; set; }
            public string DtdName { get; set; }
            public object Items { get; set; }
         }

    /// <summary>
    /// Base type for EctdNodeGroup and SubmissionInteraction. Because IsDeleted and CreatedDate are
    /// nullable, an unset object reports null rather than 0 or DateTime.MinValue.
    /// </summary>
    public class ModelBase
         {
            public long Id { get; set; }

            public int? IsDeleted { get; set; }

            public DateTime? CreatedDate { get; set; }
         }

    /// <summary>
    /// File record that a leaf reaches through FileObject. IsPdf is a plain bool and defaults to
    /// false. IsPrimaryRendition and PageCount are nullable, so an unset value there is null rather
    /// than false or 0.
    /// </summary>
    public class EctdDmsDocument
         {
            public long ID { get; set; }
            public long? DmsVersionKey { get; set; }
            public string ContentType { get; set; }
            public bool? IsPrimaryRendition { get; set; }
            public long? PageCount { get; set; }
            public string ReferencePath { get; set; }
            public string Name { get; set; }
            public bool IsPdf { get; set; }
            public string Volume { get; set; }
            public string Dms { get; set; }
            public string VersionID { get; set; }
            public string InitialID { get; set; }
            public string VersionLabel { get; set; }
            public string FullName { get; set; }
         }

    /// <summary>
    /// Folder node. ParentFolders and Ich_M32P4_Folders hold objects of this same type, so one
    /// folder can reference its chain of ancestors. None of the lists is created here, so each is
    /// null until assigned.
    /// </summary>
    public class EctdFolderObject
         {
            public string TemplateNodeID { get; set; }
            public string TemplateNodeName { get; set; }
            public EctdNodeGroup NodeGroup { get; set; }
            public Interface.Enums.FolderType FolderType { get; set; }
            public string FullTitle { get; set; }
            public long ID { get; set; }
	    public VELTATIA.TRS.Common.Data.Interface.Enums.Modules Module { get; set; }
            public List<EctdFolderObject> ParentFolders { get; set; }
            public List<EctdFolderObject> Ich_M32P4_Folders { get; set; }
            public string Name { get; set; }
            public string Title { get; set; }
            public bool Visible { get; set; }
            /// <summary>
            /// SortOrder is a double, so an order value can fall between two neighbours, such as
            /// 1.5 between 1 and 2.
            /// </summary>
            public double SortOrder { get; set; }
            public bool IsAdvancedTemplate { get; set; }
            /// <summary>
            /// StringCollection accepts duplicates and null entries, so callers cannot assume each
            /// variable appears once.
            /// </summary>
            public System.Collections.Specialized.StringCollection MetadataVariables { get; set; }
            public bool HasChildNodes { get; set; }
            public string SectionNumber { get; set; }
            public string ParentName { get; set; }
            public string ParentTemplateNodeID { get; set; }
         }

    /// <summary>
    /// Document leaf in the tree. FileObject carries the file record and ParentFolders the folder
    /// path. ReferenceLeaf holds another leaf of this same type, and nothing here stops the chain
    /// from looping back, so code that walks it should guard against cycles.
    /// </summary>
    public class EctdLeafObject
         {
            public VELTATIA.TRS.Common.Data.Interface.Enums.Modules Module { get; set; }
            public bool IsElneren { get; set; }
            public List<EctdFolderObject> ParentFolders { get; set; }
            public VELTATIA.TRS.Common.Data.Interface.Enums.LeafStatus LeafNodeStatus { get; set; }
            public string LeafID { get; set; }
            public string ModifiedFile { get; set; }
            public string ApplicationVersion { get; set; }
            public VELTATIA.TRS.Common.Data.Interface.Enums.Operation Operation { get; set; }
            public string Checksum { get; set; }
            public string HRef { get; set; }
            public EctdDmsDocument FileObject { get; set; }
            public EctdLeafObject ReferenceLeaf { get; set; }
            public string ApplicationName { get; set; }
            public VELTATIA.TRS.Common.Data.Interface.Enums.LeafType LeafType { get; set; }
            public string Title { get; set; }
            public string SectionNumber { get; set; }
            public double SortOrder { get; set; }
            public LeafProperties LeafProperties { get; set; }
            public string SubmissionName { get; set; }
            public string SubmissionElnerenVersion { get; set; }
            public string ElnerenVersion { get; set; }
            public string StudyId { get; set; }
            public string StudyTitle { get; set; }
            public List<EctdElnerenCategory> ElnerenCategories { get; set; }
            public List<EctdElnerenDocContents> ElnerenDocContents { get; set; }
            public string TreeParentFullPath { get; set; }
            public string Destination { get; set; }
            public long ID { get; set; }
            public string NodesExtensions { get; set; }
            public string SpecialFolders { get; set; }
            /// <summary>
            /// FolderSortOrder.SortOrder is a string, unlike the double SortOrder on leaves and
            /// folders. Numeric ordering therefore needs parsing, because compared as text "10"
            /// sorts before "9".
            /// </summary>
            public List<FolderSortOrder> FolderSortOders { get; set; }
            public string Langcode { get; set; }
            /// <summary>
            /// These two dates are not nullable, so an unset leaf reports DateTime.MinValue rather
            /// than null, unlike ModelBase.CreatedDate.
            /// </summary>
            public DateTime CreatedDate { get; set; }
            public DateTime EctdModifiedDate { get; set; }
        }

    public class FolderSortOrder
        {
            public string Name { get; set; }
            public string SortOrder { get; set; }
        }

    /// <summary>
    /// Every value is kept as text, including ValidityDate and CreationDate, so no format is
    /// checked here. DocumentDescriptions is a list of this same type, so properties can nest to
    /// any depth; it is null until assigned.
    /// </summary>
    public class LeafProperties
        {
            public string FileIndicator { get; set; }
            public string RegFileName { get; set; }
            public string RegDocCode { get; set; }
            public string RegDocName { get; set; }
            public string RegFileCode { get; set; }
            public string ValidityDate { get; set; }
            public string EntityName { get; set; }
            public string Details { get; set; }
            public string CreationDate { get; set; }
            public string AttEnumText { get; set; }
            public string AttKindEnumCode { get; set; }
            public string AttKindName { get; set; }
            public string DocId { get; set; }
            public string DocName { get; set; }
            public string SectionNumber { get; set; }
            public List<LeafProperties> DocumentDescriptions { get; set; }
            public string ActiveSubstanceName { get; set; }
            public string AuxiliarySubstanceName { get; set; }
            public string DrugProductName { get; set; }
            public string IndicationText { get; set; }
            public string ManufacturerName { get; set; }
            public string CheckSumType { get; set; }
        }

    public class EctdMetadataInteraction
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string AttributeName { get; set; }
    }

    public class EctdElnerenCategory
    {
        public string Name { get; set; }
        public string InfoType { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// ReferenceLeaf points to an EctdLeafObject, which in turn lists objects of this type in
    /// ElnerenDocContents, so the two types can reference each other.
    /// </summary>
    public class EctdElnerenDocContents
    {
        public string LeafId { get; set; }
        public string FileTag { get; set; }
        public string InfoType { get; set; }
        public string SiteId { get; set; }
        public EctdLeafObject ReferenceLeaf { get; set; }
    }

    /// <summary>
    /// Group node that nests further groups through NodeGroups and holds leaves through Leaves.
    /// Leaves starts as an empty list, while NodeGroups, ExtensionFolders, SpecialFolders and
    /// Properties are null until assigned. PrimarydNodeGroup points to another group of this same
    /// type.
    /// </summary>
    public class EctdNodeGroup : ModelBase
    {
        public string Text { get; set; }
        public string ParentTemplateNodeId { get; set; }
        public double SortOrder { get; set; }
        public string TemplateCategory { get; set; }
        public string PrimarySubmmisionKey { get; set; }
        public string TemplateName { get; set; }
        public string TemplateType { get; set; }
        public string TemplateVersion { get; set; }
        public System.Collections.Specialized.StringCollection MetadataVariables { get; set; }
        public List<EctdFolderObject> ExtensionFolders { get; set; }
        public List<EctdFolderObject> SpecialFolders { get; set; }
        public List<EctdLeafObject> Leaves { get; set; } = new List<EctdLeafObject>();
        public List<EctdNodeGroup> NodeGroups { get; set; }
        /// <summary>
        /// Returns the entries of NodeGroups whose ParentTemplateNodeId equals any given ID, in
        /// NodeGroups order, looking one level down only. Matching uses string ==, so it is
        /// case-sensitive, and a null ID matches groups whose parent ID is null. NodeGroups must be
        /// set first, or the loop throws NullReferenceException. Passing no IDs returns an empty
        /// list.
        /// </summary>
        public List<EctdNodeGroup> FindChildrenByTemplateNodeID(params string[] parentTemplateNodeIDs)
        {
            List<EctdNodeGroup> result = new List<EctdNodeGroup>();
            foreach (var item in this.NodeGroups)
            {
                // The inner loop has no break, so a repeated ID adds the same group again. For
                // example, parents "A", "B", "A" with IDs ("A", "A") give four results.
                foreach (var ID in parentTemplateNodeIDs)
                {
                    if (item.ParentTemplateNodeId == ID)
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }
        public double FirstChildSortOrder { get; set; }
        public double LastChildSortOrder { get; set; }
        public string SubmissionName { get; set; }
        public string SubmissionDestination { get; set; }
        public int SubmissionSequenceNumber { get; set; }
        public List<EctdMetadataInteraction> Properties { get; set; }
        public bool IsBelongToGroupSubmission { get; set; }
        public bool IsPrimarySubmission { get; set; }
        public bool IsNonPrimarySubmission { get; set; }
        public string PrimarySubmissionCompiledPath { get; set; }

        public string PrimarySequenceNumber { get; set; }
        public string PrimaryApplicationName { get; set; }
        public EctdNodeGroup PrimarydNodeGroup { get; set; }

        public string Application { get; set; }
    }

    /// <summary>
    /// Options for opening an application. Sequences, Module, ReadMode and ExpandNode are free text
    /// with no format enforced here, and UseCache and GetLockSection default to false when not set.
    /// </summary>
    public class OpenOption
    {
        public string SessionId { get; set; }
        public string ApplicationName { get; set; }
        public string Sequences { get; set; }
        public string Module { get; set; }
        public bool UseCache { get; set; }
        public string ReadMode { get; set; }
        public string ExpandNode { get; set; }
        public bool GetLockSection { get; set; }
    }

    /// <summary>
    /// Leaves starts as an empty dictionary using the default string comparer, which is
    /// case-sensitive, so keys that differ only in case are separate entries; calling Add with an
    /// existing key throws. LockSections is null until assigned.
    /// </summary>
    public class SubmissionInteraction : ModelBase
    {
        public Dictionary<string, List<EctdLeafObject>> Leaves { get; set; } = new Dictionary<string, List<EctdLeafObject>>();
        public string Name { get; set; }
        public string Description { get; set; }
        public long ApplicationKey { get; set; }
        public string SequenceNumber { get; set; }
        public string Destination { get; set; }
        public long PrimarySubmissionKey { get; set; }
        public EctdNodeGroup RegionalNodeGroup { get; set; }
        public EctdNodeGroup IchNodeGroup { get; set; }
        public long SubmissionID { get; set; }
        public List<LockSectionInteraction> LockSections { get; set; }
    }

    public class LockSectionInteraction
    {
        public string NodeName { get; set; }
        public long LockedBy { get; set; }
    }

    /// <summary>
    /// LeafID is a long here, whereas EctdLeafObject.LeafID is a string.
    /// </summary>
    public class UpdateLeafStatus
    {
        public long LeafID { get; set; }
        public Interface.Enums.LeafStatus UpdateStatus { get; set; }
    }

    /// <summary>
    /// Const values are copied into each assembly that uses them when that assembly is built, so a
    /// changed value reaches those assemblies only after they are rebuilt.
    /// </summary>
    public static class TreeViewTypeInteraction
    {
        public const string SINGLE_VIEW = "Single";
        public const string CUMULATIVE_VIEW = "CummulateTreeView";
        public const string RELATED_SEQUENCE_VIEW = "RelatedSequenceView";
        public const string RELATED_SEQUENCE_COMBOTREE = "RelatedSequenceCombotree";
        public const string CURRENT_VIEW = "CurrentView";

    }

}
