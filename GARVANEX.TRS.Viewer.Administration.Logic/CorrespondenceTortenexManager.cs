/*
 * Builds a DataTable of correspondence documents for one dossier by matching files listed from the
 * DMS against documents returned by the dossier manager business. The constructor fixes the
 * dossier, the dossier manager business and the user. GetCorrespondenceData reads the
 * correspondence settings through a lazily created config access and asks the dossier manager for
 * matching documents. It then builds one folder path for each setting on the dossier's volume,
 * lists the files in each folder, and adds a row for every file whose object id maps to one of
 * those documents. CreateTableSchema supplies the column layout that the rows must follow.
 */
using VELTATIA.TRS.Viewer;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Logic;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Entity.TortenexVault;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Utilities;

using CorrespondenceTortenex = VELTATIA.TRS.Viewer.Administration.Entity.CorrespondenceTortenex;
using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;

namespace GARVANEX.TRS.Viewer.Administration.Logic
{
    public class CorrespondenceTortenexManager : BaseBusiness, ICorrespondence
    {
        private static ILog _log = LogManager.GetLogger(typeof(CorrespondenceTortenexManager));


        private long _dossierKey;
        private Dossier _dossier;

        private IConfigDBAccess _configDBAccessWithoutTransaction = null;
        private IConfigDBAccess _configDBAccessWithTransaction = null;
        /// <summary>
        /// Caches one config access per transaction flag for the life of this manager, so repeated
        /// calls reuse the same instance. The flag is passed to the container as the single
        /// constructor argument.
        /// </summary>
        private IConfigDBAccess GetConfigDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                if (_configDBAccessWithTransaction == null)
                {
                    _configDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IConfigDBAccess>(new List<object> { true });
                }
                return _configDBAccessWithTransaction;
            }
            else
            {
                if (_configDBAccessWithoutTransaction == null)
                {
                    _configDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IConfigDBAccess>(new List<object> { false });
                }
                return _configDBAccessWithoutTransaction;
            }

        }
        /// <summary>
        /// Resolves a new settings business on every call, bound to the cached config access and
        /// the current user. A resolve failure is logged and then rethrown to the caller.
        /// </summary>
        private ICorrespondenceSettingsBusiness GetCorrespondenceSettingsBusiness(bool isTransaction = false)
        {
            try
            {
                ICorrespondenceSettingsBusiness correspondenceSettingsBusiness = DIContainerAccess.Instance.Resolve<ICorrespondenceSettingsBusiness>(new List<object> { GetConfigDBAccess(isTransaction), CurrentUser });
                return correspondenceSettingsBusiness;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Correspondence Settings Business.", ex);
                throw ex;
            }
        }
        private IDossierManagerBusiness _dossierManagerBusiness = null;
        private IDossierManagerBusiness DossierManagerBusiness
        {
            get
            {
                return _dossierManagerBusiness;
            }
        }


        private Dossier Dossier
        {
            get
            {
                return _dossier;
            }
        }
        /// <summary>
        /// The dossier is dereferenced at once, so it must be non-null.
        /// </summary>
        public CorrespondenceTortenexManager(Dossier dossier, IDossierManagerBusiness dossierManagerBussiness, TrsVwrUser user)
            : base(user)
        {
            _dossierKey = dossier.DossierKey;
            _dossier = dossier;
            _dossierManagerBusiness = dossierManagerBussiness;
        }

        /// <summary>
        /// Returns the empty schema table when no documents match. Otherwise it returns one row for
        /// each listed file that maps to exactly one returned document.
        /// </summary>
        public DataTable GetCorrespondenceData()
        {
            var dt = CreateTableSchema();
            var dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
            var dossierDmsVolume = DmsAccessUtil.GetVolumeName(_dossier.Repository.ArchivePath, dmsCredential);
            var correspondenceConfigVeevas = GetCorrespondenceSettingsBusiness().GetTortenexConfigSetting();
            var lsDocument = _dossierManagerBusiness.GetDocumentsByTortenexAppName(_dossier.Name, _dossier.Repository.ArchivePath, correspondenceConfigVeevas);
            // Returning here skips the DMS folder listing entirely.
            if (lsDocument == null || lsDocument.Count==0)
                return dt;
            
            List<string> urlDirs = new List<string>();
            foreach (var item in correspondenceConfigVeevas)
            {
                // Only settings whose Volume equals the dossier's DMS volume produce a folder, so
                // settings for other volumes are ignored.
                if (dossierDmsVolume != item.Volume)
                {
                    continue;
                }
                // Example: ArchiveType "A", volume "V", Type "T" and a blank SubType give "A\V\T".
                // With SubType "S" and Classification "C" the path becomes "A\V\T\S\C". Trim is
                // called on SubType and Classification, so both must be non-null.
                var urlDir = _dossier.Repository.ArchiveType + "\\" + dossierDmsVolume+"\\" + Util.UrlEncode(item.Type);
                var checkSubType = string.IsNullOrEmpty(item.SubType.Trim());
                var checkClassification = string.IsNullOrEmpty(item.Classification.Trim());
                urlDir += checkSubType ? "" : "\\" + Util.UrlEncode(item.SubType.Trim());
                // Classification is appended only when SubType is present, so a classification
                // without a subtype adds nothing to the path.
                urlDir += checkSubType || checkClassification ? "" : "\\" + Util.UrlEncode(item.Classification.Trim());
                urlDirs.Add(urlDir);
            }
            var lsFiles = new List<DmsFile>();
            foreach (var item in urlDirs)
            {
                lsFiles.AddRange(DmsAccessUtil.GetFiles(item, dmsCredential));
            }
            foreach (var item in lsFiles)
            {
                // Example: an object id of "XX;DOabc@v1" splits into "XX" and "DOabc@v1". The
                // first part that starts with "DO" is kept with those two letters removed, giving
                // "abc@v1".
                var listSplitFileObjectId = item.DmsFileObjectId.Split(';');
                var objectId = listSplitFileObjectId.Where(x => x.StartsWith("DO")).FirstOrDefault()?.Remove(0, 2);
                if (string.IsNullOrEmpty(objectId))
                {
                    continue;
                }
                // Keeps the text before the first '@', so "abc@v1" gives "abc". A DO part with no
                // '@' makes IndexOf return -1, and Remove then throws.
                string documentId = objectId?.Remove(objectId.IndexOf('@'));

                // SingleOrDefault throws if two returned documents share the same Id. A file with
                // no matching document adds no row.
                VaultDocument vaultDoc = lsDocument.Where(d => d.Id == documentId).SingleOrDefault();
                if(vaultDoc != null)
                {
                    // Values follow the column order set in CreateTableSchema. The modified date
                    // goes into the DateTime column.
                    dt.Rows.Add(vaultDoc.Name__v,
                                vaultDoc.Type__v,
                                vaultDoc.SubType__v,
                                vaultDoc.Classification__v,
                                vaultDoc.Version_modified_date__v,
                                PathUtil.GetVDPath(item.FullPath),
                                item.DmsFileObjectId
                               );
                }    
            }
            return dt;
        }


        #region Private methods

        /// <summary>
        /// Columns are created in a fixed order that the row values in GetCorrespondenceData rely
        /// on.
        /// </summary>
        private DataTable CreateTableSchema()
        {
            // Create table schema
            DataTable dt = new DataTable(CorrespondenceVVTable.CorrespondenceVVTableName);
            dt.Columns.AddRange(new DataColumn[] {
                new DataColumn(CorrespondenceVVTable.CorrespondenceVVColumnDocumentName, typeof(string)),
                new DataColumn(CorrespondenceVVTable.CorrespondenceVVColumnDocumentType, typeof(string)),
                new DataColumn(CorrespondenceVVTable.CorrespondenceVVColumnDocumentSubtype, typeof(string)),
                new DataColumn(CorrespondenceVVTable.CorrespondenceVVColumnDocumentClassification, typeof(string)),
                new DataColumn(CorrespondenceVVTable.CorrespondenceVVColumnDate, typeof(DateTime)),
                new DataColumn(CorrespondenceVVTable.CorrespondenceVVHideUrl, typeof(string)),
                new DataColumn(CorrespondenceVVTable.CorrespondenceVVHideFileObjectId, typeof(string)),
            });

            return dt;
        }
        #endregion
    }
}
