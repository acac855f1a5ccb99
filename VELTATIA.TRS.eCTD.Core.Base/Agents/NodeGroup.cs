/*
 * Wraps a core node group of a submission as an agent node group and builds related wrappers
 * (children, parent, folder, template, parent folder) on demand through injected factory
 * delegates. The parameterless injection constructor yields a factory instance whose Create
 * methods forward to those delegates, while the two data constructors bind a submission and a core
 * group. Template, SubNodeGroups, Folder, Parent and ParentFolder keep their first non-null result
 * in fields, whereas Children and Properties build new wrappers on every read. Groups are matched
 * by parent template node id, template and metadata, and node-extension groups are found by title,
 * folder name and parent aliases, or created and inserted into the database.
 */
namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.eCTD.Core.Interface;
    using VELTATIA.TRS.eCTD.Core.Interface.Agents;
    using global::Unity;
    using INodeGroup = VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup;
    using CoreNodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
    using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;
    using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
    using IProperties = VELTATIA.TRS.eCTD.Core.Interface.Agents.IProperties;

    public class NodeGroup : INodeGroup
    {
        /// <summary>
        /// Produces the factory that ParentFolder uses to wrap a folder object as an agent node;
        /// the delegate is invoked on each resolution.
        /// </summary>
        [Dependency]
        public  Func<NodeFactory> NodeFactory { get; set; }
        /// <summary>
        /// Call this to get the hook
        /// </summary>
        [Dependency]
        public Func<IConfigurationSettings, ISchema, IEctdTemplate, ITemplate> GetTemplate { get; set; }
        /// <summary>
        /// Built on first read from the settings, the submission's regional schema and the core
        /// template; while GetTemplate is unset or returns null, later reads try again.
        /// </summary>
        public ITemplate Template
        {
            get {
                // Needs the fields set by a data constructor, because both the regional schema and
                // the core template are read from them.
                if (this._template == null && this.GetTemplate != null)
                    this._template = this.GetTemplate(this._settings, this._submission.Schemas.Regional, this._nodeGroup.Template);
                return this._template;
            }
        }

        /// <summary>
        /// Used by Folder to wrap the core root folder.
        /// </summary>
        [Dependency]
        public Func<IFolderObject,ISubmissionBase,IFolder> CreateFolderInstance { get; set; }
        /// <summary>
        /// This is how the agent will create a new NodeGroup
        /// </summary>
        [Dependency]
        public Func<ISubmissionBase,CoreNodeGroup,INodeGroup> CreateAgentNodeGroup { get; set; }
        /// <summary>
        /// This is how the agent will create a new NodeGroup
        /// </summary>
        [Dependency]
        public Func<INodeGroup, CoreNodeGroup, INodeGroup> CreateAgentNodeGroupWithParent { get; set; }
        /// <summary>
        /// Copied from the submission in both data constructors and left null by the parameterless
        /// one.
        /// </summary>
        protected readonly IConfigurationSettings _settings = null;
        /// <summary>
        /// Exposed publicly so the parent-taking constructor can read it from the parent through a
        /// cast.
        /// </summary>
        public ISubmissionBase _submission { get; } = null;
        private ITemplate _template = null;
        protected readonly CoreNodeGroup _nodeGroup = null;
        /// <summary>
        /// Cache for SubNodeGroups, filled on first read and never cleared afterwards.
        /// </summary>
        protected INodeGroup[] _subNodeGroups = null;
        protected IFolder _folder = null;
        protected INodeGroup _parent = null;
        /// <summary>
        /// Cache for ParentFolder, filled on first non-null resolution.
        /// </summary>
        private INode _parentFolder = null;
        /// <summary>
        /// Called for Client construction
        /// </summary>
        [InjectionConstructor]
        public NodeGroup()
        {
        }
        /// <summary>
        /// Binds a group without a known parent; submission must not be null because its Settings
        /// are read immediately.
        /// </summary>
        public NodeGroup(ISubmissionBase submission, CoreNodeGroup nodeGroup)
        {
            this._settings = submission.Settings;
            this._submission = submission;
            this._nodeGroup = nodeGroup;
        }
        /// <summary>
        /// Parent must be a NodeGroup instance because of the cast; submission and settings come
        /// from it, and Parent then returns it without building a new wrapper.
        /// </summary>
        public NodeGroup(INodeGroup parent, CoreNodeGroup nodeGroup)
        {
            this._parent = parent;
            this._submission = ((NodeGroup)this._parent)._submission;
            this._settings = this._submission.Settings;
            this._nodeGroup = nodeGroup;
        }
        protected virtual INodeGroup CreateObject(INodeGroup parent, CoreNodeGroup nodeGroup)
        {
            return this.CreateAgentNodeGroupWithParent(parent, nodeGroup);
        }
        /// <summary>
        /// Every wrapper this class builds while navigating (children, sub groups, parent, new
        /// extensions) goes through this method, so overriding it changes the type of all of them.
        /// </summary>
        public virtual INodeGroup Create(ISubmissionBase submission, CoreNodeGroup nodeGroup)
        {
            return this.CreateAgentNodeGroup(submission, nodeGroup);
        }
        /// <summary>
        /// Starts from the submission's root node group.
        /// </summary>
        public INodeGroup Create(ISubmissionBase submission)
        {
            return this.Create(submission, submission.Handle.RootNodeGroup);
        }
        /// <summary>
        /// This create a new node group for node extension 
        /// </summary>
        /// <param name="folder">Used for Template Node Id of the parent. The Template Node for node extension is always -'1'</param>
        public virtual INodeGroup CreateNodeExtension(IFolder folder,INodeExtension nodeExtension)
        {
            // The core group is created from the folder's node group, but it is attached to this
            // group through ParentGroup and this group's NodeGroups collection, with its template
            // taken from the submission's node-extension template and its parent template node id
            // taken from the folder.
            var newNodeGroup = folder.Handle.NodeGroup.CreateNodeGroup();
            newNodeGroup.OwnerSubmission = this.Handle.OwnerSubmission;
            newNodeGroup.Template = this._submission.Template.NodeExtension.Handle;
            newNodeGroup.ParentGroup = this.Handle;
            newNodeGroup.ParentTemplateNodeID = folder.TemplateNodeId;
            newNodeGroup.SortOrder = nodeExtension.SortOrder;
            // Any of these values can be null; they are stored as read.
            var title = nodeExtension.GetMetadataValue("Title");
            var folderName = nodeExtension.GetMetadataValue("FolderName");
            var leafPath = nodeExtension.GetMetadataValue("LeafPath");
            var isSubFolder = nodeExtension.GetMetadataValue("IsSubFolder");
            var level = nodeExtension.GetMetadataValue("Level");
            // Metadata is written only when the core group's Properties is a MetaDataCollection,
            // with ordinals 1 to 5 passed to SetProperties.
            if (newNodeGroup.Properties is MetaDataCollection properties)
            {
                var titleProperty = this.Handle.CreateMetaData();
                titleProperty.SetProperties(newNodeGroup, "Title", title, 1);
                properties.Add(titleProperty);
                var folderNameProperty = this.Handle.CreateMetaData();
                folderNameProperty.SetProperties(newNodeGroup, "FolderName", folderName, 2);
                properties.Add(folderNameProperty);
                var leafPathProperty = this.Handle.CreateMetaData();
                leafPathProperty.SetProperties(newNodeGroup, "LeafPath", leafPath, 3);
                properties.Add(leafPathProperty);
                // IsSubFolder is stored only when it converts to true, so a missing or false flag
                // leaves ordinal 4 unused and adds no entry.
                if (isSubFolder != null && new ConvertHelper().ToBoolean(isSubFolder))
                {
                    var isSubFolderProperty = this.Handle.CreateMetaData();
                    isSubFolderProperty.SetProperties(newNodeGroup, "IsSubFolder", isSubFolder, 4);
                    properties.Add(isSubFolderProperty);
                }
                var levelProperty = this.Handle.CreateMetaData();
                levelProperty.SetProperties(newNodeGroup, "Level", level, 5);
                properties.Add(levelProperty);
            }
            // The new group is added to the in-memory collection before InsertDb and
            // RefreshRelation; an already-filled SubNodeGroups cache does not pick it up, while
            // Children, which is rebuilt on every read, does.
            if (this.Handle.NodeGroups is NodeGroupCollection nodeGroups)
                nodeGroups.Add(newNodeGroup);
            newNodeGroup.InsertDb();
            this.Handle.RefreshRelation();
            return Create(_submission,newNodeGroup);
        }
        /// <summary>
        /// This method tries to find if an existing node group for node extension already exists.
        /// </summary>
        public virtual INodeGroup OpenNodeExtension(INodeExtension nodeExtension)
        {
            // Only direct children are examined, and the first match is returned.
            foreach (var node in this.Children)
            {
                if (!node.IsNodeExtension)
                    continue;
                var title = node.GetMetadataValue("Title");
                if (!StringHelper.Equals(title, nodeExtension.Title, false, true, true))
                    continue;
                var folderName = node.GetMetadataValue("FolderName");
                if (!StringHelper.Equals(folderName, nodeExtension.FolderName, true, true, true))
                    continue;
                // When the candidate's parent group is itself a node extension, a matching title
                // and folder name are enough.
                if (node.Parent.IsNodeExtension)
                    return node;
                // Otherwise both parent folders must exist and have the same number of aliases.
                if (node.ParentFolder == null || nodeExtension.Parent == null)
                    continue;
                if (node.ParentFolder.Aliases.Length != nodeExtension.Parent.Aliases.Length)
                    continue;
                var count = node.ParentFolder.Aliases.Length;
                var arrayaliases = new ArrayList(count);
                var arrayparentaliases = new ArrayList(count);
                for (var i = 0; i < count; i++)
                {
                    var alias = node.ParentFolder.Aliases[i];
                    var parentAlias = nodeExtension.Parent.Aliases[i];
                    // Aliases are lowercased so the comparison ignores case; null or empty entries
                    // (as judged by IsNullOrEmpty) are kept unchanged.
                    alias = StringHelper.IsNullOrEmpty(alias, true) ? alias : alias.ToLower();
                    parentAlias = StringHelper.IsNullOrEmpty(parentAlias, true) ? parentAlias : parentAlias.ToLower();
                    arrayaliases.Add(alias);
                    arrayparentaliases.Add(parentAlias);
                }
                // isExists is set when a candidate alias is missing from the extension's aliases,
                // so a candidate matches only when every one of its aliases is present, in any
                // order. Example: ["A","b"] against ["B","a"] becomes ["a","b"] against ["b","a"]
                // and matches; ["a","a"] against ["a","b"] also matches, because containment is
                // checked in one direction only.
                var isExists = false;
                for (var i = 0; i < count; i++)
                {
                    if (!arrayparentaliases.Contains(arrayaliases[i]))
                    {
                        isExists = true;
                        break;
                    }
                }
                if (!isExists)
                    return node;
            }
            return null;
        }

        public bool IsNodeExtension
        {
            get
            {
                return this.Handle.IsNodeExtension;
            }
        }

        /// <summary>
        /// Search for the single node group with the given parent template node id (search recursively)
        /// </summary>
        public virtual INodeGroup SelectSingleNodeGroup(string templateNodeId)
        {
            // Depth-first search that checks this group before its sub groups and returns the
            // first hit; the ordinal == means a null id matches only a null ParentTemplateNodeID,
            // not an empty one.
            if (this.Handle.ParentTemplateNodeID == templateNodeId)
                return this;
            var count = this.SubNodeGroups.Count();
            for (var i = 0; i < count; i++)
            {
                var nodeGroup = this.SubNodeGroups[i].SelectSingleNodeGroup(templateNodeId);
                if (nodeGroup != null)
                    return nodeGroup;
            }
            return null;
        }
        /// <summary>
        /// Search for the node groups with the given parent template node id (search recursively)
        /// </summary>
        public virtual INodeGroup[] SelectNodeGroups(string templateNodeId)
        {
            // Collects every match in the same pre-order as SelectSingleNodeGroup; the result is
            // empty when nothing matches.
            var nodeGroups = new List<INodeGroup>();
            if (this.Handle.ParentTemplateNodeID == templateNodeId)
                nodeGroups.Add(this);
            var count = this.SubNodeGroups.Count();
            for (var i = 0; i < count; i++)
            {
                var nodeGroup = this.SubNodeGroups[i].SelectNodeGroups(templateNodeId);
                nodeGroups.AddRange(nodeGroup);
            }
            return nodeGroups.ToArray();
        }
        public virtual INodeGroup[] SubNodeGroups
        {
            get
            {
                // Stays null when the core collection is not a NodeGroupCollection.
                if (this._subNodeGroups == null)
                {
                    if (this.Handle.NodeGroups is NodeGroupCollection nodeGroups)
                    {
                        var nodeGroupCount = nodeGroups.Count;
                        var subNodeGroups = new List<INodeGroup>(nodeGroupCount);
                        for (var i = 0; i < nodeGroupCount; i++)
                        {
                            subNodeGroups.Add(this.Create(this._submission, nodeGroups[i]));
                        }
                        this._subNodeGroups = subNodeGroups.ToArray();
                    }
                }
                return this._subNodeGroups;
            }
        }
        public virtual IFolder Folder
        {
            get {
                // Stays null while the core group has no root folder and is retried on the next
                // read.
                if (this._folder == null && this.Handle.RootFolder != null)
                    this._folder = this.CreateFolderInstance(this.Handle.RootFolder, this._submission);
                return this._folder;
            }
        }
        public virtual INodeGroup Parent
        {
            get
            {
                // Without a constructor-supplied parent, it is built from the core ParentGroup and
                // cached.
                return this._parent ?? (this._parent = this.Create(this._submission, this.Handle.ParentGroup));
            }
        }
        public virtual CoreNodeGroup Handle => this._nodeGroup;
        /// <summary>
        /// Every read builds new wrappers, so wrappers from different reads are separate objects,
        /// and loops that index Children on each pass rebuild the whole array each time; an empty
        /// array is returned when the core collection is not a NodeGroupCollection.
        /// </summary>
        public virtual INodeGroup[] Children
        {
            get
            {
                if (this.Handle.NodeGroups is NodeGroupCollection nodeGroups)
                {
                    var nodeGroupCount = nodeGroups.Count;
                    var subNodeGroups = new List<INodeGroup>(nodeGroupCount);
                    for (var i = 0; i < nodeGroupCount; i++)
                    {
                        subNodeGroups.Add(this.Create(this._submission, nodeGroups[i]));
                    }
                    return subNodeGroups.ToArray();
                }
                return new INodeGroup[0];
            }
        }
        public virtual string GetMetadataValue(string name)
        {
            // Relies on the core Properties being a MetaDataCollection.
            var properties = this.Handle.Properties as MetaDataCollection;
            return properties.GetMetaDataValue(name);
        }

        /// <summary>
        /// True if the Child Node group with the same leaf id and aliases exists
        /// </summary>
        public virtual bool HasChild(INodeGroup nodeGroup)
        {
            // True when any direct child passes IsCompatible against the given group.
            var count = this.Children.Length;
            for (var i = 0; i < count; i++)
            {
                if (this.Children[i].IsCompatible(nodeGroup))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the first compatible direct child and throws, naming the group's NodeGroupKey,
        /// when none exists.
        /// </summary>
        protected virtual INodeGroup OpenChild(INodeGroup nodeGroup)
        {
            var count = this.Children.Length;
            for (var i = 0; i < count; i++)
            {
                if (this.Children[i].IsCompatible(nodeGroup))
                    return this.Children[i];
            }
            throw new Exception(string.Format("Can't find the compatible NodeGroup for NodeGroup '{0}'", nodeGroup.Handle.DataModel.NodeGroupKey));
        }

        public virtual bool IsCompatible(INodeGroup nodeGroup)
        {
            //***** make sure the group are under the same Parent
            string thisGroupAlias = this.Handle.ParentTemplateNodeID;
            string compareGroupAlias = nodeGroup.Handle.ParentTemplateNodeID;
            // An empty parent template node id is treated as null, so "" and null count as the
            // same parent.
            if (thisGroupAlias?.Length == 0)
                thisGroupAlias = null;
            if (compareGroupAlias?.Length == 0)
                compareGroupAlias = null;
            if ( thisGroupAlias != compareGroupAlias )
                return false;
            //***** make sure that the groups have the same template
            if ( this.Template != null && !this.Template.IsCompatible(nodeGroup.Template))
                return false;
            // The base Properties getter always returns an object, so the final reference
            // comparison is reached only when an override returns null.
            var properties1 = this.Properties;
            if (properties1 != null)
                return properties1.IsCompatible(nodeGroup.Properties);
            return (properties1 == nodeGroup.Properties);
        }

        public virtual IProperties Properties
        {
            get
            {
                // The wrapped collection is null when the core Properties is not a
                // MetaDataCollection, and Properties.IsCompatible counts that as zero entries.
                return new Properties( Handle.Properties as MetaDataCollection);
            }
        }
        public virtual INode ParentFolder
        {
            get
            {
                if (this._parentFolder == null)
                {
                    var parent = this.Parent;
                    if (parent != null)
                    {
                        // For a node extension, the parent folder is the parent of the first
                        // subfolder of the group's root folder, and null is passed to the factory
                        // when there are no subfolders. Otherwise it is the first folder in the
                        // parent group whose template id equals this group's ParentTemplateNodeID,
                        // or null when none is found.
                        if (this.IsNodeExtension)
                        {
                            var subFolders = this.Handle.RootFolder.SubFolders;
                            var subFolder = subFolders.Count > 0 ? (IFolderObject)subFolders[0] : null;
                            this._parentFolder = this.NodeFactory().Create(subFolder?.ParentFolder);
                        }
                        else
                        {
                            var nodes = parent.Handle.FindFolders(new string[] { this.Handle.ParentTemplateNodeID });
                            this._parentFolder = this.NodeFactory().Create(nodes.Length == 0 ? null : nodes[0]);
                        }
                    }
                }
                return this._parentFolder;
            }
        }
    }
}
