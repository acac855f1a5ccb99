/*
 * Applies an edit of a node extension's title and folder name to a node group's metadata, and can
 * turn the node into a subfolder or back. EditNodeExtension reads the Title, FolderName, LeafPath
 * and IsSubFolder entries from the node group's MetaDataCollection and stops early when nothing
 * would change. Otherwise it inserts, updates or deletes those entries both in the database and in
 * the collection. After saving the node group, it rewrites the stored leaf paths of every nested
 * subfolder and records an audit entry. CheckDuplicatedNodeExtension and UpdateAdditionalMetaData
 * are virtual hooks that a derived class can replace to change the duplicate test or to save extra
 * metadata.
 */
using Unity;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Win.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class EditNodeExtensionCommandLogic : VELTATIA.TRS.eCTD.Core.Interface.IEditNodeExtensionCommandLogic
    {
     
        IServiceHelper _serviceHelper = null;
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>
        /// Resolved lazily from GetServiceHelper on first use and cached. It stays null if no
        /// factory was injected, so the audit call at the end of EditNodeExtension depends on that
        /// factory being set.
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

        /// <summary>
        /// Created per instance rather than injected, and used only to format the new folder name.
        /// </summary>
        DmsDocumentHelper DmsDocumentServiceHelper = new DmsDocumentHelper();
        /// <summary>
        /// Used for every metadata entry this class creates; the new entry reaches the database
        /// only when InsertDb is called on it.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetaDataWith4Params { get; set; }

        //Create function to check duplicate
        public virtual bool CheckDuplicatedNodeExtension(MetaDataCollection metaDataCollectionReferences, string title, string folderName, string param)
        {
            // Reports a duplicate only when both the stored Title and the stored FolderName equal
            // the given values; a missing entry is compared as null through the null-conditional
            // access. EditNodeExtension also requires the subfolder state to be unchanged before
            // it treats the edit as a no-op.
            var mdTitle = metaDataCollectionReferences.GetMetaData("Title");
            var mdFolderName = metaDataCollectionReferences.GetMetaData("FolderName");

            if (VELTATIA.TRS.Common.Utility.Helper.StringHelper.Equals(mdTitle?.Value, title)
                && VELTATIA.TRS.Common.Utility.Helper.StringHelper.Equals(mdFolderName?.Value, folderName))
            {
                //Duplicate node extension will return true
                return true;
            }

            return false;
        }

        /// <summary>
        /// Empty hook called by EditNodeExtension with the dialog title and parameter, after the
        /// subfolder metadata is handled and before the title is saved; override it to persist
        /// extra metadata.
        /// </summary>
        public virtual void UpdateAdditionalMetaData(INodeGroup ng, string title, string inputParam)
        {
        }


        /// <summary>
        /// Returns false without saving when the edit changes nothing; otherwise it saves and
        /// returns whether a subfolder step ran. The Title entry must exist, because its value is
        /// read unconditionally. A false result can still follow a save: a node that was never a
        /// subfolder, is not requested as one and has no LeafPath entry skips both subfolder blocks
        /// but still has its title and folder name written.
        /// </summary>
        public virtual bool EditNodeExtension(ISubmission selectedSubmission,
            IFolderObject folderObject,
            INodeGroup ng,
            string dlgTitle,
            string dlgFolderName,
            string dlgParam,
            bool dlgIsNodeExtensionSubfolder,
            bool dlgIsTitleChanged)
        {
            bool success = false;
            MetaDataCollection metaDataCollectionReferences = ng.Properties as MetaDataCollection;

            var isSubFolder = metaDataCollectionReferences.GetMetaData("IsSubFolder");
            var leafPath = metaDataCollectionReferences.GetMetaData("LeafPath");
            var title = metaDataCollectionReferences.GetMetaData("Title");
            var folderName = metaDataCollectionReferences.GetMetaData("FolderName");

            // Stays empty when no FolderName entry exists yet, so the audit text then shows ''.
            string oldValueFolderName = string.Empty;

            if (folderName != null)
            {
                oldValueFolderName = folderName.Value;
            }
            // Log --------
            string oldNode = string.Format("'{0}'/'{1}'", title.Value, oldValueFolderName);
            // Leaf path before the edit, taken from metadata if present and otherwise from the
            // folder; for an existing subfolder it is reread from LeafPath further down.
            string oldFolder = leafPath == null ? folderObject.LeafPath : leafPath.Value;
            // ---------------------

            //Step 1 : Check duplicate Node Extension
            if(CheckDuplicatedNodeExtension(metaDataCollectionReferences, dlgTitle, dlgFolderName, dlgParam)
                && (isSubFolder != null) == dlgIsNodeExtensionSubfolder)
            {
                // Example: stored Title 'A', stored FolderName 'f' and an IsSubFolder entry
                // present, with dialog values 'A' and 'f' and the subfolder option on. Nothing is
                // written and no audit entry is made.
                return false;
            }

            //Step 2 : Update Folder Title

            dlgFolderName = DmsDocumentServiceHelper.FormatTitle(dlgFolderName, dlgFolderName.Length, false);

            // Every later write uses the folder name as formatted by FormatTitle above. This block
            // handles nodes that were not a subfolder before.
            if (isSubFolder == null)
            {
                //Not Node Extension Subfolder before
                if (dlgIsNodeExtensionSubfolder)
                {
                    //Create Subfolder

                    #region -- Append folder name

                    if (folderName == null)
                    {
                        // A FolderName entry created here gets its node group set explicitly
                        // before the insert.
                        folderName = CreateMetaDataWith4Params(ng, "FolderName", dlgFolderName, 1);
                        folderName.NodeGroup = ng;
                        folderName.InsertDb();
                    }
                    else
                    {
                        folderName.Value = dlgFolderName;
                        folderName.UpdateDb();
                    }
                    #endregion

                    #region -- Append leaf path

                    if (leafPath == null)
                    {
                        // The new leaf path is the folder's current leaf path with the folder name
                        // appended.
                        leafPath = CreateMetaDataWith4Params(ng, "LeafPath", VELTATIA.TRS.Common.Win.IO.Path.Combine(folderObject.LeafPath, dlgFolderName), 2);
                        leafPath.InsertDb();
                    }
                    else
                    {
                        leafPath.Value = VELTATIA.TRS.Common.Win.IO.Path.Combine(folderObject.LeafPath, dlgFolderName);
                        leafPath.UpdateDb();
                    }
                    #endregion

                    // The code decides subfolder state by whether this entry is present, not by
                    // its value.
                    isSubFolder = CreateMetaDataWith4Params(ng, "IsSubFolder", "true", 3);
                    isSubFolder.InsertDb();

                    metaDataCollectionReferences.Add(isSubFolder);
                    metaDataCollectionReferences.Add(leafPath);
                    metaDataCollectionReferences.Add(folderName);

                    ng.Properties = metaDataCollectionReferences;
                    // Setting success here makes the code skip the later block for existing
                    // subfolders.
                    success = true;
                }
                else
                {
                    //Not Node Extension Subfolder init (for All)
                    leafPath = metaDataCollectionReferences.GetMetaData("LeafPath");
                    // Only an existing LeafPath is reset to the folder's own path. Without one,
                    // success stays false and the next block also finds no leaf path.
                    if(leafPath != null)
                    {
                        leafPath.Value = folderObject.LeafPath;
                        leafPath.UpdateDb();
                        success = true;
                    }
                }
            }
            UpdateAdditionalMetaData(ng, dlgTitle, dlgParam);

            if (!success)
            {
                // Node Extension Subfolder before
                if (leafPath != null)
                {
                    // For an existing subfolder, the previous path comes from its LeafPath entry.
                    oldFolder = leafPath.Value;
                    if (!dlgIsNodeExtensionSubfolder)
                    {
                        //Clear Subfolder
                        leafPath.DeleteDb();
                        // Turning the subfolder option off removes all three entries from the
                        // database and from the collection. FolderName is then set to null, so it
                        // is recreated further down with the new name.
                        isSubFolder.DeleteDb();
                        folderName.DeleteDb();

                        metaDataCollectionReferences.Remove(leafPath);
                        metaDataCollectionReferences.Remove(isSubFolder);
                        ng.Properties = metaDataCollectionReferences;

                        if (folderName != null)
                        {
                            metaDataCollectionReferences.Remove(folderName);
                            ng.Properties = metaDataCollectionReferences;
                            folderName = null;
                        }
                    }
                    else
                    {
                        // The node is still a subfolder. The path is rebuilt from the parent
                        // folder's leaf path, a separator and the new name, and is written to both
                        // the metadata and the folder only when it differs.
                        if (leafPath.Value != VELTATIA.TRS.Common.Win.IO.Path.Combine(folderObject.ParentFolder.LeafPath + "/", dlgFolderName))
                        {
                            leafPath.Value = VELTATIA.TRS.Common.Win.IO.Path.Combine(folderObject.ParentFolder.LeafPath + "/", dlgFolderName);
                            leafPath.UpdateDb();
                            folderObject.LeafPath = leafPath.Value;
                            folderObject.UpdateDb();
                        }
                    }
                    success = true;
                }
            }

            //UpdateTitle
            title.Value = dlgTitle;
            // Title and FolderName are saved on every path past the duplicate check, whatever the
            // value of success.
            title.UpdateDb();

            if (folderName == null)
            {
                //Create FolderName Property
                folderName = CreateMetaDataWith4Params(ng, "FolderName", dlgFolderName, 2);
                folderName.InsertDb();
                metaDataCollectionReferences.Add(folderName);
                ng.Properties = metaDataCollectionReferences;
            }
            else
            {
                //Update FolderName Property
                folderName.Value = dlgFolderName;
                folderName.UpdateDb();
            }

            //Update Node Group
            ng.UpdateDb();

            // Read after the edits above, so it reflects any leaf path change made to the folder.
            string newValueFolderName = folderObject.LeafPath;

            UpdateSubFolders(folderObject, oldFolder, newValueFolderName);


            // Log --------
            string newNode = String.Format("'{0}'/'{1}'", dlgTitle, dlgFolderName);
            // Both ServiceHelper and the folder's parent are dereferenced here, so both must
            // exist. The entry carries the old and new 'title'/'folder' strings and the parent's
            // full title.
            ServiceHelper.AuditTrailService.Audit(
                new TrsHistory(folderObject.ID, 3, "AuditTrail.Folder.NodeExtensionUpdated.3",
                new string[] { oldNode, newNode, folderObject.ParentFolder.FullTitle }
                ));
            // ---------------------

            return success;
        }

        /// <summary>
        /// Walks the subtree depth-first, saving deeper folders before their parent. For each
        /// subfolder it copies the current LeafPath property into the LeafPath metadata entry, if
        /// that entry exists, and then saves the folder. Each subfolder's node group properties
        /// must be a MetaDataCollection.
        /// </summary>
        private void UpdateSubFolders(IFolderObject mainFolder, string oldTitle, string newParentLeafPath)
        {
            IMetaData leafPath = null;

            foreach (IFolderObject subFolder in mainFolder.SubFolders)
            {
                if (subFolder.SubFolders.Count > 0)
                {
                    UpdateSubFolders(subFolder, oldTitle, newParentLeafPath);
                }
                leafPath = (subFolder.NodeGroup.Properties as MetaDataCollection).GetMetaData("LeafPath");

                if (leafPath != null)
                {
                    leafPath.Value = subFolder.LeafPath;
                    leafPath.UpdateDb();
                }
                subFolder.UpdateDb();
            }
        }
    }
}
