/*
 * Data shapes for the dossier view: comment records with their history and audit rows, folder
 * nodes built from an XML tree, and leaf descriptions. Most types only carry values. FolderNode's
 * XML constructor walks up from an element to its enclosing body element and builds two
 * slash-separated paths. CommentViewer's copy constructor copies a chosen subset of fields from
 * another comment.
 */
using System;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class CommentAuditTrailDialogModel
    {
        /// <summary>
        /// ActionDate is a string here, unlike the nullable DateTime in CommentHistory, so this
        /// model holds display text rather than a date value.
        /// </summary>
        public string ActionBy { get; set; }
        public string ActionDate { get; set; }
        public string Action { get; set; }
    }

    public class CommentHistory
    {
        public long HistoryKey
        {
            get;
            set;
        }
        public long CommentKey
        {
            get;
            set;
        }
        public long ActionCode
        {
            get;
            set;
        }
        public string UserName
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, so a history row can exist without an action date.
        /// </summary>
        public DateTime? ActionDate
        {
            get;
            set;
        }
        public string ReasonForChange
        {
            get;
            set;
        }
        public string StringResourceId
        {
            get;
            set;
        }
        public string Param0
        {
            get;
            set;
        }
        public string Param1
        {
            get;
            set;
        }
        public string Param2
        {
            get;
            set;
        }
        public string Param3
        {
            get;
            set;
        }
        public string Param4
        {
            get;
            set;
        }
        public string Param5
        {
            get;
            set;
        }
    }

    public class CommentViewer
    {
        public long CommentKey { get; set; }
        public long ID { get; set; }
        public long UserKey { get; set; }
        public long AssignedUserKey { get; set; }
        public long DossierKey { get; set; }
        public long ApplicationId { get; set; }
        public string LeafId { get; set; }
        public string SectionPath { get; set; }
        public long ParentKey { get; set; }
        public string Subject { get; set; }
        public string Note { get; set; }
        public string AttachedFile { get; set; }
        public long Status { get; set; }
        public long Type { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime UpdatedDate { get; set; }

        /// <summary>
        /// 0 -> public comment
        /// 1 -> private comment
        /// </summary>
        public long AccessType { get; set; }
        public long AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string SequenceNumber { get; set; }
        public object Tag { get; set; }
        public long IsDeleted { get; set; }

        public long AssignedUserId { get; set; }

        public string AssignedUserName { get; set; }

        /// <summary>
        /// Module ID or Package ID depend on Submission system.
        /// </summary>
        public string Module { get; set; }

        public long LeafNodeKey { get; set; }

        public string CommentAssignTo { get; set; }

        public long SubmissionKey { get; set; }

        public bool IsRestoreable { get; set; }

        /// <summary>
        /// Leaves every member at its default, so the object is filled through the property
        /// setters.
        /// </summary>
        public CommentViewer()
        {

        }

        /// <summary>
        /// Construct
        /// </summary>
        public CommentViewer(CommentViewer comment)
        {
            // ID is taken from the source's CommentKey, not from its ID, so the copy's ID always
            // equals its CommentKey.
            this.CommentKey = comment.CommentKey;
            this.Subject = comment.Subject;
            this.ID = comment.CommentKey;
            this.ParentKey = comment.ParentKey;
            this.LeafId = comment.LeafId;
            this.Note = comment.Note;
            this.SequenceNumber = comment.SequenceNumber;
            this.Status = comment.Status;
            this.Type = comment.Type;
            this.UpdatedDate = comment.UpdatedDate;
            this.AccessType = comment.AccessType;
            this.AttachedFile = comment.AttachedFile;
            this.CreationDate = comment.CreationDate;
            this.SectionPath = comment.SectionPath;
            this.AuthorId = comment.AuthorId;
            this.AuthorName = comment.AuthorName;
            this.AssignedUserId = comment.AssignedUserId;
            this.AssignedUserName = comment.AssignedUserName;
            this.LeafNodeKey = comment.LeafNodeKey;

            // Members not assigned here keep their defaults in the copy: UserKey, AssignedUserKey,
            // DossierKey, ApplicationId, Tag, IsDeleted, Module, CommentAssignTo and
            // IsRestoreable. A null argument throws NullReferenceException on the first read.
            this.SubmissionKey = comment.SubmissionKey;
        }

    }

    public class FolderNode
    {
        /// <summary>
        /// GuidId
        /// </summary>
        public string GuidId { get; set; } = Guid.NewGuid().ToString();

        public FolderNode()
        { }

        public FolderNode(XElement xmlNode, string nodePath)
        {
            // Both paths start at the element itself. NodeNamePath starts from the given nodePath.
            // TemplateNodeIdPath starts from the element's own templatenodeid, or empty when that
            // attribute is missing.
            this.NodeName = this.NodeNamePath = nodePath;
            this.Title = xmlNode.Attribute("title") == null ? string.Empty : xmlNode.Attribute("title").Value;
            this.TemplateNodeIdPath = this.TemplateNodeId = xmlNode.Attribute("templatenodeid") == null ? string.Empty : xmlNode.Attribute("templatenodeid").Value; ;
            var tmp = xmlNode.Parent;
            // Example: a table element with templatenodeid T1 sits in a section with
            // templatenodeid S1 inside body, and nodePath is table[0]. One pass gives NodeNamePath
            // section/table[0] and TemplateNodeIdPath S1/T1, then tmp becomes body and the loop
            // stops. The string comparison matches only a body name with no namespace. Neither
            // body nor anything above it enters the paths, and a root element skips the loop.
            while (tmp != null && tmp.Name != "body")
            {
                var defaultNodeName = GetXmlNodeName(tmp);
                // An ancestor without templatenodeid contributes its prefixed or local name from
                // GetXmlNodeName instead.
                var referenceId = tmp.Attribute("templatenodeid") == null ? defaultNodeName : tmp.Attribute("templatenodeid").Value;
                // This uses the XName string, which puts a namespace in braces before the local
                // name when there is one. The template-id fallback uses the prefix:local form
                // instead.
                this.NodeNamePath = tmp.Name?.ToString() + "/" + this.NodeNamePath;
                this.TemplateNodeIdPath = referenceId + "/" + this.TemplateNodeIdPath;
                tmp = tmp.Parent;
            }
        }

        /// <summary>
        /// if have prefix of current node will return preifix name with local name
        /// </summary>
        /// <param name="node"></param>
        public string GetXmlNodeName(XElement node)
        {
            // A null element yields an empty string instead of throwing.
            if (node == null)
            {
                return string.Empty;
            }

            var tagprefix = node.GetPrefixOfNamespace(node.Name.Namespace);

            // With a prefix w declared for the element's namespace, an element p gives w:p.
            // Without a prefix in scope, it gives just p.
            return string.IsNullOrEmpty(tagprefix) ? node.Name.LocalName : tagprefix + ":" + node.Name.LocalName;
        }

        public string NodeName { get; set; }

        public string Title { get; set; }

        public string TemplateNodeId { get; set; }

        /// <summary>
        /// Represent the own node name path /body/table[0]
        /// </summary>
        public string NodeNamePath { get; set; }

        /// <summary>
        /// Whole Tree Path
        /// </summary>
        public string TemplateNodeIdPath { get; set; }
    }

    public abstract class LeafBase
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string NodeType { get; set; }

        public string Extension { get; set; }

        /// <summary>
        /// Indicates whether a TreeViewItem has at least one child.
        /// </summary>
        public bool HasChildren { get; set; }
    }

    public class LeafProperty
    {
        public string LeafId;
        public string UniqueId;
        public string FileVdPath;
        public string LeafPath;
        public string Extension;
        public string ModifiedFile;
        public string Operation;
        public string SequenceNumber;
        public string XlinkHref;
        public string Version;
        public bool IsExpand;
        public bool IsLeafCycle;
        public string Metadata;

        /// <summary>
        /// PriorLeafId
        /// </summary>
        public string PriorLeafId;
        /// <summary>
        /// Typed as object, so readers must cast it to whatever type the code that set it stored.
        /// </summary>
        public object LeafStatus;
        /// <summary>
        /// Element in LOD XML versioned by Leaf Life cycle
        /// </summary>
        public bool IsleafReferenceLeaf;

        public string Groupedsubmissiontype;

        public string StudyId;

        public string SiteId;

        public string FileTag;

        public string FileTagTitle;

        public string FileTagDeprecated;

        /// <summary>
        /// To store the TOC element Index to check leaf removal in SVNL - Japan
        /// </summary>
        public string TOCIndex;

        /// <summary>
        /// Tag For which culture the Leaf thas created - Japan
        /// </summary>
        public string Country;
    }
}
