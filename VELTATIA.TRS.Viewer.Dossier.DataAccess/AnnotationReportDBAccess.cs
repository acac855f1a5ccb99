/*
 * Reads report annotation data by joining LM_ANNOTATION through the rendition, version and
 * document tables to annotation groups, and returns raw DataTables from the inherited _dbAccess.
 * Both queries keep only rows with DELETED = 0 and compare group names and paths in upper case.
 * Every value is bound as a ? parameter, added in marker order. Errors are logged and then
 * rethrown as a plain Exception that carries only the message.
 */
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Entity.Report;
using log4net;
using System;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.DataAccess.Interface;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public class AnnotationReportDBAccess : VELTATIA.TRS.Viewer.DataAccess.GeneralDBAccess, IAnnotationReportDBAccess
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(AnnotationReportDBAccess));

        public AnnotationReportDBAccess() { }

        public AnnotationReportDBAccess(bool usingTransaction)
            : base(usingTransaction) { }

        #region model

        /// <summary>
        /// Returns null rather than throwing when a column is missing or a cast fails; for example,
        /// a DBNull in ANNOTATION_DATA or PRIVATE_ANNOT_DATA makes the byte[] cast throw.
        /// </summary>
        private Annotation DbToAnnotation(DataRow dataRow)
        {
            Annotation annotation = new Annotation();

            try
            {
                annotation.Key = Util.Db2Int(dataRow["ANNOTATION_KEY"]);
                annotation.RenditionKey = Util.Db2Int(dataRow["DOCUMENT_KEY"]);
                annotation.Data = (byte[])dataRow["ANNOTATION_DATA"];
                annotation.PrivateData = (byte[])dataRow["PRIVATE_ANNOT_DATA"];
                annotation.Author = Util.Db2String(dataRow["AUTHOR"]);
                annotation.Owner = Util.Db2String(dataRow["OWNER"]);
                annotation.IsMigrated = Util.Db2Bool(dataRow["ISMIGRATE"]);
                annotation.IsDeleted = Util.Db2Bool(dataRow["DELETED"]);
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to convert DataRow object to Annotation.", ex);
                annotation = null;
            }
            return annotation;
        }
        #endregion

        /// <summary>
        /// Matches annotations whose document ReferencePath equals either source path, ignoring
        /// case, and whose group name equals submissionKey. A null dmsSource or submissionKey
        /// throws on ToUpper inside the try, so it is logged and rethrown.
        /// </summary>
        public DataTable GetDataFromSourcePath(string submissionKey, string dmsSource, string destSource)
        {
            try
            {
                
                string sql = string.Format(
                                @"
								SELECT * FROM LM_ANNOTATION an 
								LEFT JOIN VELVOVO_DMSRENDITION r ON an.DOCUMENT_KEY = r.DmsRenditionKey 
								LEFT JOIN VELVOVO_DMSVERSION v ON r.DmsVersionKey = v.DmsVersionKey 
								LEFT JOIN VELVOVO_DMSDOCUMENT d ON v.DmsDocumentKey = d.DmsDocumentKey 
								LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP related ON an.ANNOTATION_KEY = related.ANNOTATION_KEY 
								LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON related.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
								WHERE DELETED = ? 
								AND (
									UPPER(d.ReferencePath) = ?
									OR UPPER(d.ReferencePath) = ?
								)
								AND UPPER(G.ANNOTATIONGROUP_NAME) = ?"
                                
                                );

                IVwrDbCommand cmd = this._dbAccess.GetCommandInstance(sql);

                // Parameters are added in the same order as the four ? markers: DELETED, the two
                // paths, then the group name. Keep them in step if the SQL changes.
                cmd.AddParameter("DELETED", 0);
                cmd.AddParameter("ReferencePath", dmsSource.ToUpper());
                // A null destSource becomes an empty string, so the second path test only matches
                // an empty upper-cased ReferencePath.
                cmd.AddParameter("ReferencePath_2", destSource?.ToUpper() ?? string.Empty);
                cmd.AddParameter("ANNOTATIONGROUP_NAME", submissionKey.ToUpper());

                return _dbAccess.ExecuteQuery(cmd);
            }
            catch (Exception ex)
            {
                _log.Error("GetDataFromSourcePath threw exception: " + ex.Message.ToString());
                throw new Exception(ex.Message);
            }
        }

        public DataTable GetAnnos(string[] groupNames)
        {
            // Builds one ? per group, so three names give "?,?,?" inside IN (...). This line runs
            // before the try, so a null array throws without being logged.
            string groups = string.Join(",", groupNames.Select(groupName => "?"));
            try
            {
                
                string sql = string.Format(@"SELECT * FROM LM_ANNOTATION an 
									LEFT JOIN VELVOVO_DMSRENDITION r ON an.DOCUMENT_KEY = r.DmsRenditionKey 
									LEFT JOIN VELVOVO_DMSVERSION v ON r.DmsVersionKey = v.DmsVersionKey 
									LEFT JOIN VELVOVO_DMSDOCUMENT d ON v.DmsDocumentKey = d.DmsDocumentKey 
									LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP related ON an.ANNOTATION_KEY = related.ANNOTATION_KEY 
									LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON related.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY 
									WHERE DELETED = ? AND UPPER(G.ANNOTATIONGROUP_NAME) in ({0})"
                                    , groups);

                IVwrDbCommand cmd = this._dbAccess.GetCommandInstance(sql);

                cmd.AddParameter("DELETED", 0);
                int groupIndex = 1;
                foreach (string groupName in groupNames)
                {
                    // Names are numbered from 1 and bound after DELETED. A null name becomes
                    // empty, surrounding single quotes are trimmed and the rest is upper-cased, so
                    // "'abc'" binds as ABC.
                    cmd.AddParameter("ANNOTATIONGROUP_NAME_" + (groupIndex++).ToString(), (groupName ?? string.Empty).Trim('\'').ToUpper());
                }

                return _dbAccess.ExecuteQuery(cmd);
            }
            catch (Exception ex)
            {
                _log.Error("GetAnnos threw exception: " + ex.Message.ToString());
                throw new Exception(ex.Message);
            }
        }
    }
}
