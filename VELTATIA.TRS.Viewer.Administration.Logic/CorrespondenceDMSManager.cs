/*
 * Lists the correspondence files stored in one dossier's DMS folders as rows of a four-column
 * table. The constructor captures the dossier and the user whose DMS credential is used for every
 * lookup; it either loads the dossier by key through the dossier manager or takes one ready-made.
 * GetCorrespondenceData reads the configured DMS folder names and joins each onto the dossier's
 * archive location. It walks every distinct resolved folder recursively and turns each file into a
 * row of name, modified date, virtual-directory path and object id.
 */
using System;
using System.Collections.Generic;
using System.Data;

using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;

using PathUtility = VELTATIA.TRS.Common.Win.IO.Path;
using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;


namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    /// <summary>
    /// The CorrespondenceDMSManager gets data for Correspondences elements for DMS
    /// </summary>
    class CorrespondenceDMSManager : ICorrespondence
    {
        #region Constants

        /// <summary>
        /// Files with exactly this name are skipped when folder contents are listed; the comparison
        /// is case-sensitive.
        /// </summary>
        private const string THUMBNAIL_FILENAME = "Thumbs.db";

        #endregion

        #region Private Members

        IDossierManagerBusiness _dossierManagerBusiness = null;
        private long _dossierKey;
        private VELTATIA.TRS.Viewer.Entity.DossierView.Dossier _dossier; 
        private TrsVwrUser _user = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the dossier through the dossier manager here, so the manager must be non-null. A
        /// null dossier is tolerated later, because GetCorrespondenceData then returns an empty
        /// table.
        /// </summary>
        public CorrespondenceDMSManager(long dossierKey, IDossierManagerBusiness dossierManagerBussiness, TrsVwrUser user)
        {
            this._dossierKey = dossierKey;
            this._dossierManagerBusiness = dossierManagerBussiness;
            this._dossier = _dossierManagerBusiness.GetInitialDossier(_dossierKey);
            this._user = user;
        }

        /// <summary>
        /// Uses the given dossier without a lookup; it must not be null because its key is read
        /// immediately.
        /// </summary>
        public CorrespondenceDMSManager(VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier, IDossierManagerBusiness dossierManagerBussiness, TrsVwrUser user)
        {
            this._dossierKey = dossier.DossierKey;
            this._dossier = dossier;
            this._dossierManagerBusiness = dossierManagerBussiness;
            this._user = user;
        }

        private IDossierManagerBusiness DossierManagerBusiness { get { return _dossierManagerBusiness; } }

        /// <summary>
        /// Returns the stored user, or null when none was supplied, and the DMS credential for
        /// every lookup is built from this value.
        /// </summary>
        private TrsVwrUser currentUser
        {
            get
            {
                TrsVwrUser vwrUser = null;
                if (_user != null)
                {
                    vwrUser = _user;
                }
                return vwrUser;
            }
        }

        #endregion

        #region ICorrespondence implementation
        /// <summary>
        /// The CorrespondenceDMSManager gets data for Correspondences elements for DMS
        /// </summary>
        public System.Data.DataTable GetCorrespondenceData()
        {
            DataTable dataTable = this.CreateTableSchema();

            if (_dossier != null)
            {
                string dossierFolderHandle = _dossier.ArchiveLocation;
                List<string> dmsRepositoryPath = new List<string>();
                // The configuration access object is resolved with the constructor argument true
                // and is then handed to the settings business resolved on the next line.
                IConfigDBAccess configDBAccess = DIContainerAccess.Instance.Resolve<IConfigDBAccess>(new List<object>() { true });
                ICorrespondenceSettingsBusiness correspondenceSettingsBusiness = DIContainerAccess.Instance.Resolve<ICorrespondenceSettingsBusiness>(new List<object>() { configDBAccess });
                List<CorrespondenceDMS> dmsConfigSettings = correspondenceSettingsBusiness.GetDMSConfigSetting();
                foreach (CorrespondenceDMS dmsConfigSetting in dmsConfigSettings)
                {
                    // Each configured folder is processed inside its own try, so an error in one
                    // folder is swallowed and the loop moves on. Rows already added for that
                    // folder stay in the table.
                    try
                    {
                        //make simple folder path where folder starts after Username i.e. after dossier_folder
                        string dossierCorrespondencesFolderPath = PathUtility.Combine(dossierFolderHandle, dmsConfigSetting.FolderName);//DMS Folder name read from config

                        DmsCredential dmsCredential = DmsAccessUtil.CreateDmsCredential(currentUser);
                        DmsFolder dmsFolder = DmsAccessUtil.GetInformationDmsFolder(dossierCorrespondencesFolderPath, dmsCredential);
                        if (dmsFolder == null)
                        {
                            continue;
                        }
                        string currentRepository = dmsFolder.FullPath;
                        // File-system paths are lower-cased for the duplicate check only. Two
                        // settings reaching the same folder as Docs and docs are therefore listed
                        // once, while paths from other drivers are compared exactly.
                        if (dmsFolder.Driver == "File System")
                        {
                            currentRepository = currentRepository.ToLower();
                        }
                        if (dmsRepositoryPath.Contains(currentRepository))
                        {
                            continue;
                        }
                        dmsRepositoryPath.Add(currentRepository);

                        // The listing uses the original FullPath, not the lower-cased key.
                        List<IDmsObject> dmsObjects = DmsAccessUtil.GetFolderContentRecursive(dmsFolder.FullPath, false, dmsCredential);
                        foreach (IDmsObject dmsObject in dmsObjects)
                        {
                            if (dmsObject.DmsType == DmsObjectType.Folder)
                            {
                                continue;
                            }

                            DmsFile dmsFile = dmsObject as DmsFile;
                            if (dmsFile == null || dmsFile.Name == THUMBNAIL_FILENAME)
                            {
                                continue;
                            }

                            DataRow dataRow = dataTable.NewRow();
                            string extension = PathUtility.GetExtension(dmsFile.FullPath);
                            // When the path has no extension but a content type is known, the type
                            // is appended to both the name and the path in place. Example: Letter
                            // with ContentType pdf becomes Letter.pdf, and the Url column is then
                            // built from the extended path.
                            if (string.IsNullOrEmpty(extension) && !string.IsNullOrEmpty(dmsFile.ContentType))
                            {
                                dmsFile.Name = dmsFile.Name + "." + dmsFile.ContentType;
                                dmsFile.FullPath = dmsFile.FullPath + "." + dmsFile.ContentType;
                            }
                            // These column positions must match the order in CreateTableSchema:
                            // name, modified date, Url, ObjectId.
                            dataRow[0] = dmsFile.Name;
                            dataRow[1] = dmsFile.ModifiedDateTime;
                            dataRow[2] = PathUtil.GetVDPath(dmsFile.FullPath);                        
                            dataRow[3] = dmsFile.DmsFileObjectId;
                            dataTable.Rows.Add(dataRow);
                        }
                    }
                    catch
                    {
                        //Do nothing
                    }
                }
            }
            return dataTable;
        }
        #endregion
            #region Support Methods
        /// <summary>
        /// Create data table schema for Correspondence DMS
        /// </summary>
        /// <returns></returns>
        private DataTable CreateTableSchema()
        {
            // A fresh table is built on every call, so no rows carry over between calls.
            DataTable dataTable = new DataTable("CorespondenceDMS");
            //Added Object ID for download all file
            dataTable.Columns.AddRange( new DataColumn[]{ new DataColumn("Document Name", typeof(string)),
                                                          new DataColumn("Modified Date", typeof(DateTime)),
                                                          new DataColumn("Url", typeof(string)),
                                                          new DataColumn("ObjectId", typeof(string))});
            return dataTable;
        }
        #endregion
    }
}
