/*
 * Finds the correspondence documents linked to a dossier by chaining DQL queries against its DMS
 * volume and returns them as a six-column table. First it takes the object id of index.xml, or
 * else index.txt, in the dossier's first sequence folder, and looks up that object's product. If
 * no product is found, it stops with an empty table. Otherwise it collects the object's
 * application numbers as a quoted list and combines them with document type filters configured for
 * the volume. It then runs one query on regulatory documents and one on R&D documents and merges
 * their rows. Every value placed inside a quoted DQL literal first passes through EscapeDqlValue.
 */
using DmsVolume = VELTATIA.TRS.Viewer.DmsUtility.DmsVolume;
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using log4net;

using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.WCF.DMS.Domain;

using PathUtility = VELTATIA.TRS.Common.Win.IO.Path;
using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;


namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    /// <summary>
    /// The CorrespondenceFDRDManager gets data for Correspondences elements for FDRD
    /// </summary>
    class CorrespondenceFDRDManager : BaseBusiness, ICorrespondence
    {
        #region Private Members
        private static ILog _log = LogManager.GetLogger(typeof(CorrespondenceFDRDManager));
        IDossierManagerBusiness _dossierManagerBusiness = null;

        private long _dossierKey;
        private VELTATIA.TRS.Viewer.Entity.DossierView.Dossier _dossier;
        /// <summary>
        /// May be supplied by the caller; otherwise GetObjectID fills it on first use, and later
        /// calls reuse that list.
        /// </summary>
        private List<DmsFolder> _sequenceFolder;

        #endregion

        #region Constructors
        /// <summary>
        /// The user is passed to BaseBusiness, from which CurrentUser is read whenever a DMS
        /// credential is built. The dossier must be non-null because its key is read immediately,
        /// while sequenceFolder may be null.
        /// </summary>
        public CorrespondenceFDRDManager(VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier, List<DmsFolder> sequenceFolder,  IDossierManagerBusiness dossierManagerBussiness, TrsVwrUser user) : base(user)
        {
            this._dossierKey = dossier.DossierKey;
            this._dossier = dossier;
            this._sequenceFolder = sequenceFolder;
            this._dossierManagerBusiness = dossierManagerBussiness;
        }

        private IDossierManagerBusiness DossierManagerBusiness { get { return _dossierManagerBusiness; } }
        #endregion

        #region ICorrespondence implementation
        /// <summary>
        /// The CorrespondenceFDRDManager gets data for Correspondences elements for FDRD
        /// </summary>
        public System.Data.DataTable GetCorrespondenceData()
        {
            DataTable correspondenceTable = CreateTableSchema();

            // An empty object id makes GetProductName return empty, which skips all querying below
            // and leaves the caller with the empty schema table.
            string objectID = GetObjectID();
            string productName = GetProductName(objectID);

            if (!string.IsNullOrEmpty(productName))
            {
                DmsVolume dmsVolume = DmsVolumeManager.GetDmsVolumeManagerInstance(DmsAccessUtil.CreateDmsCredential(CurrentUser))
                                    .GetDMSVolume(_dossier.Repository.ArchivePath);

                string sApplicationNumber = GetApplicationNumber(dmsVolume, objectID);
                try
                {
                    // This is the only caller of GetCorrespondences, and it always passes true to
                    // get file details.
                    correspondenceTable = GetCorrespondences(dmsVolume, productName, sApplicationNumber, CacheConfiguration.Instance.GetCacheUrl(), true);
                }
                catch (Exception exc)
                {
                    // The helpers catch most of their own errors. This handler covers what escapes
                    // them, such as a failure while building the configuration filter, and it
                    // returns the empty schema table created above.
                    _log.ErrorFormat("Failed to get correspondence from volume '{0}' for product '{1}' and application number '{2}' due to the exception {3}.", dmsVolume.Name, productName, sApplicationNumber, exc.Message);
                    return correspondenceTable;
                }
            }
            return correspondenceTable;
        }
        #endregion
            #region Support Methods
        #region Get ObjectID
        /// <summary>
        /// Gets object ID for respective ectd to get corresponding data based on product name and application number
        /// </summary>
        /// <returns>The object ID.</returns>
        private string GetObjectID()
        {
            DmsCredential dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);

            // Loads the sequence folders from the dossier's archive location the first time they
            // are needed and keeps them in the field.
            if (_sequenceFolder == null)
            {
                string dossierFolderHandle = _dossier.ArchiveLocation;
                DmsFolder currentFolder = DmsAccessUtil.GetInformationDmsFolder(dossierFolderHandle, DmsAccessUtil.CreateDmsCredential(CurrentUser));
                _sequenceFolder = DossierManagerBusiness.GetSequenceFolder(currentFolder);
            }
            if (_sequenceFolder != null && _sequenceFolder.Count > 0)
            {
                // Only the first sequence folder is examined; FirstOrDefault on a non-empty list
                // yields null only when that list holds a null entry.
                DmsFolder sequenceFolder = _sequenceFolder.FirstOrDefault();

                if (sequenceFolder == null)
                {
                    return string.Empty;
                }
                string indexXmlPath = PathUtility.Combine(sequenceFolder.FullPath, "index.xml");
                //May be its a sequence and index.xml is treated as index.txt
                string indexTextPath = PathUtility.Combine(sequenceFolder.FullPath, "index.txt");
                //Get the property
                string objID = DmsAccessUtil.GetFileObjectID(indexXmlPath, dmsCredential);
                // index.xml wins when its object id is non-empty; otherwise the id of index.txt is
                // returned, which may itself be empty.
                if (objID.Length > 0)
                {
                    return objID;
                }
                return DmsAccessUtil.GetFileObjectID(indexTextPath, dmsCredential);
            }
            else
                return string.Empty;
        }
        #endregion

        #region Format the Config file data
        /// <summary>
        /// Formats the data (selected from config files for dms) to a where condition for dql query
        /// </summary>
        /// <param name="dmsVolume"></param>
        /// <returns></returns>
        private string FormatFDRDConfigs(DmsVolume dmsVolume)
        {
            string correspondencesConfigData = string.Empty;

            // Resolved with the constructor argument false, whereas CorrespondenceDMSManager
            // passes true.
            IConfigDBAccess correspondenceSettingsDBAccess = DIContainerAccess.Instance.Resolve<IConfigDBAccess>(new List<object>() { false });

            ICorrespondenceSettingsBusiness _correspondenceSettingsBusiness = DIContainerAccess.Instance.Resolve<ICorrespondenceSettingsBusiness>(new List<object>() { correspondenceSettingsDBAccess });
            List<CorrespondenceFDRD> fdrdConfig = _correspondenceSettingsBusiness.GetFDRDConfigSetting();
           
            // Only entries whose Docbase equals the volume name exactly contribute a clause. If
            // none match, the result is an empty string and GetCorrespondences issues no queries.
            List<CorrespondenceFDRD> fdrdList = fdrdConfig.Where(x => x.Docbase.Equals(dmsVolume.Name)).ToList();

            StringBuilder sbCorrespondenceData = new StringBuilder();
            if (fdrdList.Count > 0)
            {
                sbCorrespondenceData.Append("(");
                // Each entry becomes one parenthesised AND group, and the groups are joined by OR.
                // Example: two entries give ((document_type='A' AND document_subtype='B' AND
                // document_unit='C') OR (document_type='D' AND document_subtype='E' AND
                // document_unit='F')).
                foreach (CorrespondenceFDRD fdrd in fdrdList)
                {
                    sbCorrespondenceData.Append("(");

                    sbCorrespondenceData.Append("document_type");
                    sbCorrespondenceData.Append("=");
                    sbCorrespondenceData.Append("'");
                    sbCorrespondenceData.Append(EscapeDqlValue(fdrd.DocumentType));
                    sbCorrespondenceData.Append("'");
                    sbCorrespondenceData.Append(" AND ");
                    sbCorrespondenceData.Append("document_subtype");
                    sbCorrespondenceData.Append("=");
                    sbCorrespondenceData.Append("'");
                    sbCorrespondenceData.Append(EscapeDqlValue(fdrd.DocumentSubType));
                    sbCorrespondenceData.Append("'");
                    sbCorrespondenceData.Append(" AND ");
                    sbCorrespondenceData.Append("document_unit");
                    sbCorrespondenceData.Append("=");
                    sbCorrespondenceData.Append("'");
                    sbCorrespondenceData.Append(EscapeDqlValue(fdrd.DocumentUnit));
                    sbCorrespondenceData.Append("'");

                    sbCorrespondenceData.Append(")");
                    sbCorrespondenceData.Append(" OR ");
                }
                // Drops the " OR " (four characters) left after the last group, then closes the
                // outer parenthesis.
                sbCorrespondenceData.Remove(sbCorrespondenceData.Length - 4, 4);
                sbCorrespondenceData.Append(")");
            }
            correspondencesConfigData = sbCorrespondenceData.ToString();
            return correspondencesConfigData;
        }
        #endregion

        #region Get Correspondences
        /// <summary>
        /// Get correspondences for the product and application numbers from the regulatory and R&amp;D documents.
        /// </summary>
        /// <param name="dmsVolume">The DMS volume.</param>
        /// <param name="productName">The product name.</param>
        /// <param name="applicationNumber">The quoted application numbers.</param>
        /// <param name="cacheUrl">The cache URL.</param>
        /// <param name="getData">if set to <c>true</c> [get data]. tipically TRUE to obtain the result in table format</param>
        /// <returns>System.Data.DataTable.</returns>
        private DataTable GetCorrespondences(DmsVolume dmsVolume, string productName, string applicationNumber, string cacheUrl, bool getData)
        {
            // Both the type filter and the application number list must be non-empty; otherwise no
            // query runs and an empty schema table is returned.
            string correspondencesFDRDData = FormatFDRDConfigs(dmsVolume);
            if (!string.IsNullOrEmpty(correspondencesFDRDData) && !string.IsNullOrEmpty(applicationNumber))
            {
                string select = "select distinct C.r_object_id, C.document_type, C.document_subtype, C.document_unit";
                string from = "from regulatory_document C, fdk_regulatory_dictionary R";               
                // applicationNumber goes in unescaped because GetApplicationNumber has already
                // quoted and escaped each entry, as in '123','45'; the product name is escaped
                // here.
                string predicate = string.Format("and C.application_number = R.application_number_code and product = '{0}' and R.application_number_code in ({1}) enable(ROW_BASED);", EscapeDqlValue(productName), applicationNumber);

                string dql = string.Format("{0} {1} where {2} {3}", select,
                                                                    from,
                                                                    correspondencesFDRDData,
                                                                    predicate);          
                // A failed first query returns null, which is replaced by an empty schema table so
                // the R&D rows can still be merged into it.
                DataTable dataTable = ExecuteCorrespondenceDQLQuery(dmsVolume, dql, cacheUrl, getData) ?? CreateTableSchema();
                from = "from r_and_d_document C, fdk_regulatory_dictionary R";
                // The R&D query joins sub_application_number to R.application_number, whereas the
                // regulatory query joins application_number to R.application_number_code. Both
                // filter on the same application_number_code list.
                predicate = string.Format("and C.sub_application_number = R.application_number and product = '{0}' and R.application_number_code in ({1}) enable(ROW_BASED);", EscapeDqlValue(productName), applicationNumber);
                string dqlRD = string.Format("{0} {1} where {2} {3}", select, from, correspondencesFDRDData, predicate);
                DataTable dataTableRD = ExecuteCorrespondenceDQLQuery(dmsVolume, dqlRD, cacheUrl, getData);
                // A null or empty R&D result leaves the regulatory rows alone; otherwise its rows,
                // which share the same schema, are merged in.
                if (dataTableRD != null && dataTableRD.Rows.Count > 0)
                {
                    dataTable.Merge(dataTableRD);
                }
                return dataTable;
            }
            else
            {
                return CreateTableSchema();
            }
        }

        /// <summary>
        /// Executes the DQL query and retrieves the correspondence details.
        /// </summary>
        /// <param name="dmsVolume">The dms volume.</param>
        /// <param name="dql">The DQL.</param>
        /// <param name="cacheUrl">The cache URL.</param>
        /// <param name="getData">if set to <c>true</c> fills the data table.</param>
        /// <returns>The Result in table format.</returns>
        private DataTable ExecuteCorrespondenceDQLQuery(DmsVolume dmsVolume, string dql, string cacheUrl, bool getData)
        {
            // Returns null on any exception and an empty schema table when the query yields no
            // rows. It returns the raw query table when getData is false, and otherwise one row
            // per resolvable file.
            DataTable correspondenceTable = CreateTableSchema();
            string rootFolderPath = dmsVolume.RootFolderPath;
            try
            {
                DmsCredential dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
                DataTable dmsDataTable = DmsAccessUtil.ExecuteQuery(rootFolderPath, dql, dmsCredential);

                if (dmsDataTable == null || dmsDataTable.Rows.Count == 0)
                {
                    return correspondenceTable;
                }
                // If getData is false, get correspondence data else get the correspondence files data table.
                if (!getData && dmsDataTable.Rows.Count > 0)
                {
                    return dmsDataTable;
                }

                _log.InfoFormat("Getting correspondences from volume '{0}' using query '{1}'.", dmsVolume.Name, dql);

                foreach (DataRow dataRow in dmsDataTable.Rows)// Get Each Row
                {
                    // The first selected column, r_object_id, is resolved to a DMS object, and ids
                    // that do not resolve to a file are dropped, so the result can have fewer rows
                    // than the query.
                    DmsFile dmsFile = DmsAccessUtil.GetDmsObjectFromID(rootFolderPath, dataRow[0].ToString(), dmsCredential) as DmsFile;
                    if (dmsFile == null)
                    {
                        continue;
                    }
                    DataRow newDataRow = correspondenceTable.NewRow();
                    // Subtype and unit come from the query row, while name, date, Url and object
                    // id come from the file; the positions follow CreateTableSchema.
                    newDataRow[0] = dmsFile.Name;
                    newDataRow[1] = dataRow["document_subtype"];
                    newDataRow[2] = dataRow["document_unit"];
                    newDataRow[3] = dmsFile.ModifiedDateTime;
                    newDataRow[4] = PathUtil.GetVDPath(dmsFile.FullPath);
					newDataRow[5] = dmsFile.DmsFileObjectId;
                    correspondenceTable.Rows.Add(newDataRow);
                }
                _log.InfoFormat("Correspondences retrieved successfully from volume '{0}' using query '{1}'.", dmsVolume.Name, dql);
            }
            catch (Exception exc)
            {
                _log.ErrorFormat("Executing query '{0}' to get the correspondences from volume '{1}' failed due to the error '{2}'", dql, dmsVolume.Name, exc.Message);
                return null;
            }
            return correspondenceTable;
        }

        #endregion

        #region GET Application Number

        /// <summary>
        /// Gets the application number.
        /// </summary>
        /// <param name="dmsVolume">The DMS volume.</param>
        /// <param name="indexObjectID">Index object's id.</param>
        /// <returns>The Application Number.</returns>
        private string GetApplicationNumber(DmsVolume dmsVolume, string indexObjectID)
        {
            string applicationNumbers = string.Empty;
            // Several rows may come back for one index object, and all of their non-blank values
            // are collected.
            string dql = string.Format("SELECT application_number FROM fdrd_submission_document WHERE r_object_id = '{0}'", EscapeDqlValue(indexObjectID));
            string rootFolderPath = dmsVolume.RootFolderPath;
            try
            {
                DataTable dataTable = DmsAccessUtil.ExecuteQuery(rootFolderPath, dql, DmsAccessUtil.CreateDmsCredential(CurrentUser));
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        if (row[0] != null && row[0].ToString().Trim() != string.Empty)
                        {
                            // Each non-blank value is escaped, single-quoted and followed by a
                            // comma, and the last comma is trimmed afterwards. Example: rows 123
                            // and 45 give '123','45', ready for an IN clause.
                            applicationNumbers += string.Format("'{0}',", EscapeDqlValue(row[0].ToString()));
                        }
                    }
                    applicationNumbers = applicationNumbers.TrimEnd(',');
                }
            }
            catch (Exception exc)
            {
                _log.Error(string.Format("Unable to get the application number from volume '{0}' for objectID '{1}' due to the exception '{2}'.", rootFolderPath, indexObjectID, exc.Message));
            }
            return applicationNumbers;
        }
        #endregion

        #region Get Product Name
        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <param name="object_id">The object id.</param>
        /// <returns>The product name.</returns>
        private string GetProductName(string object_id)
        {
            // An empty object id returns empty at once, which matches the case where neither index
            // file yielded an id.
            if (object_id == string.Empty)
            {
                return string.Empty;
            }
            else
            {
                string productName = "";
                try
                {
                    DmsCredential dmsCredential = DmsAccessUtil.CreateDmsCredential(CurrentUser);
                
                    // The volume is looked up again from the dossier's archive path, separately
                    // from the lookup in GetCorrespondenceData.
                    string rootFolderPath = DmsVolumeManager.GetDmsVolumeManagerInstance(dmsCredential)
                                                            .GetDMSVolume(_dossier.Repository.ArchivePath)
                                                            .RootFolderPath;

                    if (!string.IsNullOrEmpty(rootFolderPath))
                    {
                        string dql = string.Format("select product from fdk_document where r_object_id = '{0}'", EscapeDqlValue(object_id));
                        DataTable table = DmsAccessUtil.ExecuteQuery(rootFolderPath, dql, dmsCredential);
                        if (table != null && table.Rows.Count > 0)
                        {
                            // Only the first column of the first row is used. With no rows, or on
                            // error, the product stays empty and GetCorrespondenceData skips the
                            // correspondence queries.
                            productName = table.Rows[0][0].ToString();
                        }
                    }

                }
                catch (Exception exc)
                {
                    _log.ErrorFormat("Unable to get product Name for objectID '{0}' due to the exception '{1}'.", object_id, exc);
                }
                return productName;
            }
        }

        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Create Datatable
        /// </summary>
        /// <returns></returns>
        private DataTable CreateTableSchema()
        {
            // This column order defines the positional indexes used by
            // ExecuteCorrespondenceDQLQuery: name, subtype, unit, date, Url, ObjectId.
            DataTable dt = new DataTable(CorrespondenceFDRDTable.CorrespondenceFDRDTableName);
            dt.Columns.AddRange(new DataColumn[]{ new DataColumn(CorrespondenceFDRDTable.CorrespondenceFDRDColumnDocumentName, typeof(string)),
                                                  new DataColumn(CorrespondenceFDRDTable.CorrespondenceFDRDColumnDocumentSubtype, typeof(string)),
                                                  new DataColumn(CorrespondenceFDRDTable.CorrespondenceFDRDColumnDocumentUnit, typeof(string)),
                                                  new DataColumn(CorrespondenceFDRDTable.CorrespondenceFDRDColumnDate, typeof(DateTime)),
                                                  new DataColumn(CorrespondenceFDRDTable.CorrespondenceFDRDHideUrl, typeof(string)),
                                                  new DataColumn(CorrespondenceFDRDTable.CorrespondenceFDRDHidefileObjectId, typeof(string)) });
            return dt;
        }

        /// <summary>
        /// Escapes single quotes in a value placed inside a quoted DQL literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeDqlValue(string value)
        {
            // Doubles each single quote so a value cannot end a DQL string literal early; for
            // example it's becomes it''s. Null passes through, and string.Format renders it as
            // empty text.
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }
        #endregion
    }
}
