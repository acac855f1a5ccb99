/*
 * Writes audit entries for links, bookmarks and annotations to LM_HYPERLINK_AUDITTRAIL and reads
 * them back. AddNew sets the entry's time to now and passes it, with AddNewDelegate, to the base
 * class helper, which runs prLMLinkAuditTrailEntryInsert and returns the new key from an output
 * parameter. Query5DataSet builds one of three statements: a document's audit rows filtered by a
 * group name, a document's audit rows for ungrouped items, or the history of one item of one
 * content type. The three item kinds share the CONTENTTYPE column and are told apart by the TYPE_
 * constants.
 */
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using System.Data.OleDb;
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;


namespace VELTATIA.TRS.WCF.DB.Base
{

	public class AuditTrailDBAccess : DBAccess, IAuditTrailDBAccess
	{

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These values are stored in CONTENTTYPE and emitted as the CT column of each UNION
        /// branch. Because the document-level query also matches on CT, a link and a bookmark that
        /// share a key number do not pick up each other's audit rows.
        /// </summary>
        private const long TYPE_LINK = 1;
        private const long TYPE_BOOKMARK = 2;
        private const long TYPE_ANNOT = 3;

		public override string Name
		{
			get
			{
                return "AUDITTRAIL";
			}
		}

		/// <summary>
		/// Binds parameters in the order AUDITTRAIL_KEY (output) first, then the entry's fields;
		/// this order must match prLMLinkAuditTrailEntryInsert. The text size limits are USER_ID
		/// 100, DESCRIPTION 2000 and APPCATEGORY 40 characters.
		/// </summary>
		protected long? AddNewDelegate(ITrsDbCommand insertCommand, LmHyperlinkAudittrail param)
		{
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNewDelegate");

            using (Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {

                    var _with3 = insertCommand;
                    IDbDataParameter _Parameter2 = _with3.Parameters.Add("AUDITTRAIL_KEY", OleDbType.BigInt, 0, "AUDITTRAIL_KEY");
                    _Parameter2.Direction = ParameterDirection.Output;

                    _with3.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY").Value = param.HyperlinkKey;
                    _with3.Parameters.Add("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY").Value = param.DocumentKey;
                    _with3.Parameters.Add("USER_ID", OleDbType.VarWChar, 100, "USER_ID").Value = param.UserId;
                    _with3.Parameters.Add("ACTION", OleDbType.BigInt, 0, "ACTION").Value = param.Action;
                    // Bound as OleDbType.Date from the value that AddNew sets just before the
                    // call.
                    _with3.Parameters.Add("ACTIONDATETIME", OleDbType.Date, 0, "ACTIONDATETIME").Value = param.Actiondatetime;
                    _with3.Parameters.Add("CHANGED_ITEM", OleDbType.BigInt, 0, "CHANGED_ITEM").Value = param.ChangedItem;
                    _with3.Parameters.Add("DESCRIPTION", OleDbType.VarWChar, 2000, "DESCRIPTION").Value = param.Description;
                    _with3.Parameters.Add("CONTENTTYPE", OleDbType.BigInt, 0, "CONTENTTYPE").Value = param.Contenttype;
                    _with3.Parameters.Add("APPCATEGORY", OleDbType.VarWChar, 40, "APPCATEGORY").Value = param.Appcategory;


                    insertCommand.ExecuteNonQuery();

                    // Same unboxing rule as for any output key: a boxed long or null works, and
                    // any other value, DBNull included, throws and is rethrown by the catch.
                    return (long?)_Parameter2.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;			// Rethrow after logging errors       
                }
            }
		}

		public long? AddNew(LmHyperlinkAudittrail param)
		{
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Overwrites any time the caller set with this process's local clock time, not
                    // UTC.
                    param.Actiondatetime=DateTime.Now;
					return TrsGenericConnectCommand1Param("AddNew", System.Data.CommandType.StoredProcedure, "prLMLinkAuditTrailEntryInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    Objects.CustomErrorDetail lCustomErrorDetail = new Objects.CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(lCustomErrorDetail.ErrorString);
                }
            }
		}

