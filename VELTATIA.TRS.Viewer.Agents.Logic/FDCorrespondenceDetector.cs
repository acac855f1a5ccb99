/*
 * Decides whether the dossier's first sequence folder has matching correspondence documents in the
 * repository. HasCorrespondence finds the object ID of the folder's index.xml, falling back to
 * index.txt. It reads that object's product from fdk_document and its application numbers from
 * fdrd_submission_document. It then has IsCorrespondenceExisting run an existence query on
 * regulatory_document and, if that finds nothing, on r_and_d_document, filtered by the
 * CorrespondenceFDRD settings whose Docbase matches the repository volume. Lookups yield an empty
 * string when data is missing, which stops the chain early, and every value placed in a quoted
 * literal passes through EscapeQueryValue.
 */
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    /// <summary>
    /// Class for FD Correspondence detection
    /// </summary>
    public class FDCorrespondenceDetector : GenericCorrespondenceDetector
    {
        #region Private Variables

        /// <summary>
        /// Shared by all instances; only GetApplicationNumber and GetProductName write to it, from
        /// the catch blocks that turn their failures into an empty result.
        /// </summary>
        static private ILog _log = LogManager.GetLogger(typeof(FDCorrespondenceDetector));

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dossier"></param>
        /// <param name="sequenceFolder"></param>
        /// <param name="user"></param>
        public FDCorrespondenceDetector(Entity.DossierView.Dossier dossier,
                                        List<VELTATIA.TRS.Viewer.DmsUtility.DmsFolder> sequenceFolder,
                                        TrsVwrUser user)
            : base(dossier, sequenceFolder, user)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Check for correspondence
        /// </summary>
        /// <param name="correspondenceSettings"></param>
        /// <returns></returns>
        public override bool HasCorrespondence(List<CorrespondenceSetting> correspondenceSettings)
        {
            // Stays false when any prerequisite is missing: no dossier or folders, no product, or
            // no application number.
            bool isCorrespondenceExisting = false;

            if (CanCheckCorrespondence())
            {
                // Only the first sequence folder is examined. Exceptions from GetObjectID or
                // IsCorrespondenceExisting are not caught in this method and reach the caller.
                string submissionDoc = GetObjectID(SequenceFolder.FirstOrDefault());

                // An empty object ID makes GetProductName return empty, so the application number
                // query and the correspondence queries never run.
                string productName = GetProductName(EctdDossier.Repository, submissionDoc);
                if (!string.IsNullOrEmpty(productName))
                {
                    string appNumber = GetApplicationNumber(EctdDossier.Repository, submissionDoc);

                    isCorrespondenceExisting = !string.IsNullOrEmpty(appNumber) && IsCorrespondenceExisting(EctdDossier.Repository, productName, appNumber, correspondenceSettings);
                }
            }

            return isCorrespondenceExisting;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Check if detection can be performed
        /// </summary>
        /// <returns></returns>
        protected override bool CanCheckCorrespondence()
        {
            // Rejecting an empty list here means FirstOrDefault always returns an element, though
            // that element may be null; GetObjectID handles that case.
            return (EctdDossier != null &&
                            SequenceFolder != null &&
                            SequenceFolder.Count > 0);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Check if correspondence exists
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="productName"></param>
        /// <param name="applicationNumber"></param>
        /// <param name="correspondenceSettings"></param>
        /// <returns></returns>
        private bool IsCorrespondenceExisting(ArchiveRepository repository, string productName, string applicationNumber, List<CorrespondenceSetting> correspondenceSettings)
        {
            bool isCorrespondenceExisting = false;
            // One credential serves the volume lookup and both correspondence queries.
            DmsCredential credential = CreateDmsCredential();

            if (null != repository && !string.IsNullOrEmpty(repository.ArchivePath))
            {
                // The volume name picks which settings apply, since FormatFDRDConfigs keeps only
                // those whose Docbase equals it.
                string dmsVolumeName = DmsAccessUtil.GetVolumeName(repository.ArchivePath, "FirstDoc", credential);

                string correspondenceCondition = FormatFDRDConfigs(dmsVolumeName, correspondenceSettings);

                // With no matching settings the condition is empty and the WHERE clause would
                // begin with 'and', so no query is built and the result stays false.
                if (!string.IsNullOrEmpty(correspondenceCondition))
                {
                    string selectQuery = "select distinct C.r_object_id ";
                    string fromQuery = "from regulatory_document C, fdk_regulatory_dictionary R";

                    // applicationNumber is inserted without quoting because GetApplicationNumber
                    // already returns a comma-separated list of quoted, escaped literals such as
                    // 'A1','B2'. HasCorrespondence does not call here when it is empty.
                    string postWhereQuery = string.Format("and C.application_number = R.application_number_code and product = '{0}' and R.application_number_code in ({1})", EscapeQueryValue(productName), applicationNumber);

                    // For one setting the text reads: select distinct C.r_object_id from
                    // regulatory_document C, fdk_regulatory_dictionary R where
                    // ((document_type='..' AND ...)) and C.application_number =
                    // R.application_number_code and .... The enable hint asks for a single row,
                    // because only existence is tested.
                    string fdQuery = string.Format("{0} {1} where {2} {3} enable(ROW_BASED, return_top 1)", selectQuery,
                                                                                                    fromQuery,
                                                                                                    correspondenceCondition,
                                                                                                    postWhereQuery);

                    DataTable fdDt = DmsAccessUtil.ExecuteQuery(repository.ArchivePath, fdQuery, "FirstDoc", credential);

                    // A null table counts as no match.
                    isCorrespondenceExisting = (null != fdDt && fdDt.Rows.Count > 0);

                    // The second query reuses the select list and the type condition. It joins
                    // C.sub_application_number to R.application_number instead of
                    // R.application_number_code, yet still filters on R.application_number_code.
                    if (!isCorrespondenceExisting)
                    {
                        fromQuery = "from r_and_d_document C, fdk_regulatory_dictionary R";

                        postWhereQuery = string.Format("and C.sub_application_number = R.application_number and product = '{0}' and R.application_number_code in ({1})", EscapeQueryValue(productName), applicationNumber);

                        string rdQuery = string.Format("{0} {1} where {2} {3} enable(ROW_BASED, return_top 1)", selectQuery,
                                                                                                         fromQuery,
                                                                                                         correspondenceCondition,
                                                                                                         postWhereQuery);

                        DataTable rdDt = DmsAccessUtil.ExecuteQuery(repository.ArchivePath, rdQuery, "FirstDoc", credential);

                        isCorrespondenceExisting = (null != rdDt && rdDt.Rows.Count > 0);
                    }
                }
            }

            return isCorrespondenceExisting;
        }

        /// <summary>
        /// Format FD/RD configs
        /// </summary>
        /// <param name="dmsVolumeName"></param>
        /// <param name="correspondenceSettings"></param>
        /// <returns></returns>
        private string FormatFDRDConfigs(string dmsVolumeName, List<CorrespondenceSetting> correspondenceSettings)
        {
            string formattedConfigs = string.Empty;

            // Drops settings of other types and those whose Docbase differs from the volume name;
            // string.Equals here is an exact, case-sensitive comparison.
            List<CorrespondenceFDRD> fdrdConfigs = new List<CorrespondenceFDRD>(correspondenceSettings.Where(x => (x as CorrespondenceFDRD) != null &&
                                                                            ((CorrespondenceFDRD)(x)).Docbase.Equals(dmsVolumeName))
                                                                            .Cast<CorrespondenceFDRD>());

            StringBuilder sb = new StringBuilder();

            // Two settings (A,B,C) and (D,E,F) give ((document_type='A' AND document_subtype='B'
            // AND document_unit='C') OR (document_type='D' AND document_subtype='E' AND
            // document_unit='F')). With no settings the builder stays empty.
            if (fdrdConfigs.Count > 0)
            {
                sb.Append("(");
                foreach (CorrespondenceFDRD fdrdConfig in fdrdConfigs)
                {
                    sb.Append("(document_type='" + EscapeQueryValue(fdrdConfig.DocumentType) + "' AND document_subtype='" + EscapeQueryValue(fdrdConfig.DocumentSubType) + "' AND document_unit='" + EscapeQueryValue(fdrdConfig.DocumentUnit) + "')");
                    sb.Append(" OR ");
                }
                // Removes the trailing " OR " (four characters) left after the last setting; the
                // Count check guarantees at least one was appended.
                sb.Remove(sb.Length - 4, 4);
                sb.Append(")");
            }

            formattedConfigs = sb.ToString();

            return formattedConfigs;
        }

        /// <summary>
        /// Get Object ID
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private string GetObjectID(DmsFolder folder)
        {
            DmsCredential credential = CreateDmsCredential();

            string removeIndexVar = string.Empty;

            if (null != folder)
            {
                // index.xml is preferred, and index.txt is tried only when the first lookup
                // returns null or empty.
                string indexFilePath = System.IO.Path.Combine(folder.FullPath, "index.xml");
                string txtFilePath = System.IO.Path.Combine(folder.FullPath, "index.txt");

                removeIndexVar = DmsAccessUtil.GetFileObjectID(indexFilePath, credential);     //Get Index.xml Object ID

                if (string.IsNullOrEmpty(removeIndexVar))   //If index.xml is not there in loaded dossier, get index.txt Object ID
                {
                    removeIndexVar = DmsAccessUtil.GetFileObjectID(txtFilePath, credential);
                }
            }

            // Empty when the folder is null or neither file yields an object ID.
            return removeIndexVar;
        }

        /// <summary>
        /// Get application number from the fdrd_submission_documet
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="indexObjectID"></param>
        /// <returns>applicationNumber</returns>
        private string GetApplicationNumber(ArchiveRepository repository, string indexObjectID)
        {
            string applicationNumber = string.Empty;

            // A single object can return several rows, and each non-blank value becomes one quoted
            // literal.
            string appNoQuery = string.Format("SELECT application_number FROM fdrd_submission_document WHERE r_object_id = '{0}'", EscapeQueryValue(indexObjectID));

            if (null != repository && !string.IsNullOrEmpty(repository.ArchivePath))
            {
                try
                {
                    // Uses a credential built from CurrentUser, unlike the other lookups here,
                    // which call CreateDmsCredential without arguments.
                    DataTable appNoTable = DmsAccessUtil.ExecuteQuery(repository.ArchivePath, appNoQuery, "FirstDoc", CreateDmsCredential(CurrentUser));

                    if (null != appNoTable && appNoTable.Rows.Count > 0)
                    {
                        foreach (DataRow dr in appNoTable.Rows)
                        {
                            if (null != dr[0] && dr[0].ToString().Trim() != string.Empty)
                            {
                                // Blank values are skipped but kept values are not trimmed. Rows
                                // "A1", " " and "B'2" build 'A1','B''2', before the trailing comma
                                // is cut.
                                applicationNumber += string.Format("'{0}',", EscapeQueryValue(dr[0].ToString()));
                            }
                        }

                        // If every row was blank the string stays empty, which HasCorrespondence
                        // treats as no application number.
                        applicationNumber = applicationNumber.TrimEnd(',');
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, and the failure is swallowed, so
                    // HasCorrespondence gets a string rather than an exception.
                    _log.Error(string.Format("Unable to get the application number from volume '{0}' for objectID '{1}' due to the exception '{2}'.", repository.ArchivePath, indexObjectID, ex.Message));
                }
            }

            return applicationNumber;
        }

        /// <summary>
        /// Get product Name from the fdk_document
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        private string GetProductName(ArchiveRepository repository, string objectId)
        {
            string productName = string.Empty;

            // An object ID left empty because neither index file was found skips the query
            // entirely.
            if (!String.IsNullOrEmpty(objectId) && null != repository && !string.IsNullOrEmpty(repository.ArchivePath))
            {
                try
                {
                    DmsCredential credential = CreateDmsCredential();
                    string query = string.Format("select product from fdk_document where r_object_id = '{0}'", EscapeQueryValue(objectId));

                    DataTable resultDt = DmsAccessUtil.ExecuteQuery(repository.ArchivePath, query, "FirstDoc", credential);

                    if (null != resultDt && resultDt.Rows.Count > 0)
                    {
                        // Only the first row's first column is read. Convert.ToString turns DBNull
                        // into an empty string, which HasCorrespondence treats as no product.
                        productName = Convert.ToString(resultDt.Rows[0][0]);
                    }
                }
                catch (Exception ex)
                {
                    // Logs the whole exception object, not just its message.
                    _log.ErrorFormat("Unable to get product Name for objectID '{0}' due to the exception '{1}'.", objectId, ex);
                }
            }

            return productName;
        }

        /// <summary>
        /// Escape a value for use inside a quoted query literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeQueryValue(string value)
        {
            // Doubles every single quote, so A'B becomes A''B inside a '...' literal. Null is
            // returned unchanged, and string.Format then renders it as an empty literal.
            return null == value ? value : value.Replace("'", "''");
        }
        #endregion
    }
}
