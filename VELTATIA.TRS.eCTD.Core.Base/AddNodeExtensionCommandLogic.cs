/*
 * Creates a node-extension node group under a parent folder, fills in its metadata and inserts it
 * into the database. The new group takes its submission, parent group and template node ID from
 * the parent, and its template from the template manager. If there is no template, the method
 * returns null before any metadata is added or anything is inserted. Each metadata entry comes
 * from the injected factories and gets a fixed sort order. The group's level is one more than the
 * parent's, and subclasses can override ExtensionMetaData to add two more entries.
 */
using System;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	public class AddNodeExtensionCommandLogic : Interface.IAddNodeExtensionCommandLogic
    {
        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }
        
        [Dependency]
        public Func<IMetaData> CreateMetaData { get; set; }
        
        [Dependency]
        public Func<NodeExtensionVariable> CreateNodeExtensionVariable { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Calls the injected factory on first use and caches the result, so later reads reuse the
        /// same helper. Stays null while no factory is injected.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }

                return _serviceHelper;
            }
        }

		///<summary>
		///Construct node group
		///</summary>
		///<param name="sFolderName">User input Node Extension folder name.</param>
		///<param name="leafPath"> ex: #m1\xx\xxx</param>
		///<returns> INodeGroup</returns>
		public INodeGroup CreateNodeGroupNodeExtension(IFolderObject parent, string param, string nodeTitle, string sFolderName, string leafPath, bool isNodeExtensionSubfolder, double lastSortOrder)
		{
            INodeGroup nodeGroup = CreateNodeGroup();
			nodeGroup.OwnerSubmission = parent.NodeGroup.OwnerSubmission; 
			nodeGroup.ParentGroup = parent.NodeGroup; 
			nodeGroup.ParentTemplateNodeID = parent.TemplateNodeID;
			nodeGroup.SortOrder = lastSortOrder;
			// The node-extension template is requested for version "1.0". It may be null, which
			// the check below handles.
			nodeGroup.Template = ServiceHelper.TemplateManager.GetNodeExtensionTemplate<EctdTemplate>("1.0");

            var properties = nodeGroup.Properties as MetaDataCollection;

			// This check runs after the group's fields are set but before any metadata is added. A
			// null return therefore leaves nothing in the database.
			if (nodeGroup.Template == null) 
			{
				return null;
			}

            properties.Add(CreateMetaData4Params(nodeGroup, "Title", nodeTitle, 1));
            // The folder name is passed through FormatTitle, with its own full length as the
            // limit. The result is used both for FolderName and for the subfolder leaf path.
            sFolderName = new DmsDocumentHelper().FormatTitle(sFolderName, sFolderName.Length, false);
            properties.Add(CreateMetaData4Params(nodeGroup, "FolderName", sFolderName, 2));
			
			// A subfolder stores the given leaf path joined with the folder name by
			// PathHelper.Combine, plus an IsSubFolder flag. Otherwise the leaf path is stored as
			// given and no flag is added.
			if (isNodeExtensionSubfolder) 
			{
                    properties.Add(CreateMetaData4Params(nodeGroup, "LeafPath", new PathHelper().Combine(leafPath, sFolderName), 3));
                    properties.Add(CreateMetaData4Params(nodeGroup, "IsSubFolder", "true", 4));
			}
			else
			{
                properties.Add(CreateMetaData4Params(nodeGroup, "LeafPath", leafPath, 3));
			}

			int iLevel = 0;

            // The level is read from the parent's metadata under the NodeExtensionVariable.Level
            // key. If it is missing or blank, the level stays 0; otherwise it is the parent's plus
            // one, so a parent level of "2" gives "3".
            var level = (parent.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue(CreateNodeExtensionVariable().Level);
			if (!StringHelper.IsNullOrEmpty(level, true)) 
			{ 
				iLevel = Convert.ToInt32(level) + 1;
			}

            properties.Add(CreateMetaData4Params(nodeGroup, CreateNodeExtensionVariable().Level, iLevel.ToString(), 5));

			// JPParam and BlockTitle (the node title again) are added only when the override
			// returns true. The base class always returns false.
			if (ExtensionMetaData(nodeGroup.OwnerSubmission))
			{
                var paramMetaData = CreateMetaData4Params(nodeGroup, "JPParam", param, 6);
				properties.Add(paramMetaData);

                var blockTitleMetaData = CreateMetaData4Params(nodeGroup, "BlockTitle", nodeTitle, 7);
				properties.Add(blockTitleMetaData);
			}

            // The insert comes last, so the stored group already has all its properties.
            nodeGroup.InsertDb();
            return nodeGroup;
		}

        /// <summary>
        /// Creates a fresh metadata object from the factory and binds it to the group with the
        /// given key, value and sort order.
        /// </summary>
        private IMetaData CreateMetaData4Params(INodeGroup nodeGroup, string key, string value, long sortOrder)
        {
            IMetaData metaData = CreateMetaData();
            metaData.SetProperties(nodeGroup, key, value, sortOrder);
            return metaData;
        }

		/// <summary>
		/// Hook that decides whether the submission gets the extra metadata entries. It is false
		/// here.
		/// </summary>
		public virtual bool ExtensionMetaData(ISubmission submission)
		{
			return false;
		}
	}
}
