/*
 * Reads and writes rows of ECTD_TEMPLATE and runs lookup queries that join templates to
 * submissions, node groups and applications. Public methods build SQL text or name a stored
 * procedure. They pass it, with a delegate from this class, to the base DBAccess helpers
 * TrsGenericConnectCommand and TrsGenericConnectCommand1Param, which call the delegate with a
 * command to bind parameters and execute. On SQL Server, insert and update split template XML
 * longer than 31744 UTF-16 code units into pieces. The first piece goes through spTemplateInsert
 * or spTemplateUpdate, and each later piece is appended in order by its own
 * spTemplateAppendTemplateXml call keyed on the template key. Public methods log failures and
 * rethrow them as a plain Exception carrying a CustomErrorDetail message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Text;

using log4net;

using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for ECTD_TEMPLATE, exposed through IEctdTemplateDBAccess and
    /// IRepository&lt;EctdTemplate&gt;; of the repository operations, Delete is not supported and
    /// always throws.
    /// </summary>
    public class EctdTemplateDBAccess : DBAccess, IEctdTemplateDBAccess, IRepository<EctdTemplate>
    {
        public override string Name
        {
            get { return "ECTDTEMPLATE"; }
        }

        /*
         * Delegate functions
         */

        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Insert a row to table: ECTD_TEMPLATE
        protected long? AddNewDelegate(ITrsDbCommand cmd, EctdTemplate param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The XML sent in the insert's TemplateXml parameter; it is replaced by the
                    // first piece when the text is split.
                    string templateXml = param.TemplateXml;
                    // Stays empty unless the text is split, so the append loop after the insert
                    // does nothing for short templates or for providers other than SQL Server.
                    List<string> templateXmlContentParts = new List<string>();
                    if (templateXml != null)
                    {
                        if (GetDbProvider() == DbProvider.SQLServer)
                        {
                            // Encoding.Unicode is UTF-16, so the byte count halved is the number
                            // of UTF-16 code units; for example a 40,000-character template gives
                            // 80,000 bytes, 40,000 after halving, which is over 31744 and triggers
                            // the split.
                            if (System.Text.Encoding.Unicode.GetByteCount(templateXml.ToString()) / 2 > 31744)
                            {
                                templateXmlContentParts = SplitTemplateXmlLargeFile(templateXml.ToString());
                                templateXml = templateXmlContentParts[0];
                            }
                        }
                    }

                    // Output parameter that the insert procedure fills with the new key; it is
                    // read only after ExecuteNonQuery, both for the appends and as the return
                    // value.
                    IDbDataParameter outParam = cmd.Parameters.Add("TemplateKey", OleDbType.BigInt, 0, "TemplateKey");
                    outParam.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("TemplateName", OleDbType.VarWChar, 100, "TemplateName").Value = param.TemplateName;
                    cmd.Parameters.Add("Category", OleDbType.VarWChar, 50, "Category").Value = param.Category;
                    cmd.Parameters.Add("Type", OleDbType.VarWChar, 50, "Type").Value = param.Type;
                    cmd.Parameters.Add("Version", OleDbType.VarWChar, 50, "Version").Value = param.Version;
                    cmd.Parameters.Add("ParentTemplateNodeID", OleDbType.VarWChar, 100, "ParentTemplateNodeID").Value = param.ParentTemplateNodeId;
                    // After a split this carries only the first piece, not the whole template.
                    cmd.Parameters.Add("TemplateXml", OleDbType.LongVarWChar, 0, "TemplateXml").Value = templateXml;

                    // The insert must run first so the output key exists; pieces 2..n are then
                    // appended in list order, and joining the pieces in that order gives back the
                    // original text.
                    int ret = cmd.ExecuteNonQuery();
                    for (int i = 1; i < templateXmlContentParts.Count; i++)
                    {
                        if (Log.IsDebugEnabled) Log.Debug(string.Format("Add template -  template key: {0}  part: {1}/{2} - \nContent:\n {3}", (long)outParam.Value, i + 1, templateXmlContentParts.Count, templateXmlContentParts[i]));
                        // Each piece goes through AppendTemplateXmlLargeFile as a separate
                        // spTemplateAppendTemplateXml command; the cast to long expects the insert
                        // to have set the output key.
                        AppendTemplateXmlLargeFile((long)outParam.Value, templateXmlContentParts[i]);
                    }
                    // Returns the new TemplateKey read from the output parameter.
                    return (long?)outParam.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    // Rethrows unchanged; AddNew is where the exception is wrapped.
                    throw;
                }
            }
        }

        protected long? UpdateDelegate(ITrsDbCommand cmd, EctdTemplate param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    string templateXml = param.TemplateXml;
                    List<string> templateXmlContentParts = new List<string>();
                    // Same split rule as AddNewDelegate: only on SQL Server, and only when the
                    // text is over 31744 UTF-16 code units, is it cut so that just the first piece
                    // goes with the update.
                    if (templateXml != null)
                    {
                        if (GetDbProvider() == DbProvider.SQLServer)
                        {
                            if (System.Text.Encoding.Unicode.GetByteCount(templateXml.ToString()) / 2 > 31744)
                            {
                                templateXmlContentParts = SplitTemplateXmlLargeFile(templateXml.ToString());
                                templateXml = templateXmlContentParts[0];
                            }
                        }
                    }

                    try
                    {
                        // The key comes from param here, so the appends below can use
                        // param.TemplateKey without needing an output parameter.
                        cmd.Parameters.Add("TemplateKey", OleDbType.BigInt, 0, "TemplateKey").Value = param.TemplateKey;
                        cmd.Parameters.Add("TemplateName", OleDbType.VarWChar, 100, "TemplateName").Value = param.TemplateName;
                        cmd.Parameters.Add("Category", OleDbType.VarWChar, 50, "Category").Value = param.Category;
                        cmd.Parameters.Add("Type", OleDbType.VarWChar, 50, "Type").Value = param.Type;
                        cmd.Parameters.Add("Version", OleDbType.VarWChar, 50, "Version").Value = param.Version;
                        cmd.Parameters.Add("ParentTemplateNodeID", OleDbType.VarWChar, 100, "ParentTemplateNodeID").Value = param.ParentTemplateNodeId;
                        cmd.Parameters.Add("TemplateXml", OleDbType.LongVarWChar, 0, "TemplateXml").Value = templateXml;
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception at adding parameters: ", ex);
                        throw;
                    }

                    int ret = cmd.ExecuteNonQuery();
                    // After the update stores the first piece, the remaining pieces are appended
                    // to the same key in list order.
                    for (int i = 1; i < templateXmlContentParts.Count; i++)
                    {
                        AppendTemplateXmlLargeFile(param.TemplateKey, templateXmlContentParts[i]);
                    }
                    // Returns the ExecuteNonQuery row count, not the key, even though the return
                    // type matches AddNewDelegate's.
                    return ret;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        // Find a row from table: ECTD_TEMPLATE
        protected EctdTemplate FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    EctdTemplate ectdTemplate = null;
                    // Takes only the first row: the loop builds one EctdTemplate and breaks, so
                    // extra rows are ignored, and a reader with no rows leaves the result null.
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Null text columns become empty strings; TemplateKey is parsed from
                            // its text form, so a null key (whose text is empty) would make
                            // long.Parse throw.
                            ectdTemplate = new EctdTemplate()
                            {
                                TemplateKey = long.Parse(dr["TemplateKey"].ToString()),
                                TemplateName = dr["TemplateName"] == DBNull.Value ? "" : dr["TemplateName"].ToString(),
                                Category = dr["Category"] == DBNull.Value ? "" : dr["Category"].ToString(),
                                Type = dr["Type"] == DBNull.Value ? "" : dr["Type"].ToString(),
                                Version = dr["Version"] == DBNull.Value ? "" : dr["Version"].ToString(),
                                ParentTemplateNodeId = dr["ParentTemplateNodeID"] == DBNull.Value ? "" : dr["ParentTemplateNodeID"].ToString(),
                                TemplateXml = dr["TemplateXml"] == DBNull.Value ? "" : dr["TemplateXml"].ToString(),
                            };
                            break;
                        }
                    }
                    return ectdTemplate;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /*
         * private functions
         */

        private bool AppendTemplateXmlLargeFile(long templateKey, string templateXmlContentPart)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AppendTemplateXmlLargeFile"))
            {
                try
                {
                    if (Log.IsErrorEnabled) Log.Debug("Inside GetTemplateInfo");

                    // Packs the key and one XML piece into a temporary EctdTemplate because the
                    // one-parameter delegate takes a single argument; the row count it returns is
                    // dropped, so this method returns true or throws.
                    TrsGenericConnectCommand1Param("AppendTemplateXmlLargeFile",
                        CommandType.StoredProcedure, "spTemplateAppendTemplateXml",
                        new TrsGenericDelegate1Param<int, EctdTemplate>(AppendTemplateXmlLargeFileDelegate),
                        new EctdTemplate() { TemplateXml= templateXmlContentPart , TemplateKey= templateKey });

                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error("Update threw exception", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds TemplateKey and one XML piece for spTemplateAppendTemplateXml and returns the
        /// affected row count; the piece is sent as given, so the caller must already have cut it
        /// to size.
        /// </summary>
        private int AppendTemplateXmlLargeFileDelegate(ITrsDbCommand cmd, EctdTemplate param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AppendTemplateXmlLargeFileDelegate"))
            {
                try
                {
                    try
                    {
                        cmd.Parameters.Add("TemplateKey", OleDbType.BigInt, 0, "TemplateKey").Value = param.TemplateKey;
                        cmd.Parameters.Add("TemplateXml", OleDbType.LongVarWChar, 0, "TemplateXml").Value = param.TemplateXml;
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled) Log.Error("AppendTemplateXmlLargeFileDelegate threw exception at adding parameters: ", ex);
                        throw;
                    }

                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AppendTemplateXmlLargeFileDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the category to the single '?' in GetTemplateInfo's SQL, sending an empty string
        /// when it is null, then runs the query through QueryTableDelegate with the name
        /// template_info.
        /// </summary>
        private DataTable QueryTemplateInfoDelegate(ITrsDbCommand cmd, string param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryTemplateInfoDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("Category", OleDbType.VarWChar, 50, "Category").Value = param ?? string.Empty;

                    return QueryTableDelegate(cmd, "template_info");
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryTemplateInfoDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Cuts XML text into pieces that each end just after a '&gt;' character, closing a piece
        /// as soon as it grows past 31744 UTF-16 code units, so every piece but the last ends
        /// slightly over that size rather than under it. Joining the pieces in order gives back the
        /// input, and text with no '&gt;' comes back as one piece.
        /// </summary>
        private List<string> SplitTemplateXmlLargeFile(string templateXmlContent)
        {
            List<string> templateXmlContentParts = new List<string>();

            string currentPart = string.Empty;
            // indext is the position of the next '>' in the text still left; the loop runs while
            // it is above zero, so a '>' at the very start of the remaining text also stops it,
            // and that rest is added whole after the loop.
            int indext = templateXmlContent.IndexOf('>');
            while (indext > 0)
            {
                // Moves everything up to and including the '>' into the current piece.
                currentPart += templateXmlContent.Substring(0, indext + 1);
                // The size test runs after each append, so a piece closes on the first segment
                // that takes it past the limit; e.g. a piece of 31,700 code units followed by a
                // 100-unit segment closes at 31,800.
                if (System.Text.Encoding.Unicode.GetByteCount(currentPart) / 2 > 31744)
                {
                    templateXmlContentParts.Add(currentPart);
                    currentPart = string.Empty;
                }

                // More text follows this '>': drop the consumed segment and search the rest for
                // the next one.
                if (templateXmlContent.Length > indext + 1)
                {
                    templateXmlContent = templateXmlContent.Substring(indext + 1, templateXmlContent.Length - indext - 1);
                    indext = templateXmlContent.IndexOf('>');
                }
                else
                {
                    // The text ended exactly on '>': flush the current piece, empty the text and
                    // set indext to 0 so the loop ends with nothing left over.
                    if (currentPart.Length > 0)
                    {
                        templateXmlContentParts.Add(currentPart);
                        currentPart = string.Empty;
                    }
                    templateXmlContent = string.Empty;
                    indext = 0;
                }
            }

            // Adds any tail after the last '>' to the last piece; for example '<a>xy' yields the
            // single piece '<a>xy', and input with no '>' at all ends up here whole.
            currentPart += templateXmlContent;
            if (currentPart.Length > 0)
            {
                templateXmlContentParts.Add(currentPart);
            }

            return templateXmlContentParts;
        }

        /*
         * Public APIs
         */

        // Get template type from tenant shema table: region based on criteria givien.
        // ECTD_APPLICATION INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
        // INNER JOIN ECTD_NODEGROUP ON ECTD_SUBMISSION.SubmissionKey = ECTD_NODEGROUP.SubmissionKey
        // INNER JOIN ECTD_TEMPLATE ON ECTD_NODEGROUP.TemplateKey = ECTD_TEMPLATE.TemplateKey
        // WHERE ECTD_TEMPLATE.Category = 'REGIONAL' AND ECTD_APPLICATION.ApplicationName = ?
        public DataTable QueryGetTemplateTypeDelegate(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside QueryGetTemplateTypeDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryGetTemplateTypeDelegate"))
            {
                try
                {
                    // Binds the application name as the one positional '?' of GetTemplateType's
                    // query, then returns the rows through QueryTableDelegate under the name
                    // ApplicationRegional.
                    cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param;

                    DataTable dataTable = QueryTableDelegate(cmd, "ApplicationRegional");
                    return dataTable;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryGetTemplateTypeDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        public long? AddNew(EctdTemplate param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Runs spTemplateInsert with AddNewDelegate, which returns the new key after
                    // any extra XML pieces have been appended.
                    return TrsGenericConnectCommand1Param("AddNew",
                        CommandType.StoredProcedure, "spTemplateInsert",
                        new TrsGenericDelegate1Param<long?, EctdTemplate>(AddNewDelegate),
                        param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail queryResult = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    // Callers get a plain Exception whose message is built by CustomErrorDetail;
                    // the original exception and its stack trace are kept only in the log.
                    throw new Exception(queryResult.ErrorString);
                }
            }
        }

        public long? Delete(long param)
        {
            // Deleting templates is not supported through this class: every call logs and throws.
            if (Log.IsErrorEnabled) Log.Error("Delete threw exception: Invalid action");
            CustomErrorDetail queryResult = new CustomErrorDetail("Delete threw exception", "Invalid action");
            throw new Exception(queryResult.ErrorString);
        }

        // Find a row from table: ECTD_TEMPLATE
        public EctdTemplate Find(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Find");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    // The key is formatted into the SQL text; FindDelegate returns the matching
                    // template, or null when no row has that key.
                    string sqlCommand = string.Format("select * from ECTD_TEMPLATE where TemplateKey = {0}", param);

                    return TrsGenericConnectCommand("Find",
                        CommandType.Text, sqlCommand,
                        new TrsGenericDelegate<EctdTemplate>(FindDelegate)
                    );
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail queryResult = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(queryResult.ErrorString);
                }
            }
        }

        public long? Update(EctdTemplate param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // Runs spTemplateUpdate with UpdateDelegate; the value returned is the
                    // update's row count, not the template key.
                    return TrsGenericConnectCommand1Param("Update",
                        CommandType.StoredProcedure, "spTemplateUpdate",
                        new TrsGenericDelegate1Param<long?, EctdTemplate>(UpdateDelegate),
                        param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail queryResult = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(queryResult.ErrorString);
                }
            }
        }

        // Get all rows from table: ECTD_TEMPLATE
        public DataSet RetrieveAll()
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside RetrieveAll");
            using (LogTimerFactory.DatabaseRunTimer(Log, "RetrieveAll"))
            {
                try
                {
                    DataSet templateSet = new DataSet("dsTemplates");

                    string sqlCommand = "select * from ectd_template";

                    // Reads every ECTD_TEMPLATE row, TemplateXml included, into one table that is
                    // added to the dsTemplates DataSet.
                    DataTable dtTemplates = TrsGenericConnectCommand1Param("RetrieveAll",
                        CommandType.Text, sqlCommand,
                        new TrsGenericDelegate1Param<DataTable, string>(QueryTableDelegate),
                        "tbTemplate");
                    templateSet.Tables.Add(dtTemplates);

                    return templateSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("RetrieveAll threw exception: ", ex);
                    CustomErrorDetail queryResult = new CustomErrorDetail("RetrieveAll threw exception", ex.Message);
                    throw new Exception(queryResult.ErrorString);
                }
            }
        }

        public EctdTemplate GetRegionTemplateForSubmission(long submissionKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetRegionTemplateForSubmission");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetRegionTemplateForSubmission"))
            {
                try
                {
                    DataSet templateSet = new DataSet("dsTemplates");

                    // Joins the submission's node groups to their templates and keeps REGIONAL
                    // ones; FindDelegate keeps only the first row, so with several regional
                    // templates the database's row order decides which one comes back, and none
                    // gives null.
                    string sqlCommand = "select ectd_template.* from ectd_nodegroup " +
                        "join ectd_template on ectd_nodegroup.templatekey = ectd_template.templatekey " +
                        string.Format("where ectd_template.category = 'REGIONAL' and ectd_nodegroup.submissionkey = {0}", submissionKey);

                    return TrsGenericConnectCommand("GetRegionTemplateForSubmission",
                        CommandType.Text, sqlCommand,
                        new TrsGenericDelegate<EctdTemplate>(FindDelegate));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", ex);
                    CustomErrorDetail queryResult = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(queryResult.ErrorString);
                }
            }
        }

        // param0: an application key
        public override DataTable Query1DataTable(object param0)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataTable");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataTable"))
            {
                try
                {
                    // Convert.ToInt64 accepts any convertible key, such as an int or a numeric
                    // string; DISTINCT leaves one row per regional template type used by the
                    // application's submissions.
                    string sqlCommand = "select distinct c.type from ectd_submission a, ectd_nodegroup b, ectd_template c where a.submissionkey = b.submissionkey and b.templatekey = c.templatekey and " +
                        string.Format("c.category='REGIONAL' and a.applicationkey = {0}", Convert.ToInt64(param0));

                    return TrsGenericConnectCommand1Param("Query1DataTable",
                        CommandType.Text, sqlCommand,
                        new TrsGenericDelegate1Param<DataTable, string>(QueryTableDelegate),
                        "region");
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataTable threw exception: ", ex);
                    CustomErrorDetail queryResult = new CustomErrorDetail("Query1DataTable threw exception", ex.Message);
                    throw new Exception(queryResult.ErrorString);
                }
            }
        }

        public DataSet GetRelatedSubmissionTemplates()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetRelatedSubmissionTemplates"))
            {
                try
                {
                    if (Log.IsErrorEnabled) Log.Error("inside function GetRelatedSubmissionTemplates");
                    DataSet templateSet = new DataSet();

                    // Lists, per application and sequence number, the type, version and name of
                    // templates that are REGIONAL or whose type starts with ICH, keeping only
                    // top-level ones whose ParentTemplateNodeID is null or empty.
                    string sqlCommand= @"SELECT DISTINCT 
            				ECTD_SUBMISSION.ApplicationKey,
            				ECTD_SUBMISSION.SequenceNumber,
            				ECTD_TEMPLATE.Type,
            				ECTD_TEMPLATE.Version,
            				ECTD_TEMPLATE.TemplateName 
            		 FROM    ECTD_SUBMISSION 
            			INNER JOIN ECTD_NODEGROUP ON ECTD_SUBMISSION.SubmissionKey = ECTD_NODEGROUP.SubmissionKey 
            			INNER JOIN ECTD_TEMPLATE ON ECTD_NODEGROUP.TemplateKey = ECTD_TEMPLATE.TemplateKey 
            		 WHERE  (ECTD_TEMPLATE.Category = 'REGIONAL' 
            			OR ECTD_TEMPLATE.Type LIKE 'ICH%')
            			AND (ECTD_TEMPLATE.ParentTemplateNodeID is NULL OR ECTD_TEMPLATE.ParentTemplateNodeID = '')";

                    templateSet.Tables.Add(TrsGenericConnectCommand1Param("GetRelatedSubmissionTemplates",
                        CommandType.Text, sqlCommand,
                        new TrsGenericDelegate1Param<DataTable, string>(QueryTableDelegate),
                        "EctdTemplate"));
                    return templateSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetRelatedSubmissionTemplates threw exception", ex);
                    CustomErrorDetail queryResult = new CustomErrorDetail("GetRelatedSubmissionTemplates threw exception", ex.Message);
                    throw new Exception(queryResult.ErrorString);
                }
            }
        }

        // Get template type from tenant shema table: region based on criteria givien.
        // ECTD_APPLICATION INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
        // INNER JOIN ECTD_NODEGROUP ON ECTD_SUBMISSION.SubmissionKey = ECTD_NODEGROUP.SubmissionKey
        // INNER JOIN ECTD_TEMPLATE ON ECTD_NODEGROUP.TemplateKey = ECTD_TEMPLATE.TemplateKey
        // WHERE ECTD_TEMPLATE.Category = 'REGIONAL' AND ECTD_APPLICATION.ApplicationName = ?
        public DataTable GetTemplateType(string applicationName)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetTemplateType");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetTemplateType"))
            {
                try
                {
                    // The application name is the only value bound, as the single '?' placeholder,
                    // by QueryGetTemplateTypeDelegate; rows flagged deleted in the application,
                    // submission or node group tables are skipped.
                    string sqlCommand = @"SELECT DISTINCT 
									ECTD_TEMPLATE.Type 
								FROM ECTD_APPLICATION
									INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey 
									INNER JOIN ECTD_NODEGROUP ON ECTD_SUBMISSION.SubmissionKey = ECTD_NODEGROUP.SubmissionKey 
									INNER JOIN ECTD_TEMPLATE ON ECTD_NODEGROUP.TemplateKey = ECTD_TEMPLATE.TemplateKey 
								WHERE ECTD_APPLICATION.IsDeleted = '0' 
									AND ECTD_SUBMISSION.IsDeleted = '0' 
									AND ECTD_NODEGROUP.IsDeleted = '0' 
									AND ECTD_TEMPLATE.Category = 'REGIONAL' 
									AND ECTD_APPLICATION.ApplicationName = ?";

                    return TrsGenericConnectCommand1Param("GetTemplateType",
                        CommandType.Text, sqlCommand,
                        new TrsGenericDelegate1Param<DataTable, string>(QueryGetTemplateTypeDelegate), applicationName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTemplateType threw exception: ", ex);
                    CustomErrorDetail queryResult = new CustomErrorDetail("GetTemplateType threw exception", ex.Message);
                    throw new Exception(queryResult.ErrorString);
                }
            }
        }

        // param0: an application key
        public override IDictionary<string, object> Query1IDictionary(object param0)
        {
            if (Log.IsErrorEnabled) Log.Debug("Inside Query1IDictionary");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1IDictionary"))
            {
                try
                {
                    // An unboxing cast: param0 must hold a boxed long, so a boxed int throws
                    // InvalidCastException here, unlike Query1DataTable, which converts.
                    long applicationKey = (long)param0;
                    string selectSqlCommand = "select c.type as Type from ectd_submission a, ectd_nodegroup b, ectd_template c where ";
                    selectSqlCommand += "a.submissionkey = b.submissionkey and b.templatekey = c.templatekey and ";
                    selectSqlCommand += "c.category='REGIONAL' and ";
                    selectSqlCommand += string.Format("a.applicationkey={0}", applicationKey);

                    DataTable dataTable = TrsGenericConnectCommand1Param("Query1IDictionary",
                        CommandType.Text, selectSqlCommand,
                        new TrsGenericDelegate1Param<DataTable, string>(QueryTableDelegate),
                        "templatetype");

                    // Returns null when the application has no regional template; otherwise one
                    // entry, Type, taken from the first row only, since the query has no DISTINCT
                    // or ordering.
                    IDictionary<string, Object> queryResult = null;
                    DataRowCollection drows = dataTable.Rows;
                    if (drows.Count > 0)
                    {
                        queryResult = new Dictionary<string, object>();
                        queryResult.Add("Type", drows[0]["Type"].ToString());
                    }
                    return queryResult;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1IDictionary threw exception: ", ex);
                    CustomErrorDetail executeResult = new CustomErrorDetail("Query1IDictionary threw exception", ex.Message);
                    throw new Exception(executeResult.ErrorString);
                }
            }
        }

        // Get template info from tenant shema table: Ectd_Template based on criteria givien.
        public  DataTable GetTemplateInfo(long submissionKey, string category)
        {
            if (Log.IsErrorEnabled) Log.Debug("Inside GetTemplateInfo");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetTemplateInfo"))
            {
                try
                {
                    // string.Format fills in the three column aliases and the submission key; the
                    // category stays as '?' and is bound by QueryTemplateInfoDelegate, which sends
                    // a null category as an empty string.
                    string sqlCommand = string.Format(
                        "SELECT T.Type as {0}, T.Version as {1}, T.TemplateName as {2} FROM Ectd_Template T, Ectd_NodeGroup N " +
                        "WHERE N.SubmissionKey = {3} AND T.TemplateKey = N.TemplateKey " +
                        "AND T.Category = ?",
                        "Type", "Version", "TemplateName", submissionKey);

                    DataTable templateDts = TrsGenericConnectCommand1Param("GetTemplateInfo",
                        CommandType.Text, sqlCommand,
                        new TrsGenericDelegate1Param<DataTable, string>(QueryTemplateInfoDelegate),
                        category);
                    return templateDts;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTemplateInfo threw exception: ", ex);
                    CustomErrorDetail queryResult = new CustomErrorDetail("GetTemplateInfo threw exception", ex.Message);
                    throw new Exception(queryResult.ErrorString);
                }
            }
        }
    }
}
