using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;

using log4net;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for ipub_document rows. Writes go through the spIPUBDocumentInsert,
    /// spIPUBDocumentUpdate and spIPUBDocumentDelete procedures, and reads use text queries that
    /// skip rows unless IsDeleted = 0.
    /// </summary>
    public class DocumentDBAccess : DBAccess, IDocumentDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "DOCUMENT"; }
        }

        /// <summary>
        /// Maps each reader row to an IpubDocument. For example, an IsDeleted column holding 1
        /// gives IsDeleted = 1, and a DBNull there gives null.
        /// </summary>
        private IList<IpubDocument> ReaderToList(IDataReader reader)
        {
            // This stays null until a row is read, so a query with no rows returns null, not an
            // empty list. Callers must check for null, as Find does.
            IList<IpubDocument> r = null;

            while (reader.Read())
            {
                if (r == null)
                    r = new List<IpubDocument>();

                var o = new IpubDocument
                {
                    DocumentKey = Int64.Parse(reader["DocumentKey"].ToString()),
                    DmsRenditionKey = reader["DmsRenditionKey"] != DBNull.Value ? (long?)Int64.Parse(reader["DmsRenditionKey"].ToString()) : null,
                    MasterPageKey = reader["MasterPageKey"] != DBNull.Value ? (long?)Int64.Parse(reader["MasterPageKey"].ToString()) : null,
                    IsDeleted = reader["IsDeleted"] != DBNull.Value ? (int?)Int32.Parse(reader["IsDeleted"].ToString()) : null,
                    EndPage = reader["EndPage"] != DBNull.Value ? (long?)Int64.Parse(reader["EndPage"].ToString()) : null,
                    StartPage = reader["StartPage"] != DBNull.Value ? (long?)Int64.Parse(reader["StartPage"].ToString()) : null,
                    Outputpdfversion = reader["OutputPDFVersion"] == DBNull.Value ? "" : reader["OutputPDFVersion"].ToString(),
                    Bookmarktype = reader["BookmarkType"] != DBNull.Value ? (int?)Int32.Parse(reader["BookmarkType"].ToString()) : null,
                    IsSplit = reader["IsSplit"] != DBNull.Value ? (long?)Int64.Parse(reader["IsSplit"].ToString()) : null,
                    MasterPageType = reader["MasterPageType"] != DBNull.Value ? (long?)Int64.Parse(reader["MasterPageType"].ToString()) : null,
                    Mergetarget = reader["MergeTarget"] != DBNull.Value ? (int?)Int32.Parse(reader["MergeTarget"].ToString()) : null,
                    TocNodeKey = reader["TocNodeKey"] != DBNull.Value ? (long?)Int64.Parse(reader["TocNodeKey"].ToString()) : null,
                };

                r.Add(o);
            }

            return r;
        }

        protected long? AddNewDelegate(ITrsDbCommand insertCommand, IpubDocument param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    object tmp;
                    // The stored procedure must fill this output parameter with the new key. After
                    // ExecuteNonQuery, the value is read back and cast to long? as the return
                    // value of AddNew.
                    var parameter = insertCommand.Parameters.Add("DocumentKey", OleDbType.BigInt, 0, "DocumentKey");
                    // The Add calls follow the procedure's parameter list. OLE DB style parameters
                    // bind by position, so reordering them would shift every value into the wrong
                    // procedure argument.
                    parameter.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("DmsRenditionKey", OleDbType.Integer, 0, "DmsRenditionKey").Value = param.DmsRenditionKey;
                    insertCommand.Parameters.Add("MasterPageKey", OleDbType.Integer, 0, "MasterPageKey").Value = param.MasterPageKey != null ? (object)param.MasterPageKey : DBNull.Value;
                    insertCommand.Parameters.Add("MasterPageType", OleDbType.Integer, 0, "MasterPageType").Value = param.MasterPageType;
                    // TocNodeKey is always written as -1. The TocNodeKey on the document is not
                    // sent.
                    insertCommand.Parameters.Add("TocNodeKey", OleDbType.Integer, 0, "TocNodeKey").Value = -1;
                    insertCommand.Parameters.Add("IsSplit", OleDbType.Integer, 0, "IsSplit").Value = param.IsSplit;
                    // Null page numbers are sent as DBNull.Value, so the procedure receives SQL
                    // NULL.
                    tmp = param.StartPage == null ? DBNull.Value : param.StartPage;
                    object endPageValue = param.EndPage == null ? DBNull.Value : param.EndPage;
                    insertCommand.Parameters.Add("StartPage", OleDbType.Integer, 0, "StartPage").Value = tmp;
                    insertCommand.Parameters.Add("EndPage", OleDbType.Integer, 0, "EndPage").Value = endPageValue;
                    insertCommand.Parameters.Add("BookmarkType", OleDbType.Integer, 0, "BookmarkType").Value = param.Bookmarktype;
                    insertCommand.Parameters.Add("IsDeleted", OleDbType.TinyInt, 0, "IsDeleted").Value = param.IsDeleted;
                    tmp = param.Outputpdfversion != null ? param.Outputpdfversion : DBNull.Value;
                    object mergeTargetValue = param.Mergetarget == null ? DBNull.Value : param.Mergetarget;
                    insertCommand.Parameters.Add("OutputPDFVersion", OleDbType.VarWChar, 100, "OutputPDFVersion").Value = tmp;
                    insertCommand.Parameters.Add("MergeTarget", OleDbType.BigInt, 0, "MergeTarget").Value = mergeTargetValue;

                    insertCommand.ExecuteNonQuery();
                    return (long?)parameter.Value;

                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", e);
                    throw;
                }

            }
        }

        /// <summary>
        /// Binds the same columns as AddNewDelegate, plus DocumentKey as an input that picks the
        /// row to change. Some parameter types vary by database provider.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand insertCommand, IpubDocument param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {

                    DbProvider dataBase = GetDbProvider();
                    // On PostgreSQL, DocumentKey is sent as Integer; other providers get BigInt.
                    // The same provider split applies to IsDeleted (Integer vs TinyInt) and
                    // MergeTarget (Integer vs BigInt) below.
                    if (dataBase == DbProvider.PostgreSql)
                    {
                        insertCommand.Parameters.Add("DocumentKey", OleDbType.Integer, 0, "DocumentKey").Value = param.DocumentKey;
                    }
                    else
                    {
                        insertCommand.Parameters.Add("DocumentKey", OleDbType.BigInt, 0, "DocumentKey").Value = param.DocumentKey;
                    }

                    insertCommand.Parameters.Add("DmsRenditionKey", OleDbType.Integer, 0, "DmsRenditionKey").Value = param.DmsRenditionKey;

                    var p_MasterPageKey = insertCommand.Parameters.Add("MasterPageKey", OleDbType.Integer, 0, "MasterPageKey");
                    AssignValue(p_MasterPageKey, param.MasterPageKey, DBNull.Value);

                    insertCommand.Parameters.Add("MasterPageType", OleDbType.Integer, 0, "MasterPageType").Value = param.MasterPageType;
                    // As in AddNewDelegate, TocNodeKey is always sent as -1 whatever the document
                    // holds.
                    insertCommand.Parameters.Add("TocNodeKey", OleDbType.Integer, 0, "TocNodeKey").Value = -1;
                    insertCommand.Parameters.Add("IsSplit", OleDbType.Integer, 0, "IsSplit").Value = param.IsSplit;
                    
                    var p_StartPage = insertCommand.Parameters.Add("StartPage", OleDbType.Integer, 0, "StartPage");
                    AssignValue(p_StartPage, param.StartPage, DBNull.Value);

                    var p_EndPage = insertCommand.Parameters.Add("EndPage", OleDbType.Integer, 0, "EndPage");
                    AssignValue(p_EndPage, param.EndPage, DBNull.Value);

                    insertCommand.Parameters.Add("BookmarkType", OleDbType.Integer, 0, "BookmarkType").Value = param.Bookmarktype;

                    if (dataBase == DbProvider.PostgreSql)
                    {
                        insertCommand.Parameters.Add("IsDeleted", OleDbType.Integer, 0, "IsDeleted").Value = param.IsDeleted;
                    }
                    else
                    {
                        insertCommand.Parameters.Add("IsDeleted", OleDbType.TinyInt, 0, "IsDeleted").Value = param.IsDeleted;
                    }

                    insertCommand.Parameters.Add("OutputPDFVersion", OleDbType.VarWChar, 100, "OutputPDFVersion").Value = param.Outputpdfversion;

                   
                    if (dataBase == DbProvider.PostgreSql)
                    {
                        insertCommand.Parameters.Add("MergeTarget", OleDbType.Integer, 0, "MergeTarget").Value = param.Mergetarget != null ? (object)param.Mergetarget : DBNull.Value;
                    }
                    else
                    {
                        insertCommand.Parameters.Add("MergeTarget", OleDbType.BigInt, 0, "MergeTarget").Value = param.Mergetarget != null ? (object)param.Mergetarget : DBNull.Value;
                    }

                    // This returns the row count from ExecuteNonQuery, not a key. It differs from
                    // AddNewDelegate, which returns the generated DocumentKey.
                    return insertCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// DocumentKey is the only parameter of the delete procedure.
        /// </summary>
        protected long? DeleteDelegate(ITrsDbCommand deleteCommand, long documentkey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside DeleteDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    deleteCommand.Parameters.Add("DocumentKey", OleDbType.BigInt, 0, "DocumentKey").Value = documentkey;
                    // Returns the row count reported by the delete procedure.
                    return deleteCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads every row of the command into a list. The list is null when the query returns no
        /// rows.
        /// </summary>
        protected IList<IpubDocument> FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FindDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        public long? AddNew(VELTATIA.TRS.Common.Data.Domain.IpubDocument param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Runs the insert procedure, and AddNewDelegate fills its parameters from
                    // param. Its return value is the new DocumentKey read from the output
                    // parameter.
                    return TrsGenericConnectCommand1Param(@"AddNew", CommandType.StoredProcedure, "spIPUBDocumentInsert", AddNewDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    // Callers get a plain Exception that carries only the built error string. The
                    // original exception and its stack trace reach only the log call above.
                    var error = new CustomErrorDetail("AddNew threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        public VELTATIA.TRS.Common.Data.Domain.IpubDocument Find(long documentKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function Find");

                    // Only rows with IsDeleted = 0 match. A deleted document, or one whose
                    // IsDeleted is NULL, yields no row, and Find returns null.
                    string sql = "select * from ipub_document where IsDeleted = 0 and documentkey = " + documentKey;

                    IList<IpubDocument> b = TrsGenericConnectCommand(@"Query", CommandType.Text, sql, FindDelegate);
                    // A null list means no row matched. SingleOrDefault throws if more than one
                    // undeleted row has this key; the catch then rethrows it as a plain Exception.
                    return b == null ? null : b.SingleOrDefault();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception", e);
                    var error = new CustomErrorDetail("Find threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        public long? Update(VELTATIA.TRS.Common.Data.Domain.IpubDocument param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // Runs the update procedure with parameters filled by UpdateDelegate. The
                    // result is the affected row count.
                    return TrsGenericConnectCommand1Param(@"Update", CommandType.StoredProcedure, "spIPUBDocumentUpdate", UpdateDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", e);
                    var error = new CustomErrorDetail("Update threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // Runs the delete procedure with the key as its only parameter. The result is
                    // the affected row count.
                    return TrsGenericConnectCommand1Param(@"Delete", CommandType.StoredProcedure, "spIPUBDocumentDelete", DeleteDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", e);
                    var error = new CustomErrorDetail("Delete threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        public DataSet GetAllDocuments()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllDocuments"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function GetAllDocuments");
                    var ds = new DataSet();
                    // A NULL IsDeleted never equals 0 in SQL, so such rows are left out along with
                    // deleted ones.
                    string sql = "select * from ipub_document where IsDeleted = 0";
                    ds.Tables.Add(TrsGenericConnectCommand1Param(@"GetAllDocuments", CommandType.Text, sql, QueryTableDelegate, "IpubDocument"));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDocuments threw exception", e);
                    var error = new CustomErrorDetail("GetAllDocuments threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function Query1DataSet");

                    // The unboxing cast needs param0 to be a boxed long exactly. A boxed 5L works,
                    // but a boxed int 5 throws InvalidCastException, and the catch below turns
                    // that into a plain Exception.
                    long documentKey = (long)param0;

                    var ds = new DataSet();

                    string sql = "select * from ipub_document where IsDeleted = 0 and documentkey = " + documentKey;

                    // Returns a DataSet with one table, holding at most the undeleted rows for
                    // this key. The table may have no rows.
                    ds.Tables.Add(TrsGenericConnectCommand1Param(@"Query1DataSet", CommandType.Text, sql, QueryTableDelegate, "IpubDocument"));

                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception", e);
                    var error = new CustomErrorDetail("Query1DataSet threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
    }
}