		/// <summary>
		/// param4 chooses the mode through Convert.ToBoolean, which accepts a bool, a number
		/// (nonzero is true) or the strings True and False. At document level param0 is the
		/// document key and param2 a group name, and param1 and param3 are unused. Otherwise param1
		/// is the item key and param3 its content type, and param0 and param2 are unused.
		/// </summary>
		public override DataSet Query5DataSet(object param0, object param1, object param2, object param3, object param4)
		{
			if (Log.IsDebugEnabled)
                Log.Debug("Inside Query5DataSet");

			using (Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Query5DataSet"))
			{
				try
				{
					string _SqlStatement = string.Empty;

					DataSet _DataSet = new DataSet();

					StringBuilder _SqlBuilder = new StringBuilder();
                    Boolean IsDocumentLevel = Convert.ToBoolean(param4);
                    
                    List<Objects.DBParameter> _Parameters = new List<Objects.DBParameter>();
                    

					if (IsDocumentLevel)
					{
						_SqlBuilder.Append("SELECT A.HYPERLINK_KEY, A.DOCUMENT_KEY, A.USER_ID, A.ACTION, A.ACTIONDATETIME, A.CHANGED_ITEM, A.DESCRIPTION, A.CONTENTTYPE, A.APPCATEGORY ");
						
						// A null param2 throws here, which the catch rewraps. An empty name
						// selects the ungrouped branch below.
						if (param2.ToString().Length > 0)
						{
							_SqlBuilder.Append(" FROM (");
							//links
							_SqlBuilder.Append(String.Format(" SELECT H.HYPERLINK_KEY, H.DOCUMENT_KEY, {0} AS CT FROM (SELECT HYPERLINK_KEY, DOCUMENT_KEY, DELETED FROM LM_HYPERLINK WHERE DOCUMENT_KEY = {1}) H LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY", TYPE_LINK, Convert.ToInt64(param0)));
							_SqlBuilder.Append(" LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY");
							_SqlBuilder.Append(" WHERE G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL ");
                            // The same param2 value is added once for each of the three ? marks,
                            // in link, bookmark, annotation order, which is the order the marks
                            // appear in the statement.
                            _Parameters.Add(new Objects.DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", param2));
							
							_SqlBuilder.Append("UNION ALL ");
							
							//bookmarks
							_SqlBuilder.Append(String.Format("SELECT H.BOOKMARK_KEY AS HYPERLINK_KEY, H.DOCUMENT_KEY, {0} AS CT FROM (SELECT BOOKMARK_KEY, DOCUMENT_KEY, DELETED FROM LM_BOOKMARK WHERE DOCUMENT_KEY = {1}) H LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON H.BOOKMARK_KEY = R.BOOKMARK_KEY", TYPE_BOOKMARK, Convert.ToInt64(param0)));
							_SqlBuilder.Append(" LEFT OUTER JOIN LM_BOOKMARKGROUP G ON R.BOOKMARKGROUP_KEY = G.BOOKMARKGROUP_KEY");
							_SqlBuilder.Append(" WHERE G.BOOKMARKGROUP_NAME = ? OR G.BOOKMARKGROUP_NAME IS NULL ");
                            _Parameters.Add(new Objects.DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", param2));
							
							_SqlBuilder.Append("UNION ALL ");
							
							//annotations
							_SqlBuilder.Append(String.Format("SELECT H.ANNOTATION_KEY AS HYPERLINK_KEY, H.DOCUMENT_KEY, {0} AS CT FROM (SELECT ANNOTATION_KEY, DOCUMENT_KEY, DELETED FROM LM_ANNOTATION WHERE DOCUMENT_KEY = {1}) H LEFT OUTER JOIN LM_ANNOTATIONRELATIONSHIP R ON H.ANNOTATION_KEY = R.ANNOTATION_KEY", TYPE_ANNOT, Convert.ToInt64(param0)));
							_SqlBuilder.Append(" LEFT OUTER JOIN LM_ANNOTATIONGROUP G ON R.ANNOTATIONGROUP_KEY = G.ANNOTATIONGROUP_KEY");
							// As with links and bookmarks, IS NULL adds ungrouped annotations to
							// those in the named group.
							_SqlBuilder.Append(" WHERE G.ANNOTATIONGROUP_NAME = ? OR G.ANNOTATIONGROUP_NAME IS NULL ");
						    _Parameters.Add(new Objects.DBParameter("ANNOTATIONGROUP_NAME", OleDbType.VarWChar, 40, "ANNOTATIONGROUP_NAME", param2));
							
							// The comma after alias HK makes LM_HYPERLINK_AUDITTRAIL a comma join;
							// its join conditions are in the WHERE clause appended after both
							// branches.
							_SqlBuilder.Append(" ) HK,");
						}
						else
						{
							// With no group name, only items that have no relationship row are
							// kept, because the left join leaves m's key NULL for exactly those
							// items.
							_SqlBuilder.Append(" FROM (");
							//links
							_SqlBuilder.Append(String.Format("SELECT H.HYPERLINK_KEY, H.DOCUMENT_KEY, {0} AS CT FROM LM_HYPERLINK H left outer join lm_linkrelationship m on h.hyperlink_key = m.hyperlink_key",TYPE_LINK));
							_SqlBuilder.Append(" WHERE h.document_key = " + Convert.ToInt64(param0) + " AND m.hyperlink_key is null ");
							
							_SqlBuilder.Append("UNION ALL ");
							
							//bookmarks
							_SqlBuilder.Append(String.Format("SELECT H.BOOKMARK_KEY AS HYPERLINK_KEY, H.DOCUMENT_KEY, {0} AS CT FROM LM_BOOKMARK H left outer join LM_BOOKMARKRELATIONSHIP m on h.BOOKMARK_KEY = m.BOOKMARK_KEY", TYPE_BOOKMARK));
							_SqlBuilder.Append(" WHERE h.document_key = " + Convert.ToInt64(param0) + " AND m.BOOKMARK_KEY is null ");
							
							_SqlBuilder.Append("UNION ALL ");
							
							//annotations
							_SqlBuilder.Append(String.Format("SELECT H.ANNOTATION_KEY AS HYPERLINK_KEY, H.DOCUMENT_KEY, {0} AS CT FROM LM_ANNOTATION H left outer join LM_ANNOTATIONRELATIONSHIP m on h.ANNOTATION_KEY = m.ANNOTATION_KEY", TYPE_ANNOT));
							_SqlBuilder.Append(" WHERE h.document_key = " + Convert.ToInt64(param0) + " AND m.ANNOTATION_KEY is null ");

							_SqlBuilder.Append(" ) HK,");
						}
						//Add Hyperlink Audit records to the Query
						_SqlBuilder.Append(" LM_HYPERLINK_AUDITTRAIL A ");
						// ORDER BY ACTIONDATETIME has no direction, so the oldest entry comes
						// first. The extra A.DOCUMENT_KEY test repeats the document restriction on
						// the audit table itself.
						_SqlBuilder.Append(" WHERE A.DOCUMENT_KEY = HK.DOCUMENT_KEY AND A.HYPERLINK_KEY = HK.HYPERLINK_KEY AND A.CONTENTTYPE = hk.CT AND A.DOCUMENT_KEY = " + Convert.ToInt64(param0) + " ORDER BY A.ACTIONDATETIME");
					}
					else
					{
						_SqlBuilder.Append("SELECT A.HYPERLINK_KEY, A.DOCUMENT_KEY, A.USER_ID, A.ACTION, A.ACTIONDATETIME, A.CHANGED_ITEM, A.DESCRIPTION, A.CONTENTTYPE, A.APPCATEGORY FROM LM_HYPERLINK_AUDITTRAIL A");
						// Example: param1 = 15 and param3 = 2 give WHERE A.HYPERLINK_KEY = 15 AND
						// A.CONTENTTYPE = 2, which is the history of bookmark 15.
						_SqlBuilder.Append(" WHERE A.HYPERLINK_KEY = " + Convert.ToInt64(param1) + " AND A.CONTENTTYPE = " + Convert.ToInt64(param3) + " ORDER BY ACTIONDATETIME");
					}

					_SqlStatement = _SqlBuilder.ToString();

					// Only the grouped branch adds parameters, so Count > 0 exactly when a group
					// name was given. That statement has three ? marks and needs the
					// parameter-object delegate; the other statements have none and run through
					// QueryTableDelegate.
					if (_Parameters.Count > 0)
                    {                        
                        Objects.DBParameterObject _DbParameterObject = new Objects.DBParameterObject(_Parameters, "LmHyperlinkAudittrail");
                        _DataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, Objects.DBParameterObject>("Query5DataSet", System.Data.CommandType.Text, _SqlStatement, QueryTableDelegateWithParamObject, _DbParameterObject));
					}
					else
					{
						_DataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query5DataSet", System.Data.CommandType.Text, _SqlStatement, QueryTableDelegate, "LmHyperlinkAudittrail"));
					}

					return _DataSet;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
                        Log.Error("Query5DataSet threw exception", ex);
					Objects.CustomErrorDetail lCustomErrorDetail = new Objects.CustomErrorDetail("Query6DataSet(LmHyperlinkAudittrail) threw exception", ex.Message);
					throw new Exception(lCustomErrorDetail.ErrorString);
				}
			}
		}

		public LmHyperlinkAudittrail Find(long param)
		{
			throw new NotImplementedException();
		}

		public long? Update(LmHyperlinkAudittrail param)
		{
			throw new NotImplementedException();
		}

		public long? Delete(long param)
		{
			throw new NotImplementedException();
		}
		
	}

}
