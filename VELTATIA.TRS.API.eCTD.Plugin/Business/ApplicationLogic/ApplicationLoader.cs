/*
 * Fills an eCTD application's object graph from a DataSet, running each attach step only for the
 * tables that are set after PrepareDataTable. Load is called once per stage. Level 0 builds a root
 * node group for every submission and grows its tree. Level 1 starts again from the children of
 * that existing root. Calls that carry leaf, document, version, rendition or comment tables hang
 * leaves and their details on the tree already built. Db2NodeGroupObj converts one node group row,
 * reusing a child group with the same key before creating one from its template.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VeltatiaLogger = log4net.Core.ILogger;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic
{
    public class ApplicationLoader : AbstractLoader
    {
        private IEctdApplication _app = null;

        public ApplicationLoader(IApplicationLoader appController, IEctdApplication app)
            : base(appController)
        {
            _app = app;
        }

        /// <summary>
        /// Level 0 creates each submission's root group. Any other level assumes sub.RootNodeGroup
        /// is already set, since its branch and the metadata and leaf steps all dereference it.
        /// </summary>
        public void Load(DataSet ds, int level)
        {
            this.PrepareDataTable(ds);

            foreach (ISubmission sub in _app.Submissions)
            {
                if (this._nodegroupTable != null)
                {
                    if (level == 0)
                    {
                        INodeGroup rootGroup = sub.CreateNodeGroup();
                        // The root group and its folder are made in code with key and ID -1 rather
                        // than from a row, and BuildNodeGroupTree starts from this root.
                        rootGroup.DataModel.NodeGroupKey = -1;
                        rootGroup.OwnerSubmission = sub;
                        rootGroup.RootFolder = rootGroup.FolderObjectInstance(); ;
                        rootGroup.RootFolder.NodeGroup = rootGroup;
                        rootGroup.RootFolder.ID = -1;
                        rootGroup.RootFolder.TemplateNodeID = string.Empty;
                        rootGroup.RootFolder.FolderType = FolderType.ApplicationFolder;
                        this.BuildNodeGroupTree(rootGroup);
                        sub.RootNodeGroup = rootGroup;
                    }
                    else
                    {
                        // Level 1 starts from each top-level child of the root built at level 0
                        // instead of making a new root.
                        foreach (INodeGroup nodeGroup in sub.RootNodeGroup.NodeGroups)
                        {
                            this.BuildNodeGroupTree(nodeGroup);
                        }
                    }
                }
                if (this._metadataTable != null)
                {
                    this.AttachMetaData(sub.RootNodeGroup);
                    sub.RootNodeGroup.RefreshRelation();
                    if (level == 1)
                    {
                        // Only level 1 marks the root folder's children as initialized.
                        this.SetChildInitialized(sub.RootNodeGroup.RootFolder);
                    }
                    this.AttachFolderModule(sub);
                }
            }
            // Leaves are attached in a separate pass, after every submission's tree and metadata
            // are in place.
            if (this._leafTable != null)
                foreach (ISubmission sub in _app.Submissions)
                {
                    this.AttachLeafObject(sub.RootNodeGroup.NodeGroups as NodeGroupCollection);
                }
            // Renditions need the rendition, version and document tables together in one call,
            // which is why GetLeafDetail merges them into one data set.
            if (this._renditionTable != null && this._versionTable != null && this._documentTable != null)
            {
                foreach (ILeafObject leaf in _app.Leafs.Values)
                {
                    this.AttachDmsRendition(leaf);
                }
            }
            if (this._commentTable != null)
            {
                foreach (ILeafObject leaf in _app.Leafs.Values)
                {
                    this.AttachComment(leaf);
                }
            }
            ResetAfterProcessData();
        }

        /// <summary>
        /// Depth-first walk: for each group, leaves are attached under its root folder, then the
        /// same is done for its child groups.
        /// </summary>
        protected virtual void AttachLeafObject(NodeGroupCollection col)
        {
            if (_leafTable != null)
            {
                foreach (INodeGroup nodeGroup in col)
                {
                    AttachLeafObject(nodeGroup.RootFolder, nodeGroup.DataModel.NodeGroupKey);
                    this.AttachLeafObject(nodeGroup.NodeGroups as NodeGroupCollection);
                }
            }
        }

        /// <summary>
        /// Leaves are read only for a folder whose NodeGroupKey matches the given key. Each
        /// subfolder then goes to the single-argument overload.
        /// </summary>
        protected virtual void AttachLeafObject(IFolderObject folder, long nodegroupkey)
        {
            if (folder == null)
                return;
            if (folder.NodeGroupKey == nodegroupkey)
            {
                GetLeafObjects(folder);
            }
            foreach (IFolderObject subFolder in folder.SubFolders)
            {
                this.AttachLeafObject(subFolder);
            }
        }

        /// <summary>
        /// Searches parent's children by nodegroupkey first. A row for key 42 whose group already
        /// sits under parent refreshes that object through Data2Object instead of adding a
        /// duplicate. Only an unseen key creates a group from the row's TemplateKey.
        /// </summary>
        protected override INodeGroup Db2NodeGroupObj(INodeGroup parent, DataRow row, bool isVirtual = false)
        {
            //Go through All TrsNodeGroups to find the nodegroup, if not, create new one.
            bool isFound = false;
            INodeGroup nodeGroup = null;
            Int64 nodegroupkey = Convert.ToInt64(row["nodegroupkey"]);
            foreach (INodeGroup node in parent.NodeGroups)
            {
                if (node.DataModel.NodeGroupKey == nodegroupkey)
                {
                    isFound = true;
                    nodeGroup = node;
                    break;
                }
            }

            if (!isFound)
            {
                long templateKey = long.Parse(row["TemplateKey"].ToString());
                nodeGroup = this.CreateNodeGroupByTemplate(templateKey, parent);
                nodeGroup.OwnerSubmission = parent.OwnerSubmission;
                nodeGroup.ParentGroup = parent;
                NodeGroupCollection col = parent.NodeGroups as NodeGroupCollection;
                if (col != null)
                {
                    col.Add(nodeGroup);
                    parent.NodeGroups = col;
                }
            }

            nodeGroup.Data2Object(row);

            nodeGroup.Template = GetEctdTemplateByNodeGroup(nodeGroup);

            this.AttachMetaData(nodeGroup);

            // Folders are built only when IsDeleted is 0 and the template category is not
            // METADATA. A null or non-zero IsDeleted leaves the group without folders.
            if (nodeGroup.DataModel.IsDeleted != null && nodeGroup.Template.Category != "METADATA")
            {
                if (nodeGroup.DataModel.IsDeleted != null && nodeGroup.DataModel.IsDeleted.Value == 0)
                {
                    nodeGroup.BuildFolderTree();
                    this.AttachTempFolderID(nodeGroup.RootFolder);
                    this.AttachFolderObject(nodeGroup.RootFolder);
                }
            }

            return nodeGroup;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
