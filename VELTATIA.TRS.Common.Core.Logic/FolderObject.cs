/*
 * Models one folder node of a submission tree in memory. Its stored row (DataModel) backs the ID,
 * leaf path, group key, template node id and status, while child folders, leaves and template-node
 * attributes live in in-process lists and a dictionary. Tree walks recurse through SubFolders, so
 * the search, status and visibility methods act on the whole subtree below a folder.
 * RetsetProperties fills the attribute dictionary from an XML node, and the flag, lifecycle,
 * parameter and title lookups read that dictionary afterwards, so they return their defaults until
 * it has run. Loading and persistence go through the injected repository factory, and new nodes
 * come from the injected factory delegates.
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
    /// <summary>
    /// Identity is the folder-node key of DataModel, so replacing DataModel through Data2Object or
    /// UpdateWith also changes ID.
    /// </summary>
    public class FolderObject : IdObject, IFolderObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FolderObject));

        /// <summary>
        /// Dependencies arrive by property injection after construction, so the factory delegates
        /// stay null when the object is built with new instead of by the container.
        /// </summary>
        [InjectionConstructor]
        public FolderObject()
        {
        }

        public override long ID
        {
            get { return DataModel.FolderNodeKey; }
            set { DataModel.FolderNodeKey = value; }
        }

        /// <summary>
        /// Invoked on each database call rather than stored, so every operation asks the factory
        /// for its repository.
        /// </summary>
        [Dependency]
        public Func<IDBFolderNodeRepository> GetDBFolderNodeRepository { get; set; }

        /// <summary>
        /// Holds only the leaves directly in this folder; sub-folder leaves are gathered on demand
        /// by GetLeafNodes.
        /// </summary>
        private readonly ArrayList _leaves = new ArrayList();
        private readonly ArrayList _subFolders = new ArrayList();
        /// <summary>
        /// Set only by AddSubFolder on a concrete FolderObject, so a folder that was never added
        /// stays parentless (null).
        /// </summary>
        private IFolderObject _parentFolder;
        /// <summary>
        /// Maps attribute names to values for the template node last given to RetsetProperties; it
        /// is cleared on each call, so only that node's attributes remain.
        /// </summary>
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

        [Dependency]
        public Func<IFolderObject> CreateFolderObjectService { get; set; }

        [Dependency]
        public Func<ILeafObject> CreateLeafObjectService { get; set; }

        [Dependency]
        public Func<ISubmission> CreateSubmissionService { get; set; }

        /// <summary>Hangs the folder under this one.</summary>
        public virtual void AddSubFolder(IFolderObject folder)
        {
            // Only a concrete FolderObject gets its parent link, since the field is private to
            // this class; the folder is listed either way, and adding it twice lists it twice.
            if (folder is FolderObject child)
                child._parentFolder = this;
            _subFolders.Add(folder);
        }

        /// <summary>
        /// Walks depth-first and adds a folder before its descendants, so results come in tree
        /// order; ids match ordinally (case-sensitive), and a null entry in the array matches
        /// folders whose TemplateNodeID is null.
        /// </summary>
        private static void CollectFolders(IFolderObject folder, string[] templateNodeIds, List<IFolderObject> found)
        {
            if (templateNodeIds.Contains(folder.TemplateNodeID))
                found.Add(folder);
            if (folder.SubFolders == null)
                return;
            foreach (IFolderObject sub in folder.SubFolders)
                CollectFolders(sub, templateNodeIds, found);
        }

        /// <summary>
        /// The three Create methods return whatever the container's factories produce for these
        /// interfaces.
        /// </summary>
        public virtual IFolderObject CreateFolderObject()
        {
            return CreateFolderObjectService();
        }
        public virtual ILeafObject CreateLeafObject()
        {
            return CreateLeafObjectService();
        }
        public virtual ISubmission CreateSubmission()
        {
            return CreateSubmissionService();
        }
        public virtual bool LeafNodeInitialized { get; set; }
        /// <summary>True when a newer copy of this folder exists.</summary>
        public virtual bool OutDated { get; set; }
        public virtual string ElementName { get; protected set; }
        public virtual bool Visible { get; set; }
        public virtual bool IsTemplateHolder { get; protected set; }
        public virtual string Name { get; set; }
        public virtual bool CanHaveLeaf { get; set; }
        public virtual bool CanHaveElneren { get; set; }
        public virtual bool CanHaveNodeExtension { get; set; }
        public virtual bool CanHaveCustomFolder { get; set; }
        public virtual bool CanHaveLabel { get; set; }
        public virtual bool CustomDraw { get; set; }
        public virtual string AutoRename { get; set; }
        public virtual bool IsZA32RNodeExtensionFolder { get; set; }
        /// <summary>
        /// LeafPath, NodeGroupKey, TemplateNodeID and FolderNodeStatus read and write DataModel, so
        /// they persist with the row; the plain auto-properties exist in memory only.
        /// </summary>
        public virtual string LeafPath
        {
            get { return DataModel.FolderPath; }
            set { DataModel.FolderPath = value; }
        }
        public virtual ArrayList Leaves
        {
            get { return _leaves; }
        }
        public virtual IList SubFolders
        {
            get { return _subFolders; }
        }
        public virtual string Title { get; set; }
        public virtual string ExtendedTitle { get; set; }
        public virtual string SectionNumber { get; protected set; }
        public virtual string AutoTitle { get; set; }
        public virtual long NodeGroupKey
        {
            get { return DataModel.NodeGroupKey; }
            set { DataModel.NodeGroupKey = value; }
        }
        public virtual string FullTitle { get; set; }
        public virtual string TemplateNodeID
        {
            get { return DataModel.TemplateNodeId; }
            set { DataModel.TemplateNodeId = value; }
        }
        public virtual INodeGroup NodeGroup { get; set; }
        /// <summary>
        /// Null when no node group is set; otherwise the group's owning submission.
        /// </summary>
        public virtual ISubmission Submission
        {
            get { return NodeGroup?.OwnerSubmission; }
        }
        public virtual Modules Module { get; set; }
        public virtual IFolderObject ParentFolder
        {
            get { return _parentFolder; }
        }
        public virtual FolderType FolderType { get; set; }
        /// <summary>
        /// A null stored status reads as enum value 0, and setting always stores a non-null number.
        /// </summary>
        public virtual FolderStatus FolderNodeStatus
        {
            get { return (FolderStatus)(DataModel.FolderNodeStatus ?? 0); }
            set { DataModel.FolderNodeStatus = (long)value; }
        }
        public virtual string OriginalTitle { get; set; }
        public virtual bool IsPrimaryFolderNode { get; set; }
        public virtual long? PrimaryFolderNodeKey { get; set; }
        public virtual bool EditLocked { get; set; }
        public virtual ArrayList GetLeafNodes()
        {
            return GetLeafNodes(false);
        }
        /// <summary>
        /// Lists this folder's own leaves first, then each sub-folder's whole subtree in SubFolders
        /// order; immediateLeafOnly stops after the own leaves. A new list is built on each call.
        /// Example: leaves A and B plus a sub-folder holding C gives A, B, C, and with true only A,
        /// B.
        /// </summary>
        public virtual ArrayList GetLeafNodes(bool immediateLeafOnly)
        {
            ArrayList leaves = new ArrayList();
            if (Leaves != null)
                leaves.AddRange(Leaves);
            if (!immediateLeafOnly && SubFolders != null)
            {
                foreach (IFolderObject sub in SubFolders)
                    leaves.AddRange(sub.GetLeafNodes(false));
            }
            return leaves;
        }
        public virtual void RemoveLeaf(ILeafObject leaf)
        {
            _leaves.Remove(leaf);
        }
        /// <summary>
        /// Leaves already Finalized are left alone, so compiling never undoes finalization; every
        /// other leaf in the subtree becomes Current.
        /// </summary>
        public virtual void SetCompiled()
        {
            foreach (ILeafObject leaf in GetLeafNodes(false))
            {
                if (leaf.LeafNodeStatus != LeafStatus.Finalized)
                    leaf.LeafNodeStatus = LeafStatus.Current;
            }
        }
        /// <summary>
        /// Returns the first match in GetLeafNodes order, compared case-sensitively, and null when
        /// no leaf in the subtree has that id.
        /// </summary>
        public virtual ILeafObject SelectLeaf(string leafId)
        {
            foreach (ILeafObject leaf in GetLeafNodes(false))
            {
                if (leaf != null && string.Equals(leaf.LeafID, leafId, StringComparison.Ordinal))
                    return leaf;
            }
            return null;
        }
        /// <summary>
        /// A null rendition yields an empty array instead of an error; otherwise it returns every
        /// subtree leaf whose DmsRenditionKey equals the rendition's ID, in tree order.
        /// </summary>
        public virtual ILeafObject[] FindLeaves(IDmsRendition rendition)
        {
            List<ILeafObject> found = new List<ILeafObject>();
            if (rendition == null)
                return found.ToArray();
            foreach (ILeafObject leaf in GetLeafNodes(false))
            {
                if (leaf != null && leaf.DmsRenditionKey == rendition.ID)
                    found.Add(leaf);
            }
            return found.ToArray();
        }
        public virtual ILeafObject FindFirstLeaf(IDmsRendition rendition)
        {
            return FindLeaves(rendition).FirstOrDefault();
        }
        public virtual IFolderObject[] FindFolders(string templateNodeId)
        {
            return FindFolders(new[] { templateNodeId });
        }
        /// <summary>
        /// The search includes this folder itself as well as all its descendants.
        /// </summary>
        public virtual IFolderObject[] FindFolders(string[] templateNodeIds)
        {
            List<IFolderObject> found = new List<IFolderObject>();
            CollectFolders(this, templateNodeIds, found);
            return found.ToArray();
        }
        /// <summary>
        /// Unlike SetCompiled, this sets every leaf in the subtree regardless of its current
        /// status.
        /// </summary>
        public virtual void SetFinalized()
        {
            foreach (ILeafObject leaf in GetLeafNodes(false))
                leaf.LeafNodeStatus = LeafStatus.Finalized;
        }
        public event EventHandler Updated;
        public event EventHandler ChildFolderUpdated;
        public virtual string GetMetadataFolderName(string metadataTitle)
        {
            // A title starting with a placeholder ("${Substance} ...") names its folder after that metadata of the group.
            if (string.IsNullOrEmpty(metadataTitle) || !metadataTitle.StartsWith("${", StringComparison.Ordinal) || NodeGroup == null)
                return string.Empty;
            // Example "${Substance} Quality": end is 11, so Substring(2, 9) gives "Substance",
            // which is looked up on the node group; a null answer from the group becomes an empty
            // string.
            int end = metadataTitle.IndexOf('}');
            if (end < 0)
                return string.Empty;
            return NodeGroup.SelectSinglePropertyValue(metadataTitle.Substring(2, end - 2)) ?? string.Empty;
        }
        public virtual void InsertLeaf(ILeafObject leaf)
        {
            // The parent is set before the leaf is listed, so it points here; the leaf is not
            // removed from any previous folder and is not checked for duplicates.
            leaf.ParentFolder = this;
            _leaves.Add(leaf);
        }
        public virtual ICollection GetSortedChildren(bool immediateLeafOnly, ISubmission current)
        {
            // Leaves (with those of custom sub-folders unless immediate only) and custom sub-folders by sort order,
            // then the template's sub-folders in their order.
            ArrayList sorted = new ArrayList();
            // Non-custom sub-folders skip sorting and go at the end in their SubFolders order.
            ArrayList fixedFolders = new ArrayList();
            List<KeyValuePair<double, object>> ordered = new List<KeyValuePair<double, object>>();
            foreach (ILeafObject leaf in Leaves)
                ordered.Add(new KeyValuePair<double, object>(leaf.SortOrder, leaf));
            foreach (IFolderObject sub in SubFolders)
            {
                if (sub.FolderType != FolderType.Custom)
                {
                    fixedFolders.Add(sub);
                    continue;
                }
                // A custom folder without a node group sorts at 0.
                ordered.Add(new KeyValuePair<double, object>(sub.NodeGroup?.SortOrder ?? 0, sub));
                if (!immediateLeafOnly)
                {
                    foreach (ILeafObject leaf in sub.GetLeafNodes(false))
                        ordered.Add(new KeyValuePair<double, object>(leaf.SortOrder, leaf));
                }
            }
            // OrderBy is stable, so entries with equal keys keep insertion order: own leaves
            // first, then each custom folder followed by its leaves. Example: leaf A at 2 and
            // custom folder F at 1 holding leaf C at 3 give F, A, C.
            sorted.AddRange(ordered.OrderBy(p => p.Key).Select(p => p.Value).ToArray());
            sorted.AddRange(fixedFolders);
            return sorted;
        }
        public virtual IFolderObject GetCurrentFolder(ISubmission submission)
        {
            // A folder is one sequence's version of itself: the current one for its own sequence (or none given).
            if (submission == null || NodeGroup == null)
                return this;
            // The group's submission key wins when it is non-zero; otherwise the row's own key is
            // used, with null read as 0. Example: group key 0, row key 7, submission ID 7 returns
            // this folder, while ID 8 returns null.
            long submissionKey = NodeGroup.DataModel.SubmissionKey != 0 ? NodeGroup.DataModel.SubmissionKey : (DataModel.SubmissionKey ?? 0);
            return submissionKey == submission.ID ? this : null;
        }
        public virtual bool HasMetadataFolderName(string region, string regionDTDVersion)
        {
            // Only the ICH folders named after metadata (substance, product, ...) need a name; the others have theirs.
            return true;
        }
        public virtual IFolderObject[] FindFolders(string templateNodeId, bool forNodeExtensions)
        {
            return FindFolders(new[] { templateNodeId });
        }
        public virtual string AlternateTitle { get; set; }
        public virtual bool SubFolderInitialized { get; set; }
        /// <summary>
        /// Takes the folder's properties from the attributes of its template node (visible, can-have-leaf,
        /// ...); attributes the node does not carry keep their value.
        /// </summary>
        public virtual void RetsetProperties(XmlNode propertyNode)
        {
            // Clearing first drops the attributes of any previously applied node. A null node, or
            // one without attributes, leaves the dictionary empty and every property unchanged.
            _attributes.Clear();
            if (propertyNode?.Attributes == null)
                return;
            foreach (XmlAttribute attribute in propertyNode.Attributes)
                _attributes[attribute.Name] = attribute.Value;
            // The template's own names (show, leafnode, ... as the compiler strips them), else the long ones.
            Visible = GetFlag("show", GetFlag("visible", Visible));
            CanHaveLeaf = GetFlag("leafnode", GetFlag("can-have-leaf", CanHaveLeaf));
            CanHaveElneren = GetFlag("elneren", GetFlag("can-have-elneren", CanHaveElneren));
            CanHaveNodeExtension = GetFlag("nodeextension", GetFlag("can-have-node-extension", CanHaveNodeExtension));
            CanHaveCustomFolder = GetFlag("customfolder", GetFlag("can-have-custom-folder", CanHaveCustomFolder));
            CanHaveLabel = GetFlag("label", GetFlag("can-have-label", CanHaveLabel));
            string autoRename;
            // AutoRename is replaced only when the attribute exists; an empty value still replaces
            // it.
            if (_attributes.TryGetValue("auto-rename", out autoRename))
                AutoRename = autoRename;
        }

        /// <summary>
        /// A missing attribute returns the fallback.
        /// </summary>
        private bool GetFlag(string name, bool current)
        {
            string value;
            bool flag;
            if (!_attributes.TryGetValue(name, out value))
                return current;
            // "true"/"false" in any case, and "1"/"0" as the templates also write them.
            return bool.TryParse(value, out flag) ? flag : value == "1" ? true : value == "0" ? false : current;
        }
        public virtual ArrayList GetLeafNodesOfElnerenFromRootFolder(ILeafObject leaf)
        {
            // The leaves under the root folder of the ELNEREN's node group the leaf is in.
            IFolderObject root = leaf?.ParentFolder?.NodeGroup?.RootFolder ?? leaf?.ParentFolder;
            // A null leaf, or a leaf without a parent, yields an empty list; otherwise the whole
            // subtree of the root is returned.
            return root == null ? new ArrayList() : root.GetLeafNodes();
        }
        public virtual void ClearLeafNodes()
        {
            _leaves.Clear();
        }
        public virtual IFolderObject GetFolderObject(long folderid)
        {
            // The result is a fresh folder holding only the row, with no parent, children, node
            // group or template attributes; it is null when no row has the key.
            EctdFoldernode row = GetDBFolderNodeRepository().Find(folderid);
            if (row == null)
                return null;
            IFolderObject folder = CreateFolderObject();
            folder.DataModel = row;
            return folder;
        }
        public virtual bool DosageFormEquals(string dosageForm)
        {
            return DosageFormEquals(dosageForm, null);
        }
        public virtual bool DosageFormEquals(string dosageForm, string dosageStrength)
        {
            // The dosage form and strength of the folder's group (or its parents), as one text, against the given ones.
            string folderForm = NodeGroup?.SelectSinglePropertyValue("Dosage Form");
            string folderStrength = NodeGroup?.SelectSinglePropertyValue("Dosage Strength");
            // JoinDosage drops blank parts, trims the rest, and joins them with one space; case is
            // ignored. Example: "Tablet" and " 10 mg" match group values "tablet" and "10 mg".
            // Without a node group both group values are null, so only all-blank input matches.
            return string.Equals(JoinDosage(dosageForm, dosageStrength), JoinDosage(folderForm, folderStrength), StringComparison.OrdinalIgnoreCase);
        }

        private static string JoinDosage(string form, string strength)
        {
            return string.Join(" ", new[] { form, strength }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
        }
        public virtual IFolderObject GetFolderObjectFromNodeGroup(long nodegroupId, string templateNodeId)
        {
            // Works like GetFolderObject but finds the row by node group and template node.
            EctdFoldernode row = GetDBFolderNodeRepository().GetFolderNodesByNodeGroupAndTemplateNode(nodegroupId, templateNodeId);
            if (row == null)
                return null;
            IFolderObject folder = CreateFolderObject();
            folder.DataModel = row;
            return folder;
        }
        public virtual DataSet GetFolders(long submissionKey)
        {
            return GetDBFolderNodeRepository().GetFolderNodesbySubmission(submissionKey);
        }
        public virtual CollectionBase GetFolderObjects(long submissionKey)
        {
            // Reads only the first table. Each row becomes a separate folder through Data2Object,
            // in row order, with no tree links between them; a missing data set or table gives an
            // empty collection.
            FolderObjectCollection folders = new FolderObjectCollection();
            DataSet ds = GetFolders(submissionKey);
            if (ds == null || ds.Tables.Count == 0)
                return folders;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IFolderObject folder = CreateFolderObject();
                folder.Data2Object(row);
                folders.Add(folder);
            }
            return folders;
        }
        public virtual ArrayList GetLeafNodesInLifeCycleOrder()
        {
            // Leaves in the order of their life cycle: by the leaf they continue, then by sort order.
            return new ArrayList(GetLeafNodes(false).Cast<ILeafObject>().OrderBy(l => l.LifeCycleOriginValue).ThenBy(l => l.SortOrder).ToArray());
        }
        public virtual bool HaveInvisibleChild()
        {
            // Checks every folder below this one at any depth; this folder's own Visible value is
            // ignored.
            if (SubFolders == null)
                return false;
            foreach (IFolderObject sub in SubFolders)
            {
                if (!sub.Visible || sub.HaveInvisibleChild())
                    return true;
            }
            return false;
        }
        public virtual bool KeepOldFileName()
        {
            // Both file-name flags read the template attribute through GetFlag and default to
            // false when it is absent or unreadable.
            return GetFlag("keep-old-file-name", false);
        }
        public virtual bool ShowNameInFolder()
        {
            return GetFlag("show-name-in-folder", false);
        }
        /// <summary>
        /// The only lifecycle operation the template node allows in the folder ("delete", ...), from its
        /// supported-lifecycle attribute; null when the node names none.
        /// </summary>
        public virtual string SupportedLifecycle
        {
            get
            {
                string value;
                return _attributes.TryGetValue("supported-lifecycle", out value) ? value : null;
            }
        }
        public virtual string GetSpecialParam()
        {
            // The parameter of a node extension (JPParam, kept with its metadata), else the template node's.
            string param = (NodeGroup?.Properties as MetaDataCollection)?.GetMetaDataValue("JPParam");
            string templateParam;
            if (string.IsNullOrEmpty(param) && _attributes.TryGetValue("special-param", out templateParam))
                param = templateParam;
            return param ?? string.Empty;
        }
        public virtual bool IsSpecialParam()
        {
            return !string.IsNullOrEmpty(GetSpecialParam());
        }
        public virtual string GetLeafPathOrigin()
        {
            // The leaf path a node extension was created with; other folders have their own.
            string origin = (NodeGroup?.Properties as MetaDataCollection)?.GetMetaDataValue("LeafPath");
            return string.IsNullOrEmpty(origin) ? LeafPath : origin;
        }
        public virtual ISchemaInfo SchemaInfo { get; protected set; }
        public virtual FolderType Type
        {
            get { return FolderType; }
        }
        public virtual IFolderNode Parent
        {
            get { return ParentFolder; }
        }
        public virtual bool HasAttribute(string name)
        {
            // Names match case-sensitively, as written in the template, because the dictionary
            // uses the default comparer.
            return _attributes.ContainsKey(name);
        }
        public virtual string Description { get; set; }
        public override void Dispose()
        {
        }
        public virtual void UpdateWith(IFolderObject sibling)
        {
            // Takes over the sibling's stored state; applying the same sibling again changes nothing.
            if (sibling == null || ReferenceEquals(sibling, this))
                return;
            // Only DataModel is taken over, so ID and the row-backed properties follow the
            // sibling, while children, parent, node group and attributes stay this folder's.
            DataModel = sibling.DataModel;
        }
        public virtual int InternalGetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Starts as an empty row so the row-backed properties can be used before anything is
        /// loaded.
        /// </summary>
        public virtual EctdFoldernode DataModel { get; set; } = new EctdFoldernode();
        public virtual void InsertDb()
        {
            // The key returned by AddNew becomes ID; a null key is stored as 0.
            ID = GetDBFolderNodeRepository().AddNew(DataModel).GetValueOrDefault();
        }
        public virtual void UpdateDb()
        {
            GetDBFolderNodeRepository().Update(DataModel);
        }
        public virtual void DeleteDb()
        {
            // Deletes by ID, which is the current row's FolderNodeKey.
            GetDBFolderNodeRepository().Delete(ID);
        }
        public virtual EctdFoldernode Data2Object(DataRow row)
        {
            // The converted row replaces the current model, so ID follows it; the returned object
            // is the one now held.
            DataModel = ObjectExtension.ConvertToModel<EctdFoldernode>(row);
            return DataModel;
        }
            /// <summary>
        /// The folder's auto titles by language code, from the template attributes named "autotitle"
        /// followed by the code ("autotitle-fr", "autotitle_de"); the code is matched ignoring case.
        /// </summary>
        public virtual Dictionary<string, string> AutoTitleByLanguages
        {
            get
            {
                var titles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, string> attribute in _attributes)
                {
                    if (!attribute.Key.StartsWith("autotitle", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // A colon separator is stripped too. Example: "autotitle-fr" and
                    // "AutoTitle_DE" give keys fr and DE, and a lookup of "FR" finds fr.
                    string language = attribute.Key.Substring("autotitle".Length).TrimStart('-', '_', ':');
                    // A bare "autotitle" leaves nothing after the prefix and is skipped; two
                    // attributes naming the same code keep only one value.
                    if (language.Length > 0)
                        titles[language] = attribute.Value;
                }
                return titles;
            }
        }
    }
}
