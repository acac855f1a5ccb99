/*
 * Wraps one stored leaf row (EctdLeafnode) held in DataModel: most properties read and write its
 * columns directly, and a null numeric column reads as 0 or as the enum value 0. Rows are loaded
 * and saved through the injected leaf node repository, and leaves are built through the injected
 * factories, with Data2Object filling a leaf from a query row. Several methods pass this leaf's
 * rendition, href or title on to the leaves that refer to it, saving each one with UpdateDb. A set
 * of href helpers builds file paths, rewrites them to the naming rules and checks them against
 * those rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class LeafObject : NameObject, ILeafObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LeafObject));

        [InjectionConstructor]
        public LeafObject()
        {
        }

        /// <summary>
        /// The ID is the row's LeafNodeKey. Replacing DataModel therefore replaces the ID too, and
        /// InsertDb writes the newly stored key back through this setter.
        /// </summary>
        public override long ID
        {
            get { return DataModel.LeafNodeKey; }
            set { DataModel.LeafNodeKey = value; }
        }

        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        /// <summary>Longest href a leaf may have.</summary>
        protected const int MaxHrefLength = 180;

        /// <summary>
        /// The leaf type goes into the default empty row. The repository and factory members marked
        /// Dependency are filled in only by the container, so a leaf built with this constructor
        /// has them only if they are assigned.
        /// </summary>
        public LeafObject(LeafType type)
            : this()
        {
            LeafType = type;
        }

        [Dependency]
        public Func<ILeafObject> CreateLeafObjectService { get; set; }

        [Dependency]
        public Func<IFolderObject> CreateFolderObjectService { get; set; }

        [Dependency]
        public Func<ISubmission> CreateSubmissionService { get; set; }

        /// <summary>The submission that the row a leaf was read from names (see Data2Object).</summary>
        private Lazy<ISubmission> _rowSubmission;

        /// <summary>Raised when the life cycle of the leaf changes.</summary>
        public event LeafLifeCycleModifiedDelegate LifeCycleModified;

        /// <summary>
        /// Path, relative to a file of another sequence, by which a leaf of this sequence is referred to:
        /// the leaf in the sequence's index.xml. Regional leaves override it with their regional file.
        /// </summary>
        protected virtual string GetLeafPath(Modules module, string region, string subName, string leafId, string href)
        {
            // Only the sequence name and the leaf id shape the result. For example, subName "0003"
            // and leafId "a12" give "../0003/index.xml#a12".
            return string.Format("../{0}/index.xml#{1}", subName, leafId);
        }

        /// <summary>
        /// The match ignores case. Null, empty or unknown text gives Operation.New, so a row with
        /// no stored operation reads as New.
        /// </summary>
        private static Operation ParseOperation(string operation)
        {
            Operation result;
            return Enum.TryParse(operation, true, out result) ? result : Operation.New;
        }

        /// <summary>
        /// Only the first table is read. Each row becomes a new leaf from the factory and is filled
        /// through Data2Object, so every leaf gets its row submission. A null set, or one with no
        /// tables, gives an empty list.
        /// </summary>
        private ArrayList ToLeafObjects(DataSet ds)
        {
            ArrayList leaves = new ArrayList();
            if (ds == null || ds.Tables.Count == 0)
                return leaves;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                ILeafObject leaf = CreateLeafObject();
                leaf.Data2Object(row);
                leaves.Add(leaf);
            }
            return leaves;
        }

        public event EventHandler Updated;
        public virtual IEnumerable Links { get; protected set; }
        public virtual IEnumerable<ILeafHyperLink> HyperLinks { get; protected set; }
        public virtual long LifeCycleOrigin
        {
            get { return DataModel.LifecycleOrigin ?? 0; }
            set { DataModel.LifecycleOrigin = value; }
        }
        public virtual string ModifiedFile
        {
            get { return DataModel.ModifiedFile; }
            set { DataModel.ModifiedFile = value; }
        }
        public virtual string ModifiedFileID { get; set; }
        public virtual LeafStatus LeafNodeStatus
        {
            get { return (LeafStatus)(DataModel.LeafNodeStatus ?? 0); }
            set { DataModel.LeafNodeStatus = (long)value; }
        }
        public virtual IDmsDocument FileObject { get; protected set; }
        public virtual IDmsRendition DmsRendition { get; set; }
        public virtual Operation Operation
        {
            get { return ParseOperation(DataModel.Operation); }
            // The operation is stored as its enum name, which ParseOperation reads back.
            set { DataModel.Operation = value.ToString(); }
        }
        public virtual string Checksum
        {
            get { return DataModel.Checksum; }
            set { DataModel.Checksum = value; }
        }
        public virtual LeafType LeafType
        {
            get { return (LeafType)(DataModel.LeafType ?? 0); }
            set { DataModel.LeafType = (long)value; }
        }
        public virtual FileLocator FileLocator
        {
            get { return (FileLocator)(DataModel.FileLocator ?? 0); }
            set { DataModel.FileLocator = (long)value; }
        }
        public virtual bool IgnoreUnderscores { get; set; }
        public virtual bool AutoRenameFiles { get; set; }
        public virtual bool HasOpenComments { get; set; }
        public virtual bool HasComments { get; set; }
        public virtual bool IsModifiedFileInPathFormat { get; protected set; }
        public virtual string BindVersion { get; set; }
        public virtual string xlinkHref
        {
            get { return DataModel.XlinkHref; }
            set { DataModel.XlinkHref = value; }
        }
        public virtual bool IsPrimaryLeaf { get; set; }
        public virtual bool ReplacedByALC { get; set; }
        public virtual ILeafObject ReferenceLeaf { get; protected set; }
        public virtual IFolderObject ParentFolder { get; set; }
        public virtual long NodeGroupKey
        {
            get { return DataModel.NodeGroupKey ?? 0; }
            set { DataModel.NodeGroupKey = value; }
        }
        public virtual string LeafID
        {
            get { return DataModel.LeafId; }
            set { DataModel.LeafId = value; }
        }
        public virtual string FileTag
        {
            get { return DataModel.FileTag; }
            set { DataModel.FileTag = value; }
        }
        public virtual bool EnableIchNamingCheck { get; set; }
        public virtual string SiteId
        {
            get { return DataModel.SiteId; }
            set { DataModel.SiteId = value; }
        }
        public virtual Modules Module
        {
            // With no parent folder the module is None. That value also goes into LeafIdPath.
            get { return ParentFolder?.Module ?? Modules.None; }
        }
        public virtual double SortOrder
        {
            get { return DataModel.SortOrder ?? 0; }
            set { DataModel.SortOrder = value; }
        }
        public virtual long DmsRenditionKey
        {
            get { return DataModel.DmsRenditionKey ?? 0; }
            set { DataModel.DmsRenditionKey = value; }
        }
        public virtual string LeafPrefix { get; protected set; }
        public virtual long ReferenceLeafNodeKey
        {
            get { return DataModel.ReferenceLeafNodeKey ?? 0; }
            set { DataModel.ReferenceLeafNodeKey = value; }
        }
        public virtual string Title
        {
            get { return DataModel.Title; }
            set { DataModel.Title = value; }
        }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual long FolderNodeKey
        {
            get { return DataModel.FolderNodeKey; }
            set { DataModel.FolderNodeKey = value; }
        }
        public virtual ILeafObject ModifiedLeaf { get; protected set; }
        public virtual ILeafObject ModifiedLeafPreserveLeafID { get; protected set; }
        public virtual string LeafIdPath
        {
            get { return GetLeafPath(Module, Submission?.Region, Submission?.Name, LeafID, xlinkHref); }
        }
        public virtual ArrayList ReferencedLeafs { get; protected set; }
        public virtual CollectionBase EctdConfigs { get; set; }
        public virtual string ApplicationVersion { get; set; }
        public virtual string CompiledPdfVersion { get; set; }
        public virtual ISubmission ModifiedSubmission { get; set; }
        public virtual ILeafBookmark[] Bookmarks { get; protected set; }
        public virtual string ModifiedSequence { get; protected set; }
        public virtual SqlInt64 PropertyKey
        {
            // A null column maps to SqlInt64.Null, and SqlInt64.Null is stored back as null.
            get { return DataModel.PropertyKey.HasValue ? new SqlInt64(DataModel.PropertyKey.Value) : SqlInt64.Null; }
            set { DataModel.PropertyKey = value.IsNull ? null : value.Value; }
        }
        public virtual string GetOriginalLeafID()
        {
            // A positive lifecycle origin wins. For example, origin 42 gives "42", and origin 0
            // gives the leaf's own LeafID.
            return LifeCycleOrigin > 0 ? LifeCycleOrigin.ToString() : LeafID;
        }
        /// <summary>True for the leaf types that only point at another leaf.</summary>
        protected virtual bool IsReferenceType(LeafType type)
        {
            return type == LeafType.Reference || type == LeafType.Ref || type == LeafType.ReferenceLeaf;
        }
        /// <summary>
        /// Only a leaf that is not itself a reference passes its rendition on. The referring leaves
        /// are those the repository finds by this leaf's ID. A leaf that already has the same
        /// rendition key is not written again. Each changed leaf is saved on its own, so a failure
        /// partway through leaves the earlier ones saved.
        /// </summary>
        public virtual void UpdateDmsRenditionOfReferenceLeafs()
        {
            // The leaves referring to this one show the same document.
            if (IsReferenceType(LeafType))
                return;
            foreach (ILeafObject referenceLeaf in GetReferencedLeafs(ID))
            {
                if (referenceLeaf.DmsRenditionKey == DmsRenditionKey)
                    continue;
                referenceLeaf.DmsRenditionKey = DmsRenditionKey;
                referenceLeaf.DmsRendition = DmsRendition;
                referenceLeaf.UpdateDb();
            }
        }
        /// <summary>
        /// A referring leaf with an empty href is left as it is, and so is one that already has the
        /// computed href. Each changed leaf is saved on its own.
        /// </summary>
        public virtual void UpdateHrefOfReferenceLeafs()
        {
            if (IsReferenceType(LeafType))
                return;
            foreach (ILeafObject referenceLeaf in GetReferencedLeafs(ID))
            {
                string href = GetNewHrefForReferenceLeafs(this, referenceLeaf);
                if (string.IsNullOrEmpty(referenceLeaf.HRef) || referenceLeaf.HRef == href)
                    continue;
                referenceLeaf.HRef = href;
                referenceLeaf.UpdateDb();
            }
        }
        /// <summary>
        /// With no main leaf, the referring leaf's own href comes back unchanged.
        /// </summary>
        public virtual string GetNewHrefForReferenceLeafs(ILeafObject mainLeaf, ILeafObject referencedLeaf)
        {
            // Hrefs are relative to the sequence folder: a reference in another sequence goes up to the main leaf's one.
            if (mainLeaf == null)
                return referencedLeaf?.HRef;
            ISubmission mainSubmission = mainLeaf.Submission;
            ISubmission referenceSubmission = referencedLeaf?.Submission;
            if (mainSubmission == null || referenceSubmission == null || mainSubmission.ID == referenceSubmission.ID)
                return mainLeaf.HRef;
            // For example, a main leaf in sequence "0001" with href "m1/doc.pdf", seen from
            // another submission, gives "../0001/m1/doc.pdf". The same submission, or an unknown
            // one, gets "m1/doc.pdf".
            return string.Format("../{0}/{1}", mainSubmission.Name, mainLeaf.HRef);
        }
        public virtual ArrayList GetReferencedLeafs(long leafid)
        {
            return ToLeafObjects(GetDBLeafNodeRepository().GetLeafsbyRefKey(leafid));
        }
        /// <summary>
        /// Example: folder path "m1/eu/" and file "Cover Letter.pdf" join to "m1/eu/Cover
        /// Letter.pdf". With the naming check on, GetNewHref turns this into
        /// "m1/eu/cover-letter.pdf". With the bypass flag, the joined path is stored unchanged.
        /// </summary>
        public virtual void PrepareHref(string fileName, bool isByPassNamingConvention = false)
        {
            string folderPath = ParentFolder?.LeafPath;
            string href = string.IsNullOrEmpty(folderPath) ? fileName : folderPath.TrimEnd('/') + "/" + fileName;
            xlinkHref = isByPassNamingConvention ? href : GetNewHref(href);
        }
        /// <summary>
        /// Only the referring leaves whose title differs are changed, and each one is saved on its
        /// own.
        /// </summary>
        public virtual void UpdateReferenceLeafName(string contentTitle)
        {
            // The leaves referring to this document take its content title.
            foreach (ILeafObject referenceLeaf in GetReferencedLeafs(ID))
            {
                if (referenceLeaf.Title == contentTitle)
                    continue;
                referenceLeaf.Title = contentTitle;
                referenceLeaf.UpdateDb();
            }
        }
        public virtual bool HasDependentLeaf()
        {
            // A missing submission, or a row without a submission key, passes 0 for that key.
            return GetDBLeafNodeRepository().HasDependentLeaf(Submission?.ApplicationKey ?? 0, DataModel.SubmissionKey ?? 0, ID);
        }
        public virtual string ReplaceInvalidCharacters(string href, string replacement)
        {
            // eCTD file names hold lower-case letters, digits, '-' and '_' ('.' before the extension and '/' between folders).
            if (string.IsNullOrEmpty(href))
                return href;
            System.Text.StringBuilder result = new System.Text.StringBuilder(href.Length);
            foreach (char c in href)
            {
                // Each disallowed character is swapped for the whole replacement text, which may
                // be empty or longer than one character. Upper-case letters stay here, since
                // lower-casing happens in GetNewHref. For example, "a b&c.pdf" gives "a-b-c.pdf",
                // and a non-ASCII letter such as 'é' is replaced as well.
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '/')
                    result.Append(c);
                else
                    result.Append(replacement);
            }
            return result.ToString();
        }
        public virtual string ReplaceInvalidCharacters(string href)
        {
            return ReplaceInvalidCharacters(href, "-");
        }
        public virtual string GetNewHref(string href)
        {
            return GetNewHref(href, EnableIchNamingCheck);
        }
        public virtual string GetNewHref(string href, bool enableNamingCheck)
        {
            // With an empty href, or with the naming check off, the href comes back exactly as
            // given.
            if (string.IsNullOrEmpty(href) || !enableNamingCheck)
                return href;
            return ReplaceInvalidCharacters(href.ToLowerInvariant());
        }
        public virtual DataSet GetReferenceLeafNodes(long leafId, long submisionId = 0)
        {
            return GetDBLeafNodeRepository().GetReferenceLeafNodes(leafId, submisionId);
        }
        /// <summary>
        /// The returned leaf gets its row set directly, not through Data2Object, so it has no row
        /// submission. Its Submission stays null until a parent folder is set. An unknown key gives
        /// null.
        /// </summary>
        public virtual ILeafObject GetLeafObject(long leafid)
        {
            EctdLeafnode row = GetDBLeafNodeRepository().Find(leafid);
            if (row == null)
                return null;
            ILeafObject leaf = CreateLeafObject();
            leaf.DataModel = row;
            return leaf;
        }
        public virtual ArrayList GetLeafObjects(long folderId)
        {
            return ToLeafObjects(GetDBLeafNodeRepository().GetLeafNodesbyFolderKey(folderId));
        }
        public virtual ArrayList GetLeafObjects(long submissionKey, LeafStatus[] leafStatus)
        {
            return ToLeafObjects(GetDBLeafNodeRepository().GetLeafsbySubmissionandNodeStatus(submissionKey, leafStatus.Select(s => (long)s)));
        }
        public virtual ArrayList GetLeafObjects(long submissionKey, LeafStatus[] leafStatus, string fileName)
        {
            return ToLeafObjects(GetDBLeafNodeRepository().GetLeafsbySubmissionNodeStatusandHref(submissionKey, leafStatus.Select(s => (long)s), fileName));
        }
        public virtual IDmsRendition GetDmsRenditionWithReference()
        {
            // A reference leaf shows the document of the leaf it refers to.
            if (DmsRendition != null || !IsReferenceType(LeafType) || ReferenceLeafNodeKey == 0)
                return DmsRendition;
            return GetLeafObject(ReferenceLeafNodeKey)?.DmsRendition;
        }
        public virtual bool IsDraftDocument(string InitialID)
        {
            IDmsRendition rendition = GetDmsRenditionWithReference();
            // The initial id must match exactly, including case, while the status "Draft" is
            // matched in any case. With no rendition, the answer is false.
            return rendition != null && string.Equals(rendition.InitialID, InitialID, StringComparison.Ordinal)
                && string.Equals(rendition.Status, "Draft", StringComparison.OrdinalIgnoreCase);
        }
        public virtual string DefaultDeletedLeafTitle { get; protected set; }
        public virtual bool AllowPDFVersionChange { get; protected set; }
        public virtual long LifeCycleOriginValue
        {
            get { return DataModel.LifecycleOrigin ?? 0; }
        }
        public virtual String InfoType { get; protected set; }
        public virtual IComment[] Comments { get; protected set; }
        public virtual bool CanFireLifeCycleModifiedEvent
        {
            get { return LifeCycleModified != null; }
        }
        public virtual bool? HasPdfRendition { get; set; }
        public virtual bool IsCompiled { get; protected set; }
        public virtual bool IsNewVersionAvailable { get; protected set; }
        public virtual bool IsPdfRenditionAvailable { get; protected set; }
        public virtual bool IsPlaceholder
        {
            get { return LeafType == LeafType.Placeholder || LeafType == LeafType.PlaceHolder; }
        }
        public virtual bool IsElneren
        {
            get { return LeafType == LeafType.Elneren || LeafType == LeafType.ELNEREN; }
        }
        public virtual string LatestVersion { get; set; }
        public virtual void CopyLinksTo(ILeaf targetSourceLeaf, ICopyLinkInfos copyLinkInfos, ITrsLogger logger)
        {
            // Each link of the leaf is made again from its copy (to the copy of its target, where there is
            // one); the leaf is paired with its copy once, so that links pointing at it are led to the copy.
            if (copyLinkInfos == null || copyLinkInfos.IsProcessed(this))
                return;
            ILeafObject target = targetSourceLeaf as ILeafObject;
            if (target != null)
                copyLinkInfos.AddLeaf(this, target);
            foreach (ILeafLink link in Links ?? new ILeafLink[0])
                link.CopyTo(targetSourceLeaf, copyLinkInfos, logger);
            copyLinkInfos.SetProcessed(this);
        }
        public virtual void FireLifeCycleModifiedEvent(ILeafObject leaf)
        {
            // The handlers receive the leaf passed in, which need not be this one.
            if (CanFireLifeCycleModifiedEvent)
                LifeCycleModified?.Invoke(leaf);
        }
        public virtual int GetBaseHashCode()
        {
            return base.GetHashCode();
        }
        public virtual StringCollection GetExistingSourceDocuments(string volume, string initialId, string versionLabel, string contentType, long id, bool application)
        {
            // "<sequence>/<href>" of every leaf of the submission (or of the whole application) using the document.
            DataSet ds = application
                ? GetDBLeafNodeRepository().GetSequenceandXlinkhrefforApplication(volume, initialId, versionLabel, contentType, id)
                : GetDBLeafNodeRepository().GetSequenceandXlinkhrefforSubmission(volume, initialId, versionLabel, contentType, id);
            StringCollection documents = new StringCollection();
            // Rows must have at least two columns: the first holds the sequence and the second the
            // href. For example, "0002" and "m1/doc.pdf" give "0002/m1/doc.pdf". A missing or too
            // narrow table gives an empty collection.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Columns.Count < 2)
                return documents;
            foreach (DataRow row in ds.Tables[0].Rows)
                documents.Add(string.Format("{0}/{1}", row[0], row[1]));
            return documents;
        }
        public virtual string GetFileNameFromHref(string href)
        {
            if (string.IsNullOrEmpty(href))
                return href;
            int slash = href.LastIndexOf('/');
            // For example, "m1/eu/doc.pdf" gives "doc.pdf", and an href with no slash comes back
            // whole.
            return slash < 0 ? href : href.Substring(slash + 1);
        }
        public virtual string GetHRef()
        {
            return xlinkHref;
        }
        public virtual string GetModifiedFile(ILifeCycleFolder parentLCFolder)
        {
            // The path of the leaf this one modifies, found in the life cycle of its folder; empty when none.
            ILeafObject ancestor = parentLCFolder?.GetFirstAncestor(this);
            // With no life cycle folder, or no ancestor in it, the result is empty rather than
            // null.
            return ancestor?.LeafIdPath ?? string.Empty;
        }
        public virtual bool IsValidHref(string href)
        {
            return IsValidHref(href, EnableIchNamingCheck);
        }
        public virtual bool IsValidHref(string href, bool enableNamingCheck)
        {
            return IsValidHref(href, MaxHrefLength, enableNamingCheck);
        }
        public virtual bool IsValidHref(string href, int maxLength)
        {
            return IsValidHref(href, maxLength, EnableIchNamingCheck);
        }
        public virtual bool IsValidHref(string href, int maxLength, bool enableNamingCheck)
        {
            // The length limit holds whether or not the naming check is on: a 181-character href
            // always fails against MaxHrefLength, and so does an empty one. Under the check,
            // "m1/Doc.pdf" fails because of its capital letter, while "m1/doc.pdf" passes.
            if (string.IsNullOrEmpty(href) || href.Length > maxLength)
                return false;
            if (!enableNamingCheck)
                return true;
            // ICH naming: lower case, and only the characters ReplaceInvalidCharacters keeps.
            return href == href.ToLowerInvariant() && ReplaceInvalidCharacters(href) == href;
        }
        public virtual bool Parse(string leafId, out long submissionKey, out long leafKey)
        {
            // A leaf id is written "<submission key>-<leaf key>".
            submissionKey = 0;
            leafKey = 0;
            if (string.IsNullOrEmpty(leafId))
                return false;
            string[] parts = leafId.Split('-');
            // For example, "12-345" gives 12 and 345 and true. "12-3-4" and "-1-2" split into
            // three parts and give false. For "12-x" the result is false, but submissionKey is
            // left at 12 and leafKey at 0.
            return parts.Length == 2 && long.TryParse(parts[0], out submissionKey) && long.TryParse(parts[1], out leafKey);
        }
        public virtual IProperty Property { get; set; }
        public virtual ILeafObject CreateLeafObject()
        {
            return CreateLeafObjectService();
        }
        public virtual IFolderObject CreateFolderObject()
        {
            return CreateFolderObjectService();
        }
        public virtual void RemoveLifeCycleModifiedWatcher(ILeafObject leaf, LeafLifeCycleModifiedDelegate handler)
        {
            // Only LeafObject instances carry the event. Any other ILeafObject is passed over
            // without notice.
            if (leaf is LeafObject target)
                target.LifeCycleModified -= handler;
        }
        public virtual void AddLifeCycleModifiedWatcher(ILeafObject leaf, LeafLifeCycleModifiedDelegate handler)
        {
            if (leaf is LeafObject target)
                target.LifeCycleModified += handler;
        }
        public virtual string XlinkType { get; set; }
        public virtual IFolderObject GetExtentionParentFolder()
        {
            // The outermost node extension folder the leaf is in; its own folder when it is in none.
            IFolderObject found = ParentFolder;
            // The walk goes all the way to the top, so the last node extension folder found is the
            // outermost one. For example, in the chain A(extension) > B(extension) > C, a leaf in
            // C gives A.
            for (IFolderObject folder = ParentFolder; folder != null; folder = folder.ParentFolder)
            {
                if (folder.FolderType == FolderType.NodeExtension)
                    found = folder;
            }
            return found;
        }
        public virtual ISubmission Submission
        {
            // A leaf read from its row alone (as the review list reads it) has no folder: it takes the submission of its row.
            get { return ParentFolder?.Submission ?? _rowSubmission?.Value; }
        }
        public virtual string HRef
        {
            get { return DataModel.XlinkHref; }
            set { DataModel.XlinkHref = value; }
        }
        public virtual string GetRelativePath(ILeaf baseLeaf)
        {
            return GetRelativePath(baseLeaf, null);
        }
        public virtual string GetRelativePath(ILeaf baseLeaf, string applicationPrefix)
        {
            // The href of this leaf as seen from the folder of the base leaf's href ("../" for each folder up).
            string target = (applicationPrefix ?? string.Empty) + (HRef ?? string.Empty);
            string from = baseLeaf?.HRef ?? string.Empty;
            string[] fromParts = from.Split('/');
            string[] targetParts = target.Split('/');
            int common = 0;
            // The file names, which are the last parts, are never counted as shared. Folder names
            // are compared without regard to case.
            while (common < fromParts.Length - 1 && common < targetParts.Length - 1 && string.Equals(fromParts[common], targetParts[common], StringComparison.OrdinalIgnoreCase))
                common++;
            System.Text.StringBuilder path = new System.Text.StringBuilder();
            // Example: base "m1/eu/a.pdf" and this "m1/us/b.pdf" share "m1". One folder ("eu") is
            // left below the shared part, which gives "../", and then "us/b.pdf" follows. The
            // result is "../us/b.pdf".
            for (int i = common; i < fromParts.Length - 1; i++)
                path.Append("../");
            path.Append(string.Join("/", targetParts.Skip(common)));
            return path.ToString();
        }
        public virtual ILeaf ShallowClone()
        {
            // The clone takes its own copy of the row and of the rendition, so changing its ID or its
            // rendition's ID leaves this leaf's as they are.
            LeafObject clone = (LeafObject)MemberwiseClone();
            clone.DataModel = DataModel.DeepCloneDataContract();
            clone.DmsRendition = DmsRendition?.ShallowClone();
            return clone;
        }
        public virtual INodeContainer NodeContainer
        {
            get { return Submission; }
        }
        /// <summary>
        /// Starting from an empty row lets every column property be read before a row is loaded.
        /// </summary>
        public virtual EctdLeafnode DataModel { get; set; } = new EctdLeafnode();
        public virtual void InsertDb()
        {
            // When the repository gives back no key, the ID becomes 0.
            ID = GetDBLeafNodeRepository().AddNew(DataModel).GetValueOrDefault();
        }
        public virtual void UpdateDb()
        {
            GetDBLeafNodeRepository().Update(DataModel);
        }
        public virtual void DeleteDb()
        {
            GetDBLeafNodeRepository().Delete(ID);
        }
        public virtual EctdLeafnode Data2Object(DataRow row)
        {
            DataModel = ObjectExtension.ConvertToModel<EctdLeafnode>(row);
            // The lambda reads DataModel when the submission is first asked for, not now. The
            // submission it finds is then kept. It is used only while the leaf has no parent
            // folder.
            _rowSubmission = new Lazy<ISubmission>(() => CreateSubmissionService().GetSubmission(DataModel.SubmissionKey ?? 0));
            return DataModel;
        }
        public virtual void UpdateWith(ILeafObject sibling)
        {
            // Takes over the sibling's stored state; applying the same sibling again changes nothing.
            if (sibling == null || ReferenceEquals(sibling, this))
                return;
            DataModel = sibling.DataModel;
        }
        public virtual int InternalGetHashCode()
        {
            return base.GetHashCode();
        }
            /// <summary>
        /// True when a user marked the leaf as validated by hand: the leaf property "ManuallyValidated".
        /// </summary>
        public virtual bool ManuallyValidated
        {
            get
            {
                // The stored value is taken as a bool when it is one. Otherwise its text is
                // parsed, so "True" or "false" in any case works. With no property, or text that
                // does not parse, the answer is false. Setting the value without a property does
                // nothing.
                object value = Property?.GetValue("ManuallyValidated", false);
                bool flag;
                return value is bool ? (bool)value : value != null && bool.TryParse(value.ToString(), out flag) && flag;
            }
            set { Property?.SetValue("ManuallyValidated", value); }
        }
    }
}
