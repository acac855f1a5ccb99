/*
 * Reads and writes hyperlink rows in LM_HYPERLINK: insert, clone, delete, update, lookup by key,
 * and bulk moves of document and destination keys. Each public method hands the inherited
 * TrsGenericConnectCommand1Param a description, a command type, a procedure name or SQL text, a
 * delegate and one argument. The delegate fills the parameters of the command it is given and runs
 * it. Both layers time themselves with LogTimerFactory and log errors through the shared logger.
 * Delegates rethrow the original exception, while public methods replace it with a plain Exception
 * built by CustomErrorDetail. Values for "?" placeholders follow the order in which parameters are
 * added, so that order is part of every method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public partial class HyperlinkDBAccess : DBAccess, IHyperlinkDBAccess
    {
        /// <summary>
        /// One logger named "TrsLogger" is shared by every instance. It serves the guarded debug
        /// traces, the error entries written before each rethrow or wrap, and every
        /// DatabaseRunTimer.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("TrsLogger");

        /// <summary>
        /// Constant identifier reported through the Name member overridden from DBAccess; it is the
        /// same for every instance.
        /// </summary>
        public override string Name
        {
            get { return "HYPERLINK"; }
        }
        /// <summary>
        /// Fills the prLMLinkEntryInsert call made by AddNew. It registers HYPERLINK_KEY as an
        /// output first, then adds one input per LmHyperlink field, executes, and returns the key
        /// written back. param.HyperlinkKey itself is never sent.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand cmd, LmHyperlink param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate")) {
                try {
                    // The parameter object is kept in a local because its Value is read only after
                    // ExecuteNonQuery has filled it. Size 0 is passed for every BigInt because the
                    // type is fixed-width.
                    var tHyperlinkKey = cmd.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY");
                    tHyperlinkKey.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY").Value = param.DocumentKey;
                    cmd.Parameters.Add("SOURCE_PG", OleDbType.BigInt, 0, "SOURCE_PG").Value = param.SourcePg;
                    cmd.Parameters.Add("LINKRECT_L", OleDbType.BigInt, 0, "LINKRECT_L").Value = param.LinkrectL;
                    cmd.Parameters.Add("LINKRECT_R", OleDbType.BigInt, 0, "LINKRECT_R").Value = param.LinkrectR;
                    cmd.Parameters.Add("LINKRECT_T", OleDbType.BigInt, 0, "LINKRECT_T").Value = param.LinkrectT;
                    cmd.Parameters.Add("LINKRECT_B", OleDbType.BigInt, 0, "LINKRECT_B").Value = param.LinkrectB;
                    cmd.Parameters.Add("WIDTH", OleDbType.BigInt, 0, "WIDTH").Value = param.Width;
                    cmd.Parameters.Add("HIGHLIGHT", OleDbType.BigInt, 0, "HIGHLIGHT").Value = param.Highlight;
                    cmd.Parameters.Add("STYLE", OleDbType.BigInt, 0, "STYLE").Value = param.Style;
                    cmd.Parameters.Add("COLOR", OleDbType.BigInt, 0, "COLOR").Value = param.Color;
                    // Text fields carry explicit sizes: 1024 for LINKTEXT and 2000 for the
                    // destination and bookmark strings. UpdateDelegate sends the same fields with
                    // the same sizes in the same order, so a change here has to be made there too.
                    cmd.Parameters.Add("LINKTEXT", OleDbType.VarWChar, 1024, "LINKTEXT").Value = param.Linktext;
                    cmd.Parameters.Add("ACTION_TYPE", OleDbType.BigInt, 0, "ACTION_TYPE").Value = param.ActionType;
                    cmd.Parameters.Add("DESTDOC_KEY", OleDbType.BigInt, 0, "DESTDOC_KEY").Value = param.DestdocKey;
                    cmd.Parameters.Add("DESTDOCNAME", OleDbType.VarWChar, 2000, "DESTDOCNAME").Value = param.Destdocname;
                    cmd.Parameters.Add("DESTPAGETYPE", OleDbType.BigInt, 0, "DESTPAGETYPE").Value = param.Destpagetype;
                    cmd.Parameters.Add("DEST_PG", OleDbType.BigInt, 0, "DEST_PG").Value = param.DestPg;
                    cmd.Parameters.Add("BOOKMARKTITLE", OleDbType.VarWChar, 2000, "BOOKMARKTITLE").Value = param.Bookmarktitle;
                    cmd.Parameters.Add("NAMEDDEST", OleDbType.VarWChar, 2000, "NAMEDDEST").Value = param.Nameddest;
                    cmd.Parameters.Add("MAGNIFICATION", OleDbType.BigInt, 0, "MAGNIFICATION").Value = param.Magnification;
                    cmd.Parameters.Add("OPENINWINDOW", OleDbType.BigInt, 0, "OPENINWINDOW").Value = param.Openinwindow;
                    cmd.Parameters.Add("ZOOM", OleDbType.BigInt, 0, "ZOOM").Value = param.Zoom;
                    cmd.Parameters.Add("DESTRECT_L", OleDbType.BigInt, 0, "DESTRECT_L").Value = param.DestrectL;
                    cmd.Parameters.Add("DESTRECT_R", OleDbType.BigInt, 0, "DESTRECT_R").Value = param.DestrectR;
                    cmd.Parameters.Add("DESTRECT_T", OleDbType.BigInt, 0, "DESTRECT_T").Value = param.DestrectT;
                    cmd.Parameters.Add("DESTRECT_B", OleDbType.BigInt, 0, "DESTRECT_B").Value = param.DestrectB;
                    cmd.Parameters.Add("DELETED", OleDbType.BigInt, 0, "DELETED").Value = param.Deleted;
                    // Runs once, with the parameter collection exactly as built above. Any
                    // parameter added after this line would not be sent.
                    cmd.ExecuteNonQuery();
                    // Unboxes the output parameter: a boxed long gives the new key, and a null
                    // reference gives null.
                    return (long?) tHyperlinkKey.Value;
                }
                catch(Exception ex)
                {
                    // A bare throw keeps the original exception and stack trace. The public
                    // wrapper further up therefore receives it unchanged and logs it a second
                    // time.
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Fills the prLMClone call made by AddNewObject and returns the key from the
        /// NewHyperLinkKey output. The dictionary must hold "HYPERLINK_KEY", "DOCUMENT_KEY" and
        /// "UserId". A missing key makes the indexer throw KeyNotFoundException, which is logged
        /// here and wrapped by AddNewObject.
        /// </summary>
        protected long CloneDelegate(ITrsDbCommand cmd, IDictionary<string, object> param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "CloneDelegate")) {
                try {
                    var tNewHyperlinkKey = cmd.Parameters.Add("NewHyperLinkKey", OleDbType.BigInt, 0, "NewHyperLinkKey");
                    tNewHyperlinkKey.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY").Value = param["HYPERLINK_KEY"];
                    cmd.Parameters.Add("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY").Value = param["DOCUMENT_KEY"];
                    // UserId travels as a wide string of declared size 40, unlike the two BigInt
                    // keys before it.
                    cmd.Parameters.Add("UserId", OleDbType.VarWChar, 40, "UserId").Value = param["UserId"];
                    cmd.ExecuteNonQuery();
                    // Casts to a non-nullable long, unlike AddNewDelegate, so the output must hold
                    // a boxed long after execution. A null or DBNull value makes this cast throw,
                    // and the exception then goes through the catch below.
                    return (long) tNewHyperlinkKey.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CloneDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Sends the key to prLMLinkEntryDelete with DELETED fixed at 1. AddNew and Update, by
        /// contrast, take that flag from LmHyperlink.Deleted. Returns the number ExecuteNonQuery
        /// reports, converted to long?.
        /// </summary>
        protected long? DeleteDelegate(ITrsDbCommand cmd, long hyperlinkKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate")) {
                try {
                    cmd.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY").Value = hyperlinkKey;
                    cmd.Parameters.Add("DELETED", OleDbType.BigInt, 0, "DELETED").Value = 1;
                    return cmd.ExecuteNonQuery();
                }
                catch(Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Sends every LmHyperlink field to prLMLinkEntryUpdate, including HyperlinkKey as an input
        /// rather than an output. The field list mirrors AddNewDelegate, so a new column must be
        /// added to both in matching positions. Returns ExecuteNonQuery's value.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand cmd, LmHyperlink param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate")) {
                try {
                    cmd.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY").Value = param.HyperlinkKey;
                    cmd.Parameters.Add("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY").Value = param.DocumentKey;
                    cmd.Parameters.Add("SOURCE_PG", OleDbType.BigInt, 0, "SOURCE_PG").Value = param.SourcePg;
                    cmd.Parameters.Add("LINKRECT_L", OleDbType.BigInt, 0, "LINKRECT_L").Value = param.LinkrectL;
                    cmd.Parameters.Add("LINKRECT_R", OleDbType.BigInt, 0, "LINKRECT_R").Value = param.LinkrectR;
                    cmd.Parameters.Add("LINKRECT_T", OleDbType.BigInt, 0, "LINKRECT_T").Value = param.LinkrectT;
                    cmd.Parameters.Add("LINKRECT_B", OleDbType.BigInt, 0, "LINKRECT_B").Value = param.LinkrectB;
                    cmd.Parameters.Add("WIDTH", OleDbType.BigInt, 0, "WIDTH").Value = param.Width;
                    cmd.Parameters.Add("HIGHLIGHT", OleDbType.BigInt, 0, "HIGHLIGHT").Value = param.Highlight;
                    cmd.Parameters.Add("STYLE", OleDbType.BigInt, 0, "STYLE").Value = param.Style;
                    cmd.Parameters.Add("COLOR", OleDbType.BigInt, 0, "COLOR").Value = param.Color;
                    cmd.Parameters.Add("LINKTEXT", OleDbType.VarWChar, 1024, "LINKTEXT").Value = param.Linktext;
                    cmd.Parameters.Add("ACTION_TYPE", OleDbType.BigInt, 0, "ACTION_TYPE").Value = param.ActionType;
                    cmd.Parameters.Add("DESTDOC_KEY", OleDbType.BigInt, 0, "DESTDOC_KEY").Value = param.DestdocKey;
                    cmd.Parameters.Add("DESTDOCNAME", OleDbType.VarWChar, 2000, "DESTDOCNAME").Value = param.Destdocname;
                    cmd.Parameters.Add("DESTPAGETYPE", OleDbType.BigInt, 0, "DESTPAGETYPE").Value = param.Destpagetype;
                    cmd.Parameters.Add("DEST_PG", OleDbType.BigInt, 0, "DEST_PG").Value = param.DestPg;
                    cmd.Parameters.Add("BOOKMARKTITLE", OleDbType.VarWChar, 2000, "BOOKMARKTITLE").Value = param.Bookmarktitle;
                    cmd.Parameters.Add("NAMEDDEST", OleDbType.VarWChar, 2000, "NAMEDDEST").Value = param.Nameddest;
                    cmd.Parameters.Add("MAGNIFICATION", OleDbType.BigInt, 0, "MAGNIFICATION").Value = param.Magnification;
                    cmd.Parameters.Add("OPENINWINDOW", OleDbType.BigInt, 0, "OPENINWINDOW").Value = param.Openinwindow;
                    cmd.Parameters.Add("ZOOM", OleDbType.BigInt, 0, "ZOOM").Value = param.Zoom;
                    cmd.Parameters.Add("DESTRECT_L", OleDbType.BigInt, 0, "DESTRECT_L").Value = param.DestrectL;
                    cmd.Parameters.Add("DESTRECT_R", OleDbType.BigInt, 0, "DESTRECT_R").Value = param.DestrectR;
                    cmd.Parameters.Add("DESTRECT_T", OleDbType.BigInt, 0, "DESTRECT_T").Value = param.DestrectT;
                    cmd.Parameters.Add("DESTRECT_B", OleDbType.BigInt, 0, "DESTRECT_B").Value = param.DestrectB;
                    cmd.Parameters.Add("DELETED", OleDbType.BigInt, 0, "DELETED").Value = param.Deleted;
                    return cmd.ExecuteNonQuery();
                }
                catch(Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Binds the key to the single "?" in Find's SELECT and maps the first returned row to an
        /// LmHyperlink. Returns null when the reader yields no rows.
        /// </summary>
        protected LmHyperlink FindDelegate(ITrsDbCommand cmd, long hyperlinkKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate")) {
                try {
                    // Fills the only placeholder in Find's query text.
                    cmd.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY").Value = hyperlinkKey;
                    LmHyperlink tResult = null;
                    // The using block disposes the reader before the method returns, including
                    // when a parse below throws.
                    using (IDataReader tReader = cmd.ExecuteReader())
                    {
                        while (tReader.Read())
                        {
                            // Numeric columns go through ToString and long.Parse, so a value
                            // stored as 7 becomes "7" and then 7L. A NULL in any numeric column
                            // converts to text that long.Parse rejects, giving a FormatException
                            // that is logged and rethrown. Only the four text columns map DBNull
                            // to an empty string.
                            tResult = new LmHyperlink
                                          {
                                              HyperlinkKey = long.Parse(tReader["HYPERLINK_KEY"].ToString()),
                                              DocumentKey = long.Parse(tReader["DOCUMENT_KEY"].ToString()),
                                              SourcePg = long.Parse(tReader["SOURCE_PG"].ToString()),
                                              LinkrectL = long.Parse(tReader["LINKRECT_L"].ToString()),
                                              LinkrectR = long.Parse(tReader["LINKRECT_R"].ToString()),
                                              LinkrectT = long.Parse(tReader["LINKRECT_T"].ToString()),
                                              LinkrectB = long.Parse(tReader["LINKRECT_B"].ToString()),
                                              Width = long.Parse(tReader["WIDTH"].ToString()),
                                              Highlight = long.Parse(tReader["HIGHLIGHT"].ToString()),
                                              Style = long.Parse(tReader["STYLE"].ToString()),
                                              Color = long.Parse(tReader["COLOR"].ToString()),
                                              Linktext = tReader["LINKTEXT"] == DBNull.Value ? "" : tReader["LINKTEXT"].ToString(),
                                              ActionType = long.Parse(tReader["ACTION_TYPE"].ToString()),
                                              DestdocKey = long.Parse(tReader["DESTDOC_KEY"].ToString()),
                                              Destdocname = tReader["DESTDOCNAME"] == DBNull.Value ? "" : tReader["DESTDOCNAME"].ToString(),
                                              Destpagetype = long.Parse(tReader["DESTPAGETYPE"].ToString()),
                                              DestPg = long.Parse(tReader["DEST_PG"].ToString()),
                                              Bookmarktitle = tReader["BOOKMARKTITLE"] == DBNull.Value ? "" : tReader["BOOKMARKTITLE"].ToString(),
                                              Nameddest = tReader["NAMEDDEST"] == DBNull.Value ? "" : tReader["NAMEDDEST"].ToString(),
                                              Magnification = long.Parse(tReader["MAGNIFICATION"].ToString()),
                                              Openinwindow = long.Parse(tReader["OPENINWINDOW"].ToString()),
                                              Zoom = long.Parse(tReader["ZOOM"].ToString()),
                                              DestrectL = long.Parse(tReader["DESTRECT_L"].ToString()),
                                              DestrectR = long.Parse(tReader["DESTRECT_R"].ToString()),
                                              DestrectT = long.Parse(tReader["DESTRECT_T"].ToString()),
                                              DestrectB = long.Parse(tReader["DESTRECT_B"].ToString()),
                                              Deleted = long.Parse(tReader["DELETED"].ToString())
                                          };
                                              // Leaves the loop after the first row, so if several
                                              // rows share the key, only the first one read is
                                              // returned.
                                              break;
                        }
                    }
                    // Still null only when Read returned false on its first call.
                    return tResult;
                }
                catch(Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Inserts a hyperlink through prLMLinkEntryInsert and returns the key produced by
        /// AddNewDelegate. The IsDebugEnabled guard skips the trace call when debug logging is off.
        /// </summary>
        public long? AddNew(LmHyperlink param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew")) {
                try {
                    // AddNewDelegate is passed as a method group together with param, and is
                    // invoked with a command to fill. The first string only describes the
                    // operation.
                    return TrsGenericConnectCommand1Param("AddNew LmHyperlink", CommandType.StoredProcedure, "prLMLinkEntryInsert", AddNewDelegate, param);
                }
                catch(Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    // Any failure is logged again here, including one the delegate already logged.
                    // It is then replaced by a new Exception whose message is CustomErrorDetail's
                    // ErrorString built from ex.Message. The original is not attached as
                    // InnerException, so callers get only that text.
                    var tCustomError = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Overrides the base AddNewObject by cloning through prLMClone instead of inserting field
        /// values. param must carry the three keys CloneDelegate reads.
        /// </summary>
        public override long AddNewObject(IDictionary<string, object> param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewObject");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewObject")) {
                try {
                    return TrsGenericConnectCommand1Param("AddNewObject LmHyperlink", CommandType.StoredProcedure, "prLMClone", CloneDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewObject threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("AddNewObject threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Runs prLMLinkEntryDelete for the hyperlink key in param and returns DeleteDelegate's
        /// count.
        /// </summary>
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete")) {
                try {
                    return TrsGenericConnectCommand1Param("Delete LmHyperlink", CommandType.StoredProcedure, "prLMLinkEntryDelete", DeleteDelegate, param);
                }
                catch(Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Looks a hyperlink up by key with inline SQL instead of a stored procedure. When no row
        /// matches, FindDelegate yields null.
        /// </summary>
        public LmHyperlink Find(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Find");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find")) {
                try {
                    // With select *, FindDelegate reads columns by name, so extra columns are
                    // ignored. Renaming or dropping any column it reads makes the lookup fail.
                    var tSql = "select * from LM_HYPERLINK where HYPERLINK_KEY = ?";
                    return TrsGenericConnectCommand1Param("Find LmHyperlink", CommandType.Text, tSql, FindDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }
        /// <summary>
        /// Sends all fields of param, keyed by param.HyperlinkKey, through prLMLinkEntryUpdate and
        /// returns UpdateDelegate's count.
        /// </summary>
        public long? Update(LmHyperlink param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update")) {
                try {
                    return TrsGenericConnectCommand1Param("Update LmHyperlink", CommandType.StoredProcedure, "prLMLinkEntryUpdate", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Repoints every hyperlink whose destdoc_key equals param0 to param1. Returns true if at
        /// least one row changed. param0 is the old key and param1 the new one.
        /// </summary>
        public override bool Execute2Bool(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute2Bool");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2Bool")) {
                try {
                    var tSQL = "UPDATE lm_hyperlink SET destdoc_key = ? WHERE destdoc_key = ?";
                    // List order follows the placeholders, and the first "?" is the SET value, so
                    // NEW (param1) must precede OLD (param0). With param0 = 10 and param1 = 20 the
                    // statement runs as SET destdoc_key = 20 WHERE destdoc_key = 10.
                    var tParam = new List<DBParameter>
                                     {
                                         new DBParameter("NEW_DESTDOC_KEY", OleDbType.BigInt, 0, "NEW_DESTDOC_KEY", param1),
                                         new DBParameter("OLD_DESTDOC_KEY", OleDbType.BigInt, 0, "OLD_DESTDOC_KEY", param0)
                                     };
                    // The list is wrapped for the inherited
                    // ExecuteNoneQueryDelegateWithParamObject, which serves as the delegate here
                    // instead of a method of this class.
                    var tParamObject = new DBParameterObject(tParam, null);
                    // "> 0" turns the count into a bool: 3 changed rows give true, and 0 gives
                    // false.
                    return TrsGenericConnectCommand1Param("Update DocumentKey of LmHyperlink", CommandType.Text, tSQL, ExecuteNoneQueryDelegateWithParamObject, tParamObject) > 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute2Bool threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("Execute2Bool threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Same repointing as Execute2Bool, limited to hyperlinks with no row in
        /// lm_linkrelationship; returns the count instead of a bool.
        /// </summary>
        public override long Execute2Int64(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute2Int64");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2Int64")) {
                try {
                    // The LEFT OUTER JOIN with "LR.hyperlink_key is null" keeps only hyperlinks
                    // absent from lm_linkrelationship. Example: links 1, 2 and 3 point at param0
                    // and only 2 has a relationship row, so links 1 and 3 are updated and the
                    // result is 2.
                    var tSQL = "UPDATE lm_hyperlink SET destdoc_key = ? WHERE hyperlink_key in " +
                                     "(SELECT SL.hyperlink_key FROM lm_hyperlink SL LEFT OUTER JOIN lm_linkrelationship LR ON SL.hyperlink_key = LR.hyperlink_key " +
                                     "WHERE LR.hyperlink_key is null and SL.Destdoc_key = ?)";
                    var tParam = new List<DBParameter>
                                     {
                                         new DBParameter("NEW_DESTDOC_KEY", OleDbType.BigInt, 0, "NEW_DESTDOC_KEY", param1),
                                         new DBParameter("OLD_DESTDOC_KEY", OleDbType.BigInt, 0, "OLD_DESTDOC_KEY", param0)
                                     };
                    var tParamObject = new DBParameterObject(tParam, null);

                    return TrsGenericConnectCommand1Param("Update DocumentKey of LmHyperlink", CommandType.Text, tSQL, ExecuteNoneQueryDelegateWithParamObject, tParamObject);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute2Int64 threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("Execute2Int64 threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Moves every hyperlink whose document_key equals param0 to param1. It acts on
        /// document_key rather than destdoc_key and returns the number of rows changed.
        /// </summary>
        public override int Execute2Int32(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute2Int32");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2Int32")) {
                try {
                    var tSQL = "UPDATE lm_hyperlink SET document_key = ? WHERE document_key = ?";
                    var tParam = new List<DBParameter>
                                     {
                                         new DBParameter("NEW_DOCUMENT_KEY", OleDbType.BigInt, 0, "NEW_DOCUMENT_KEY", param1),
                                         new DBParameter("OLD_DOCUMENT_KEY", OleDbType.BigInt, 0, "OLD_DOCUMENT_KEY", param0)
                                     };
                    var tParamObject = new DBParameterObject(tParam, null);
                    return TrsGenericConnectCommand1Param("Update DocumentKey of LmHyperlink", CommandType.Text, tSQL, ExecuteNoneQueryDelegateWithParamObject, tParamObject);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute2Int32 threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("Execute2Int32 threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Like Execute2Int64 but also overwrites destdocname with param2, still only for
        /// hyperlinks without a lm_linkrelationship row. Returns the count.
        /// </summary>
        public override int Execute3Int32(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute3Int32");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute3Int32")) {
                try {
                    // string.Format("{0}", ...) turns param2 into a string whatever its type, and
                    // a null param2 becomes an empty string. destdocname is therefore set to text
                    // here, never to DBNull.
                    var tDest = string.Format("{0}", param2);
                    var tSQL = "UPDATE lm_hyperlink SET destdoc_key = ?, destdocname = ? WHERE hyperlink_key in " +
                                         "(SELECT SL.hyperlink_key FROM lm_hyperlink SL LEFT OUTER JOIN lm_linkrelationship LR ON SL.hyperlink_key = LR.hyperlink_key " +
                                         "WHERE LR.hyperlink_key is null and SL.Destdoc_key = ?)";
                    // The three values follow the placeholders: new key, name, old key. The name
                    // sits between the keys because it is the second SET item.
                    var tParam = new List<DBParameter>
                                     {
                                         new DBParameter("NEW_DESTDOC_KEY", OleDbType.BigInt, 0, "NEW_DESTDOC_KEY", param1),
                                         new DBParameter("DESTDOCNAME", OleDbType.VarWChar, 2000, "DESTDOCNAME", tDest),
                                         new DBParameter("OLD_DESTDOC_KEY", OleDbType.BigInt, 0, "OLD_DESTDOC_KEY", param0)
                                     };
                    var tParamObject = new DBParameterObject(tParam, null);

                    return TrsGenericConnectCommand1Param("Update Document Key and Name of LmHyperlink", CommandType.Text, tSQL, ExecuteNoneQueryDelegateWithParamObject, tParamObject);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute3Int32 threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("Execute3Int32 threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Same update as Execute3Int32 but without the lm_linkrelationship filter, so hyperlinks
        /// that have relationship rows change too. Returns whether any row changed.
        /// </summary>
        public override bool Execute3Bool(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute3Bool");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute3Bool")) {
                try {
                    var tDest = string.Format("{0}", param2);
                    var tSQL = "UPDATE lm_hyperlink SET destdoc_key = ?, destdocname = ? WHERE destdoc_key = ?";
                    var tParam = new List<DBParameter>
                                     {
                                         new DBParameter("NEW_DESTDOC_KEY", OleDbType.BigInt, 0, "NEW_DESTDOC_KEY", param1),
                                         new DBParameter("DESTDOCNAME", OleDbType.VarWChar, 2000, "DESTDOCNAME", tDest),
                                         new DBParameter("OLD_DESTDOC_KEY", OleDbType.BigInt, 0, "OLD_DESTDOC_KEY", param0)
                                     };
                    var tParamObject = new DBParameterObject(tParam, null);
                    var tResult = TrsGenericConnectCommand1Param("Update Document Key and Name of LmHyperlink", CommandType.Text, tSQL, ExecuteNoneQueryDelegateWithParamObject, tParamObject);
                    return tResult > 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute3Bool threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("Execute3Bool threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Moves hyperlinks from document param0 to param1, but only those reached from source leaf
        /// param2 through lm_leafrelation rows of type 1 and linked to a group whose name equals
        /// param3. Returns the count.
        /// </summary>
        public override int Execute4Int32(object param0, object param1, object param2, object param3)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute4Int32");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute4Int32")) {
                try {
                    // param3 is formatted the same way as the names in the three-argument methods,
                    // then compared for equality with linkgroup_name.
                    var tGrp = string.Format("{0}", param3);
                    // A hyperlink changes only if it is in document param0 and the chain
                    // lm_leafrelation → lm_linkrelationship → lm_linkgroup matches. Example:
                    // param0 = 5, param1 = 6, param2 = 40, param3 = "A". A link in document 5
                    // listed under leaf 40 with type 1 and in group "A" moves to 6; the same link
                    // in group "B" stays.
                    var tSQL = "UPDATE lm_hyperlink SET document_key = ? WHERE document_key = ? AND hyperlink_key in " +
                                     "(SELECT R.linkkey FROM lm_leafrelation R, lm_linkrelationship P, lm_linkgroup G " +
                                     "WHERE R.type = 1 AND R.sourceleafkey = ? AND R.linkkey = P.hyperlink_key " +
                                     "AND P.linkgroup_key = G.linkgroup_key AND G.linkgroup_name = ?)";
                    // Four values for four placeholders in textual order: the SET value, the outer
                    // WHERE, then the leaf key and group name of the subquery.
                    var tParam = new List<DBParameter>
                                     {
                                         new DBParameter("NEW_DOCUMENT_KEY", OleDbType.BigInt, 0, "NEW_DOCUMENT_KEY", param1),
                                         new DBParameter("OLD_DOCUMENT_KEY", OleDbType.BigInt, 0, "OLD_DOCUMENT_KEY", param0),
                                         new DBParameter("SOURCELEAFKEY", OleDbType.BigInt, 0, "SOURCELEAFKEY", param2),
                                         new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 2000, "LINKGROUP_NAME", tGrp)
                                     };
                    var tParamObject = new DBParameterObject(tParam, null);
                    return TrsGenericConnectCommand1Param("Update DocumentKey of LmHyperlink", CommandType.Text, tSQL, ExecuteNoneQueryDelegateWithParamObject, tParamObject);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute4Int32 threw exception: ", ex);
                    var tCustomError = new CustomErrorDetail("Execute4Int32 threw exception", ex.Message);
                    throw new Exception(tCustomError.ErrorString);
                }
            }
        }
    }
}
