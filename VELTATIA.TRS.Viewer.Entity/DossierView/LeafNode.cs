/*
 * Holds one node of a dossier tree view, either a folder or a leaf document, with its display,
 * file, workflow, lifecycle, comment and lock data. Nodes link down through Children and up
 * through ParentNode. LifeCycleRelation records one lifecycle link of a leaf as plain strings.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class LeafNode
    {
        /// <summary>
        /// Starts every node with an empty Children list, so children can be added without a null
        /// check; the other lists start null.
        /// </summary>
        public LeafNode()
        {
            Children = new List<LeafNode>();
        }

        public string Index;
        public string TemplateNodeId;

        public string ParentId;
        public string ParentTemplateNodeId;
        /// <summary>
        /// Each new instance gets a fresh GUID string as its id until a caller assigns another.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Starts true for every node, even one with no children, and nothing here keeps it in step
        /// with Children.
        /// </summary>
        public bool HasChildren = true;
        public bool Status = false;

        public string Name;
        public string NodeName;

        public string ParentNodeId { get; set; }
        public string NodeType;
        public long EctdSubmissionKey;
        public bool IsReference = false;

        public long TrsLeafNodeId { get; set; }

        public string FullPath;
        public string Extension;

        public string CouCode { get; set; }

        /// <summary>
        /// Left null until a caller assigns a dictionary.
        /// </summary>
        public Dictionary<string, string> LanguageSubmissionTypes { get; set; }



        public string FullTitle { get; set; }

        public string Submission;
        public string LifeCycleStatus;

        public long SubmissionKey { get; set; }

        public string Metadata;
        public string Regional;
        public string LeafId;
        public string UniqueId;

        /// <summary>
        /// Together with the parent's Children list this makes the tree point both ways, so any
        /// walk that follows both links must stop itself.
        /// </summary>
        public LeafNode ParentNode { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string Value { get; set; } = "";

        public bool IsLeaf { get; set; }

        /// <summary>
        /// Visible and CanAccess both start true, so a node is shown and openable unless code turns
        /// these off.
        /// </summary>
        public bool Visible { get; set; } = true;

        public bool CanAccess { get; set; } = true;
        public string ToolTip { get; set; }

        public string ModifiedFile;

        public string XlinkHref;

        public string LifecycleOrigin { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<LifeCycleRelation> LifeCycleRelations { get; set; }

        public string Checksum;
        public string Version;

        /// <summary>
        /// Filled by the constructor, and assigning null here brings back the null case that the
        /// constructor otherwise removes.
        /// </summary>
        public List<LeafNode> Children { get; set; }


        public string UncPath { get; set; }
        public string DmsObjId { get; set; }
        public string PrimarySequenceNumber { get; set; }
        public long PrimaryDossierKey { get; set; }
        public int PrimarySubmissionKey { get; set; }

        public int WorkflowStatusId { get; set; }

        public string WorkflowStatusTitle { get; set; }

        public string WorkflowKey { get; set; }
        public string WorkflowTitle { get; set; }

        public WorkflowStatusEnum WorkflowStatus { get; set; }

        public WorkflowType WorkflowType { get; set; }

        public bool IsInheritWorkflow { get; set; }

        public string DocTitle { get; set; }

        public string DocName { get; set; }

        public bool IsChangeTitle { get; set; } = false;

        public bool IsShowCustomBlueColor { get; set; } = false;

        public bool HasComment { get; set; }
        public bool HasAnnotation { get; set; }

        /// <summary>
        /// Like UpdatedDescriptionTitle further down, this list starts null.
        /// </summary>
        public List<DescriptionTitle> DescriptionTitle { get; set; }
        public DocumentErrorCode ErrorCode { get; set; }

        public LockSection LockSection { get; set; }

        public bool IsFolderStructureNode { get; set; } = false;

        public bool IsExpand;

        public string PriorLeafId;

        public string Groupedsubmissiontype;

        public string ModuleNumber;

        public string LeafStatus;

        public string SortOrder { get; set; }

        public string ModifiedSequence { get; set; }

        public string ModifiedLeafId { get; set; }

        public string ReferenceDocumentId { get; set; }

        public string IntegrityCheck { get; set; }

        public bool CanAccessReferenceDoc { get; set; }

        public string PriorityNumberUpdateBy { get; set; }

        public string LifecycleIdList;

        public bool HasUpdateWorkflow { get; set; }

        public string UpdatedTitle { get; set; }

        public string SequenceTitleUpdated { get; set; }


        public List<DescriptionTitle> UpdatedDescriptionTitle { get; set; }

        /// <summary>
        /// Starts true, unlike the other flags with initializers here, which start false.
        /// </summary>
        public bool IsCompiled { get; set; } = true;
        public LifeCycleType LifeCycleType { get; set; }

        public string DocUpdatedTitle { get; set; }

        public long DossierKey { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime WorkflowModifiedDate { get; set; }
        public DateTime EctdModifiedDate { get; set; }
    }


    /// <summary>
    /// One lifecycle link of a leaf: its origin, the related id and the operation, all as strings.
    /// </summary>
    public class LifeCycleRelation
    {
        public string LifeCycleOrigin { get; set; }
        public string ID { get; set; }
        public string Operation { get; set; }
    }
}
