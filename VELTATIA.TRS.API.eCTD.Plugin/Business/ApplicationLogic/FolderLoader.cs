/*
 * Refreshes the folder versions of a life-cycle folder from a DataSet. It rebuilds their node
 * group trees where the owning FolderObjectLoader's flags or the folder type call for it.
 * Db2NodeGroupObj converts one node group row, reusing a child group with the same key or creating
 * a new one. It records every key it handles, so a repeated key yields null for as long as this
 * loader lives. Folder trees rebuilt while a folder is loaded receive that folder's module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VeltatiaLogger = log4net.Core.ILogger;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic
{
    public class FolderLoader : AbstractLoader
    {
        /// <summary>
        /// Kept as its concrete type so Load can read _nodeExtensionRequired and _elnerenRequired.
        /// </summary>
        private FolderObjectLoader _folderController;
        /// <summary>
        /// Module of the folder being loaded. It is set before that folder's tree is rebuilt and
        /// read by Db2NodeGroupObj.
        /// </summary>
        private Modules _module;
        public FolderLoader(FolderObjectLoader appController) : base(appController)
        {
            _folderController = appController;
        }

        /// <summary>
        /// Keys of node groups already converted by this loader; only the keys matter and values
        /// stay null.
        /// </summary>
        SortedList refreshedNodeGroup = new SortedList();

        public void Load(DataSet ds, ILifeCycleFolder lifeCyclefolder)
        {
            this.PrepareDataTable(ds);

            foreach (IFolderObject folder in lifeCyclefolder.FolderVersions)
            {
                this.Db2FolderObject(folder);
                _module = folder.Module;
                if (folder.CustomDraw || folder.FolderType == FolderType.TranslationFolder)
                {
                    this.AttachMetaData(folder.NodeGroup);
                }
                // Node groups are rebuilt only where node extensions or ELNEREN are required and the
                // folder allows them, or for version folders.
                if (_folderController._nodeExtensionRequired && folder.CanHaveNodeExtension || (_folderController._elnerenRequired && folder.CanHaveElneren || folder.FolderType == FolderType.VersionFolder))
                {

                    // Because && binds tighter than ||, a version folder qualifies whatever the
                    // required flags say.
                    this._rootInitialized = true;
                    BuildNodeGroupTree(folder.NodeGroup);
                    folder.NodeGroup.RefreshRelation();
                }
                // Set for every folder version, whether or not its tree was rebuilt.
                folder.SubFolderInitialized = true;
            }
        }

        /// <summary>
        /// A key already in refreshedNodeGroup returns null at once, so a group reached again
        /// through another folder version is not converted twice. Unlike ApplicationLoader, a
        /// missing group is created with parent.CreateNodeGroup rather than from a template.
        /// </summary>
        protected override INodeGroup Db2NodeGroupObj(INodeGroup parent, DataRow row, bool isVirtual = false)
        {
            //Go through All TrsNodeGroups to find the nodegroup, if not, create new one.
            Int64 nodegroupkey = Convert.ToInt64(row["nodegroupkey"]);
            if(refreshedNodeGroup.ContainsKey(nodegroupkey))
            {
                return null;
            }
            refreshedNodeGroup[nodegroupkey] = null;

            bool isFound = false;
            INodeGroup nodeGroup = null;
            foreach (INodeGroup node in parent.NodeGroups)
            {
                if (node.DataModel.NodeGroupKey == nodegroupkey)
                {
                    isFound = true;
                    nodeGroup = node;
                    break;
                }
            }

            // In case nodeGroup only available in database but not in parent NodeGroup (applictoion loaded firstly)
            if (!isFound)
            {
                nodeGroup = parent.CreateNodeGroup();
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
            // METADATA. The rebuilt folders here also receive the current folder's module.
            if (nodeGroup.DataModel != null && nodeGroup.DataModel.IsDeleted != null && nodeGroup.Template.Category != "METADATA")
            {
                if (nodeGroup.DataModel != null &&
                    nodeGroup.DataModel.IsDeleted != null &&
                    nodeGroup.DataModel.IsDeleted.Value == 0)
                {
                    nodeGroup.BuildFolderTree();
                    this.AttachTempFolderID(nodeGroup.RootFolder);
                    this.AttachFolderObject(nodeGroup.RootFolder);
                    this.AttachFolderModule(nodeGroup.RootFolder, _module);
                }
            }
            return nodeGroup;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Cleared after base disposal, so a disposed loader holds no keys.
            this.refreshedNodeGroup.Clear();
        }
    }
}
