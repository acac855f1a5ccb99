/*
 * Models one group in a submission's tree of node groups, backed by an EctdNodegroup record. Child
 * groups and metadata are loaded lazily from the application's DataSet tables and cached until
 * Refresh. Metadata is inherited upward, nearest group first, through RecursiveProperties, which
 * fills "${name}" fields in titles and answers property lookups. Folders come from the database
 * (BuildFolderTree) or from the template XML (BuildFolderTreeByTemplateXml). Searches for folders,
 * leaves and groups recurse over RootFolder first and then each child, depth first. New groups and
 * metadata are created through injected factory delegates and written through injected repository
 * delegates.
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
using System.Text.RegularExpressions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class NodeGroup : IdObject, INodeGroup
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NodeGroup));

        [InjectionConstructor]
        public NodeGroup()
        {
        }

        public override long ID
        {
            get { return DataModel.NodeGroupKey; }
            set { DataModel.NodeGroupKey = value; }
        }

        [Dependency]
        public Func<IDBNodeGroupRepository> GetDBNodeGroupRepository { get; set; }

        /// <summary>
        /// Null means not loaded yet; the NodeGroups getter loads and keeps the collection, and
        /// Refresh sets it back to null.
        /// </summary>
        private CollectionBase _nodeGroups;
        private CollectionBase _properties;
        /// <summary>
        /// Only set from outside; while null, the getter walks the parents again on every read.
        /// </summary>
        private IMetaData[] _recursiveProperties;
        // The application's node group and metadata rows, when the tree is built from them.
        private readonly DataSet _applicationData;

        /// <summary>A node group built from the node group and metadata rows of an application.</summary>
        public NodeGroup(DataSet ds, bool isVirtual = false)
            : this(isVirtual)
        {
            // Only groups built with this constructor have rows to load from; on any other
            // instance the lazy loaders find no table and return empty collections.
            _applicationData = ds;
        }

        protected NodeGroup(bool isVirtual = false)
            : this()
        {
            IsVirtual = isVirtual;
        }

        [Dependency]
        public Func<INodeGroup> CreateNodeGroupService { get; set; }

        [Dependency]
        public Func<IDBFolderNodeRepository> GetDBFolderNodeRepository { get; set; }

        [Dependency]
        public Func<IMetaData> CreateMetaDataService { get; set; }

        [Dependency]
        public Func<IFolderObject> CreateFolderObjectService { get; set; }

        [Dependency]
        public Func<IEctdTemplate> CreateEctdTemplateService { get; set; }

        /// <summary>Metadata variables of the region; set by the region's node group class.</summary>
        protected virtual IMetadataVariable MetadataConstVariable { get; }

        /// <summary>The child node groups found in the application rows (parentkey is this group).</summary>
        protected virtual CollectionBase LoadNodeGroups()
        {
            NodeGroupCollection children = new NodeGroupCollection();
            DataTable table = _applicationData?.Tables["ectd_nodegroup"];
            // ID 0 is a group that has not been stored, so there are no rows to match.
            if (table == null || ID == 0)
                return children;
            // E.g. ID 42 selects rows with parentkey = 42, ordered by sortorder ascending.
            foreach (DataRow row in table.Select("parentkey = " + ID, "sortorder"))
            {
                INodeGroup child = CreateNodeGroup();
                child.Data2Object(row);
                // The parent and submission links are needed by RecursiveProperties and
                // AddNewNode, which walk up through ParentGroup.
                child.ParentGroup = this;
                child.OwnerSubmission = OwnerSubmission;
                children.Add(child);
            }
            return children;
        }

        /// <summary>The metadata found in the application rows for this group.</summary>
        protected virtual CollectionBase LoadProperties()
        {
            MetaDataCollection properties = new MetaDataCollection();
            DataTable table = _applicationData?.Tables["ectd_metadata"];
            if (table == null || ID == 0)
                return properties;
            // Same selection as LoadNodeGroups but on nodegroupkey, so only this group's own
            // entries are loaded.
            foreach (DataRow row in table.Select("nodegroupkey = " + ID, "sortorder"))
            {
                IMetaData metaData = CreateMetaData();
                metaData.Data2Object(row);
                metaData.NodeGroup = this;
                properties.Add(metaData);
            }
            return properties;
        }

        /// <summary>This group's metadata, then that of its parents (nearest first).</summary>
        private IMetaData[] CollectRecursiveProperties()
        {
            // Because this group's entries come first, name lookups find the nearest value: with
            // title "A" here and "B" on the parent, ${title} becomes "A".
            List<IMetaData> all = new List<IMetaData>();
            for (INodeGroup group = this; group != null; group = group.ParentGroup)
            {
                // Reading Properties loads each ancestor's entries lazily.
                if (group.Properties != null)
                    all.AddRange(group.Properties.Cast<IMetaData>());
            }
            return all.ToArray();
        }

        /// <summary>
        /// Rebuilt on every read of Leaves: this group's folder leaves first, then each child's
        /// leaves recursively.
        /// </summary>
        private ArrayList CollectLeaves()
        {
            ArrayList leaves = new ArrayList();
            if (RootFolder != null)
                leaves.AddRange(RootFolder.GetLeafNodes(false));
            foreach (INodeGroup child in Children)
                leaves.AddRange(child.Leaves);
            return leaves;
        }

        /// <summary>
        /// Pre-order and depth first; the starting group is not checked itself. A null array makes
        /// Contains throw ArgumentNullException.
        /// </summary>
        private static void CollectNodeGroups(INodeGroup group, string[] templateNodeIds, List<INodeGroup> found)
        {
            foreach (INodeGroup child in group.Children)
            {
                if (templateNodeIds.Contains(child.ParentTemplateNodeID))
                    found.Add(child);
                CollectNodeGroups(child, templateNodeIds, found);
            }
        }

        public virtual bool IsVirtual { get; set; }
        public virtual double FirstChildSortOrder
        {
            // A group without children reports 0.
            get { return Children.Length == 0 ? 0 : Children.Min(c => c.SortOrder); }
        }
        public virtual bool IsNodeExtension
        {
            get { return RootFolder != null && RootFolder.FolderType == FolderType.NodeExtension; }
        }
        public event EventHandler ChildNodeUpdated;
        public virtual IMetaData[] RecursiveProperties
        {
            // A value set from outside is used as is; otherwise the list is rebuilt on each read.
            get { return _recursiveProperties ?? CollectRecursiveProperties(); }
            set { _recursiveProperties = value; }
        }
        public virtual CollectionBase NodeGroups
        {
            get { return _nodeGroups ?? (_nodeGroups = LoadNodeGroups()); }
            set { _nodeGroups = value; }
        }
        public virtual IEctdTemplate Template { get; set; }
        public virtual CollectionBase Properties
        {
            get { return _properties ?? (_properties = LoadProperties()); }
            set { _properties = value; }
        }
        public virtual INodeGroup ParentGroup { get; set; }
        public virtual ArrayList Leaves
        {
            get { return CollectLeaves(); }
        }
        public virtual IFolderObject RootFolder { get; set; }
        public virtual long PrimarySubmissionKey { get; set; }
        public virtual ISubmission OwnerSubmission { get; set; }
        public virtual double SortOrder
        {
            get { return DataModel.SortOrder ?? 0; }
            set { DataModel.SortOrder = value; }
        }
        /// <summary>
        /// AddNewNode uses this for a default order: children at 1, 2 and 5 give the new child 6;
        /// no children give 1.
        /// </summary>
        public virtual double LastChildSortOrder
        {
            get { return Children.Length == 0 ? 0 : Children.Max(c => c.SortOrder); }
        }
        public virtual string ParentTemplateNodeID
        {
            get { return DataModel.ParentTemplateNodeId; }
            set { DataModel.ParentTemplateNodeId = value; }
        }
        public virtual IEnumerable<INodeGroup> SortedByTemplateTitleSortOrder
        {
            // Children without a template have a null title and sort before the others.
            get { return Children.OrderBy(c => c.Template?.Title).ThenBy(c => c.SortOrder); }
        }
        public virtual int IndexCount
        {
            // A 1-based position among the siblings that share this group's template: siblings A
            // (template 7), B (template 9), C (template 7) give C the value 2. A group without a
            // template is not found by GetChildren, so it gets 0.
            get { return ParentGroup == null ? 1 : Array.IndexOf(ParentGroup.GetChildren(this), this) + 1; }
        }
        public virtual bool IsPrimaryNodeGroup { get; set; }
        public virtual INodeGroup[] Children
        {
            // Each read builds a new array and may trigger the lazy load.
            get { return NodeGroups.Cast<INodeGroup>().ToArray(); }
        }
        public virtual int ManuCount
        {
            get { return IndexCount; }
        }
        public virtual INodeGroup[] GetChildren(INodeGroup finding)
        {
            // A null argument returns all children; otherwise both templates must be present with
            // the same ID.
            return Children.Where(c => finding == null || (c.Template != null && finding.Template != null && c.Template.ID == finding.Template.ID)).ToArray();
        }
        /// <summary>
        /// Sets the parent and submission links again through the whole subtree, e.g. after
        /// children were assigned through NodeGroups.
        /// </summary>
        public virtual void RefreshRelation()
        {
            foreach (INodeGroup child in Children)
            {
                child.ParentGroup = this;
                child.OwnerSubmission = OwnerSubmission;
                child.RefreshRelation();
            }
        }
        public virtual string ReplaceMetadata(string s)
        {
            return ReplaceMetadata(s, false, true);
        }
        public virtual string ReplaceMetadata(string s, bool escape)
        {
            return ReplaceMetadata(s, escape, true);
        }
        public virtual string ReplaceMetadataDetail(string s, bool escape, bool trim)
        {
            // A part that is not a "${name}" field stays as it is.
            if (s == null || s.IndexOf("${", StringComparison.Ordinal) < 0)
                return s;
            // Unlike ReplaceMetadata, the string is not split into parts, and a null or field-free
            // string is returned unchanged.
            return RemoveUnresolvedFields(ReplaceFields(s, escape, trim));
        }

        /// <summary>Puts the values of the group's metadata (and its parents') in for their "${name}" fields.</summary>
        private string ReplaceFields(string s, bool escape, bool trim)
        {
            if (s == null || s.IndexOf("${", StringComparison.Ordinal) < 0)
                return s;
            string replaced = s;
            // Entries are tried nearest first; once a field has been replaced, same-named entries
            // of the parents find nothing left to replace.
            foreach (IMetaData metaData in RecursiveProperties)
            {
                // Entries or names that are null are skipped.
                if (metaData?.Name == null)
                    continue;
                // A null value becomes empty text, so its field disappears instead of showing
                // [NULL].
                string value = metaData.Value ?? string.Empty;
                if (trim)
                    value = value.Trim();
                if (escape)
                    value = System.Security.SecurityElement.Escape(value);
                // Names match exactly and case-sensitively; every occurrence of the field is
                // replaced.
                replaced = replaced.Replace("${" + metaData.Name + "}", value);
            }
            return replaced;
        }

        /// <summary>Attributes whose field has no value are dropped; other fields without a value show as [NULL].</summary>
        private static string RemoveUnresolvedFields(string s)
        {
            // An attribute whose quoted value is still a single field is removed with the
            // whitespace before it: <a href="x" lang="${language}"> becomes <a href="x">.
            string replaced = Regex.Replace(s, @"\s[\w-:]+\s*=\s*\""\$\{[^\""]+\}\""", "");
            // Any other field left over shows as a marker: "Part ${part}" becomes "Part [NULL]".
            return Regex.Replace(replaced, @"\$\{[^\""]+?\}", "[NULL]");
        }
        public virtual string ReplaceMetadata(string s, bool escape, bool trim)
        {
            // A null input yields no parts and returns an empty string, where
            // ReplaceMetadataDetail would return null.
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            foreach (string part in SplitTitle(s))
                result.Append(ReplaceFields(part, escape, trim));
            // The attribute pattern runs on the joined text, so a field split off from its
            // attribute is still found.
            return RemoveUnresolvedFields(result.ToString());
        }
        public virtual ArrayList SplitTitle(string text)
        {
            // Splits "a${x}b" into "a", "${x}", "b".
            ArrayList list = new ArrayList();
            // "a${x}b" gives p1 = 1 and p2 = 4, adds "a" and "${x}", then the rest "b" has no
            // field and is added whole.
            while (!string.IsNullOrEmpty(text))
            {
                int p1 = text.IndexOf("${", 0, StringComparison.Ordinal);
                int p2 = p1 >= 0 ? text.IndexOf("}", p1 + 1, StringComparison.Ordinal) : -1;
                // An unclosed "${" is kept as ordinary text together with everything after it.
                if (p1 < 0 || p2 < 0)
                {
                    list.Add(text);
                    break;
                }
                if (p1 > 0)
                    list.Add(text.Substring(0, p1));
                list.Add(text.Substring(p1, p2 - p1 + 1));
                text = text.Substring(p2 + 1);
            }
            return list;
        }
        /// <summary>
        /// Searches all descendants for matching ParentTemplateNodeID values; this group itself is
        /// not included.
        /// </summary>
        public virtual INodeGroup[] GetNodeGroups(string[] templateNodeIds)
        {
            List<INodeGroup> found = new List<INodeGroup>();
            CollectNodeGroups(this, templateNodeIds, found);
            return found.ToArray();
        }
        public virtual INodeGroup[] GetNodeGroups(string templateNodeId)
        {
            return GetNodeGroups(new[] { templateNodeId });
        }
        /// <summary>
        /// Depth first, including this group; each child's groups are loaded lazily on the way.
        /// </summary>
        public virtual INodeGroup GetNodeGroup(long nodegroupid)
        {
            if (ID == nodegroupid)
                return this;
            foreach (INodeGroup child in Children)
            {
                INodeGroup found = child.GetNodeGroup(nodegroupid);
                if (found != null)
                    return found;
            }
            return null;
        }
        /// <summary>
        /// Only direct children are checked, unlike GetNodeGroups.
        /// </summary>
        public virtual CollectionBase FindChildrenByTemplateNodeID( params string [] parentTemplateNodeIDs )
        {
            NodeGroupCollection found = new NodeGroupCollection();
            foreach (INodeGroup child in Children)
            {
                if (parentTemplateNodeIDs.Contains(child.ParentTemplateNodeID))
                    found.Add(child);
            }
            return found;
        }
        /// <summary>
        /// This group's folder matches come first, then those of each child in turn.
        /// </summary>
        public virtual IFolderObject[] FindFolders(string[] templateNodeIds)
        {
            List<IFolderObject> found = new List<IFolderObject>();
            if (RootFolder != null)
                found.AddRange(RootFolder.FindFolders(templateNodeIds));
            foreach (INodeGroup child in Children)
                found.AddRange(child.FindFolders(templateNodeIds));
            return found.ToArray();
        }
        public virtual INodeGroup[] GetRelatedSequenceNodeGroups(string templateNodeId)
        {
            return GetNodeGroups(templateNodeId);
        }
        /// <summary>
        /// A group without a folder is skipped, but its children are still visited.
        /// </summary>
        public virtual void SetFolderCompiled()
        {
            RootFolder?.SetCompiled();
            foreach (INodeGroup child in Children)
                child.SetFolderCompiled();
        }
        public virtual void SetFolderFinalized()
        {
            RootFolder?.SetFinalized();
            foreach (INodeGroup child in Children)
                child.SetFolderFinalized();
        }
        public virtual ILeafObject [] FindLeaves( IDmsRendition rendition )
        {
            List<ILeafObject> found = new List<ILeafObject>();
            if (RootFolder != null)
                found.AddRange(RootFolder.FindLeaves(rendition));
            foreach (INodeGroup child in Children)
                found.AddRange(child.FindLeaves(rendition));
            return found.ToArray();
        }
        public virtual ILeafObject FindFirstLeaf(IDmsRendition rendition)
        {
            return FindLeaves(rendition).FirstOrDefault();
        }
        public virtual void AddProperty(string name, string value)
        {
            // In memory only; the new entry gets the order after the collection's MaxOrder. If
            // Properties is not a MetaDataCollection, a new collection is started and assigned in
            // its place.
            MetaDataCollection properties = Properties as MetaDataCollection ?? new MetaDataCollection();
            properties.Add(CreateMetaDataWith4Params(this, name, value, properties.MaxOrder + 1));
            Properties = properties;
        }
        public virtual INodeGroup AddNewChildNode(string templateNodeId, double? sortOrder)
        {
            return AddNewNode(this, templateNodeId, sortOrder);
        }
        public virtual INodeGroup AddNewNode( INodeGroup parentNodeGroup, string templateNodeId, double? sortOrder)
        {
            INodeGroup nodeGroup = CreateNodeGroup();
            // The owner comes from the parent when there is one, else from this group.
            nodeGroup.OwnerSubmission = parentNodeGroup?.OwnerSubmission ?? OwnerSubmission;
            nodeGroup.ParentGroup = parentNodeGroup;
            // With no owning submission, the key is 0.
            nodeGroup.DataModel.SubmissionKey = nodeGroup.OwnerSubmission?.ID ?? 0;
            // A null parent gives a null parent key, making the group a root.
            nodeGroup.DataModel.ParentKey = parentNodeGroup?.ID;
            nodeGroup.DataModel.ParentTemplateNodeId = templateNodeId;
            nodeGroup.DataModel.SortOrder = sortOrder ?? (parentNodeGroup?.LastChildSortOrder ?? 0) + 1;
            // The record is stored before the group is attached, so its ID comes from the
            // database.
            nodeGroup.InsertDb();
            if (parentNodeGroup != null)
            {
                // Reading NodeGroups loads the existing children first, so they stay in the list
                // with the new child.
                NodeGroupCollection siblings = parentNodeGroup.NodeGroups as NodeGroupCollection ?? new NodeGroupCollection();
                siblings.Add(nodeGroup);
                parentNodeGroup.NodeGroups = siblings;
            }
            return nodeGroup;
        }
        public virtual INodeGroup SelectSingleNodeGroup(string templateName)
        {
            foreach (INodeGroup child in Children)
            {
                // Only direct children are checked, and the template name is compared without
                // regard to case; the first match wins.
                if (child.Template != null && string.Equals(child.Template.Name, templateName, StringComparison.OrdinalIgnoreCase))
                    return child;
            }
            return null;
        }
        public virtual string SelectSinglePropertyValue(string propertyName)
        {
            // The nearest group's value wins; an unknown name gives null.
            foreach (IMetaData metaData in RecursiveProperties)
            {
                if (string.Equals(metaData.Name, propertyName, StringComparison.Ordinal))
                    return metaData.Value;
            }
            return null;
        }
        /// <summary>
        /// Loads the folder of this node group with its leaves, and hangs the folders of the child
        /// groups (built the same way) under it.
        /// </summary>
        public virtual void BuildFolderTree()
        {
            // Only one folder row is read per group; without a row, RootFolder keeps whatever it
            // held before.
            EctdFoldernode row = GetDBFolderNodeRepository().GetFolderNodesbyNodeGroup(ID);
            if (row != null)
            {
                IFolderObject folder = FolderObjectInstance();
                folder.DataModel = row;
                folder.NodeGroup = this;
                // The leaves are cleared and then reloaded by the folder's ID, so calling this
                // again does not double them.
                folder.ClearLeafNodes();
                foreach (ILeafObject leaf in folder.CreateLeafObject().GetLeafObjects(folder.ID))
                    folder.InsertLeaf(leaf);
                folder.LeafNodeInitialized = true;
                RootFolder = folder;
            }
            // Each child builds its own folders first; they are hung under this folder only when
            // it is a FolderObject and the child has one.
            foreach (INodeGroup child in Children)
            {
                child.BuildFolderTree();
                if (RootFolder is FolderObject parentFolder && child.RootFolder != null)
                    parentFolder.AddSubFolder(child.RootFolder);
            }
            if (RootFolder != null)
                RootFolder.SubFolderInitialized = true;
        }
        /// <summary>
        /// Updates the entry with this name in the database when it exists, otherwise adds and
        /// inserts it.
        /// </summary>
        public virtual void SaveMetadataValue(string dataName, string newValue, long order)
        {
            MetaDataCollection properties = Properties as MetaDataCollection;
            IMetaData metaData = properties?.GetMetaData(dataName);
            if (metaData == null)
            {
                AddProperty(dataName, newValue);
                // The second lookup also works when AddProperty had to replace Properties with a
                // new collection.
                metaData = (Properties as MetaDataCollection).GetMetaData(dataName);
                // The order given replaces the one AddProperty chose.
                metaData.Order = order;
                metaData.InsertDb();
            }
            else
            {
                metaData.Value = newValue;
                metaData.Order = order;
                metaData.UpdateDb();
            }
        }
        public virtual ILeafObject SelectLeaf(string leafId)
        {
            ILeafObject leaf = RootFolder?.SelectLeaf(leafId);
            if (leaf != null)
                return leaf;
            foreach (INodeGroup child in Children)
            {
                leaf = child.SelectLeaf(leafId);
                if (leaf != null)
                    return leaf;
            }
            return null;
        }
        public virtual void CopyPropertiesFrom(INodeGroup sourceNodeGroup)
        {
            // Names already present are not checked, so duplicates can appear; the copies take new
            // orders and are not stored in the database.
            foreach (IMetaData metaData in sourceNodeGroup.Properties)
                AddProperty(metaData.Name, metaData.Value);
        }
        public virtual INodeGroup CreateNodeGroup( )
        {
            return CreateNodeGroupService();
        }
        public virtual IMetaData CreateMetaData( )
        {
            return CreateMetaDataService();
        }
        public virtual IMetaData CreateMetaDataWith4Params( INodeGroup nodeGroup, string mdName, string mdValue, long sortOrder )
        {
            IMetaData metaData = CreateMetaData();
            metaData.SetProperties(nodeGroup, mdName, mdValue, sortOrder);
            return metaData;
        }
        public virtual IFolderObject FolderObjectInstance()
        {
            return CreateFolderObjectService();
        }
        public virtual IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory(string category, string type, string version)
        {
            // Filters by category without regard to case; the query is deferred and runs each time
            // it is enumerated.
            return CreateEctdTemplate().GetEctdTemplates(type, version, string.Empty).Where(t => string.Equals(t.Category, category, StringComparison.OrdinalIgnoreCase));
        }
        public virtual IEctdTemplate CreateEctdTemplate()
        {
            return CreateEctdTemplateService();
        }
        public virtual void Refresh()
        {
            // Drops both caches so the next read reloads them; RootFolder and a
            // RecursiveProperties list set from outside are kept.
            _nodeGroups = null;
            _properties = null;
            ChildNodeUpdated?.Invoke(this, EventArgs.Empty);
        }
        public virtual EctdNodegroup DataModel { get; set; } = new EctdNodegroup();
        public virtual void InsertDb()
        {
            // A null key from the repository is stored as ID 0.
            ID = GetDBNodeGroupRepository().AddNew(DataModel).GetValueOrDefault();
        }
        public virtual void UpdateDb()
        {
            GetDBNodeGroupRepository().Update(DataModel);
        }
        public virtual void DeleteDb()
        {
            GetDBNodeGroupRepository().Delete(ID);
        }
        public virtual EctdNodegroup Data2Object(DataRow row)
        {
            DataModel = ObjectExtension.ConvertToModel<EctdNodegroup>(row);
            return DataModel;
        }
        public virtual void UpdateWith(INodeGroup sibling)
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
        /// Builds the folders of this node group from its template instead of the database: each
        /// element of the template's body that carries a templatenodeid is a folder, titled by its
        /// title attribute, with its flags from its attributes, nested as the elements are.
        /// </summary>
        public virtual void BuildFolderTreeByTemplateXml()
        {
            // An existing root folder is reused; a new one is created only when none is set.
            if (RootFolder == null)
                RootFolder = FolderObjectInstance();
            RootFolder.NodeGroup = this;
            // Without template XML the root folder is linked to this group but
            // SubFolderInitialized is not set.
            if (string.IsNullOrEmpty(Template?.TemplateXml))
                return;
            var document = new XmlDocument();
            // Malformed template XML makes LoadXml throw, and the exception leaves this method.
            document.LoadXml(Template.TemplateXml);
            // The first body element found at any depth is used; a template without one gives only
            // the root folder.
            XmlNode body = document.GetElementsByTagName("body").Cast<XmlNode>().FirstOrDefault();
            if (body != null)
                AddTemplateFolders(RootFolder, body);
            RootFolder.SubFolderInitialized = true;
        }

        private void AddTemplateFolders(IFolderObject parent, XmlNode element)
        {
            // Only element children are visited; text and comments are ignored.
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                IFolderObject target = parent;
                // An element without templatenodeid is not a folder, but its descendants are still
                // searched and hang under the nearest folder above. In <m1
                // templatenodeid="a"><group><m11 templatenodeid="b"/></group></m1>, m11 becomes a
                // subfolder of m1.
                if (child.HasAttribute("templatenodeid"))
                {
                    IFolderObject folder = FolderObjectInstance();
                    folder.NodeGroup = this;
                    folder.Name = child.Name;
                    folder.Title = child.GetAttribute("title");
                    folder.TemplateNodeID = child.GetAttribute("templatenodeid");
                    (folder as FolderObject)?.RetsetProperties(child);
                    (parent as FolderObject)?.AddSubFolder(folder);
                    // Deeper elements attach to the folder just created.
                    target = folder;
                }
                AddTemplateFolders(target, child);
            }
        }
    }
}
