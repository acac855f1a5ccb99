/*
 * Reads and writes rows of the ipub_node table and runs report queries that join nodes to volumes,
 * publications, documents, cover pages and DMS rendition, version and document records. Each
 * public method logs entry, opens a timing scope and hands a command type, SQL text or stored
 * procedure name and a delegate to a base-class helper. The delegate adds parameters to the
 * command it receives and executes it. Positional "?" placeholders mean parameters must be added
 * in the order they appear in the SQL. Delegates log and rethrow the original exception, while
 * public methods replace it with a new Exception built from CustomErrorDetail.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using System.Diagnostics;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Linq;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// This class contains all the public functions
    /// that invoke the Stored Procedures and Direct SQL commands
    /// </summary>
    public class NodeDBAccess : DBAccess, INodeDBAccess
    {
        /// <summary>
        /// One logger shared by all instances, keyed on the declaring type, so every message from
        /// this class goes to the same log4net category.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fixed identifier this access class reports through the overridden Name property.
        /// </summary>
        public override string Name
        {
            get { return "NODE"; }
        }

        #region Support Functions

        /// <summary>
        /// Binds the insert procedure's parameters and returns the key it writes back. NodeKey is
        /// declared first as an output parameter and the remaining inputs follow in a fixed order;
        /// IsSplitDocument, Isdeleted and Metadataentrykey are not sent.
        /// </summary>
        protected Nullable<Int64> AddNewDelegate(ITrsDbCommand cmd, IpubNode param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The output parameter is kept in par1 so its value can be read once the
                    // procedure has run.
                    IDbDataParameter par1 = cmd.Parameters.Add("NodeKey", OleDbType.BigInt, 0, "NodeKey");
                    par1.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("Type", OleDbType.Integer, 0, "Type").Value = param.Type;
                    cmd.Parameters.Add("NodeNumber", OleDbType.VarWChar, 100, "NodeNumber").Value = param.NodeNumber;
                    cmd.Parameters.Add("NodeTitle", OleDbType.VarWChar, 500, "NodeTitle").Value = param.NodeTitle;
                    cmd.Parameters.Add("ParentNodeKey", OleDbType.BigInt, 0, "ParentNodeKey").Value = param.ParentNodeKey;
                    cmd.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.SortOrder;
                    cmd.Parameters.Add("PublicationKey", OleDbType.BigInt, 0, "PublicationKey").Value = param.PublicationKey;
                    cmd.Parameters.Add("VolumeKey", OleDbType.BigInt, 0, "VolumeKey").Value = param.VolumeKey;
                    // A null BookMarkOptions is replaced by DBNull.Value explicitly, so the
                    // parameter carries SQL NULL rather than a null .NET reference.
                    cmd.Parameters.Add("BookmarkOptions", OleDbType.Integer, 0, "BookmarkOptions").Value = (param.BookMarkOptions == null ? DBNull.Value : (object)param.BookMarkOptions);
                    //IsSplitDocument isnt part of insert sp
                    cmd.Parameters.Add("IsStartOfVolume", OleDbType.Integer, 0, "IsStartOfVolume").Value = param.IsStartOfVolume;
                    cmd.Parameters.Add("OmitFromToc", OleDbType.Integer, 0, "OmitFromToc").Value = param.OmitFromToc;
                    // SheetColor gets the same explicit null-to-DBNull mapping as BookmarkOptions.
                    cmd.Parameters.Add("SheetColor", OleDbType.Integer, 0, "SheetColor").Value = (param.SheetColor == null ? DBNull.Value : (object)param.SheetColor);
                    cmd.Parameters.Add("ReferenceObjectKey", OleDbType.BigInt, 0, "ReferenceObjectKey").Value = param.ReferenceObjectKey;
                    cmd.Parameters.Add("IsScaleDown", OleDbType.Integer, 0, "IsScaleDown").Value = param.IsScaleDown;
                    cmd.Parameters.Add("ShortTitle", OleDbType.VarWChar, 256, "ShortTitle").Value = param.ShortTitle;
                    cmd.Parameters.Add("OutputMapping", OleDbType.VarWChar, 2048, "OutputMapping").Value = param.OutputMapping;
                    cmd.Parameters.Add("HybridOutputFileKey", OleDbType.BigInt, 0, "HybridOutputFileKey").Value = param.HybridOutputFileKey;

                    // The row count ExecuteNonQuery returns is not used here; only the output
                    // parameter matters for the insert.
                    cmd.ExecuteNonQuery();

                    // The output parameter is read only after ExecuteNonQuery has run, which is
                    // when it holds the key written by the procedure; the boxed value is unboxed
                    // to Int64?.
                    return (Int64?)par1.Value;
                }
                catch (Exception ex)
                {
                    // Logged here and rethrown with throw; so the original exception and stack
                    // trace reach AddNew, which does its own wrapping.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Binds the update procedure's parameters in the same order as AddNewDelegate, except
        /// NodeKey is an input identifying the row and MetadataEntryKey is added last. Returns the
        /// affected-row count ExecuteNonQuery reports, widened to Int64?.
        /// </summary>
        protected Nullable<Int64> UpdateDelegate(ITrsDbCommand cmd, IpubNode param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("NodeKey", OleDbType.BigInt, 0, "NodeKey").Value = param.NodeKey;
                    cmd.Parameters.Add("Type", OleDbType.Integer, 0, "Type").Value = param.Type;
                    cmd.Parameters.Add("NodeNumber", OleDbType.VarWChar, 100, "NodeNumber").Value = param.NodeNumber;
                    cmd.Parameters.Add("NodeTitle", OleDbType.VarWChar, 500, "NodeTitle").Value = param.NodeTitle;
                    cmd.Parameters.Add("ParentNodeKey", OleDbType.BigInt, 0, "ParentNodeKey").Value = param.ParentNodeKey;
                    cmd.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.SortOrder;
                    cmd.Parameters.Add("PublicationKey", OleDbType.BigInt, 0, "PublicationKey").Value = param.PublicationKey;
                    cmd.Parameters.Add("VolumeKey", OleDbType.BigInt, 0, "VolumeKey").Value = param.VolumeKey;
                    // Nullable fields here go through the base AssignValue helper with
                    // DBNull.Value as its third argument, instead of the inline null check
                    // AddNewDelegate uses.
                    AssignValue(cmd.Parameters.Add("BookmarkOptions", OleDbType.Integer, 0, "BookmarkOptions"), param.BookMarkOptions, DBNull.Value);
                    //IsSplitDocument isnt part of update sp
                    cmd.Parameters.Add("IsStartOfVolume", OleDbType.Integer, 0, "IsStartOfVolume").Value = param.IsStartOfVolume;
                    AssignValue(cmd.Parameters.Add("OmitFromToc", OleDbType.Integer, 0, "OmitFromToc"), param.OmitFromToc, DBNull.Value);
                    AssignValue(cmd.Parameters.Add("SheetColor", OleDbType.Integer, 0, "SheetColor"), param.SheetColor, DBNull.Value);
                    cmd.Parameters.Add("ReferenceObjectKey", OleDbType.BigInt, 0, "ReferenceObjectKey").Value = param.ReferenceObjectKey;
                    cmd.Parameters.Add("IsScaleDown", OleDbType.Integer, 0, "IsScaleDown").Value = param.IsScaleDown;
                    cmd.Parameters.Add("ShortTitle", OleDbType.VarWChar, 256, "ShortTitle").Value = param.ShortTitle;
                    cmd.Parameters.Add("OutputMapping", OleDbType.VarWChar, 2048, "OutputMapping").Value = param.OutputMapping;
                    cmd.Parameters.Add("HybridOutputFileKey", OleDbType.BigInt, 0, "HybridOutputFileKey").Value = param.HybridOutputFileKey;
                    // MetadataEntryKey is sent only on update; AddNewDelegate has no matching
                    // parameter, so this last positional slot has no counterpart in the insert.
                    AssignValue(cmd.Parameters.Add("MetadataEntryKey", OleDbType.Integer, 0, "MetadataEntryKey"), param.Metadataentrykey, DBNull.Value);

                    // The int from ExecuteNonQuery is widened to Int64? and passed back unchanged
                    // through Update.
                    return cmd.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Binds the single NodeKey parameter for the delete procedure and returns the row count
        /// ExecuteNonQuery reports.
        /// </summary>
        protected Nullable<Int64> DeleteDelegate(ITrsDbCommand cmd, Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("NodeKey", OleDbType.BigInt, 0, "NodeKey").Value = param;

                    return cmd.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Maps the first row of the reader to an IpubNode, or returns null when the query yields
        /// no rows. Each column goes through ToString and Parse; a DBNull becomes null for numeric
        /// fields and an empty string for text fields, while NodeKey is parsed without a DBNull
        /// check. Column names must match those returned by the Find query.
        /// </summary>
        protected IpubNode FindDelegate(ITrsDbCommand cmd, Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("NodeKey", OleDbType.BigInt, 0, "NodeKey").Value = param;

                    // Stays null when the reader has no rows, which is how Find reports that no
                    // non-deleted node has the key.
                    IpubNode control = null;
                    // The using block disposes the reader when the loop ends, including the early
                    // exit through break.
                    using (IDataReader dr = cmd.ExecuteReader())
                    {

                        while (dr.Read())
                        {
                            control = new IpubNode()
                            {
                                NodeKey = Int64.Parse(dr["NodeKey"].ToString()),
                                Type = (dr["Type"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["Type"].ToString())),
                                NodeNumber = (dr["NodeNumber"] == DBNull.Value ? "" : dr["NodeNumber"].ToString()),
                                NodeTitle = (dr["NodeTitle"] == DBNull.Value ? "" : dr["NodeTitle"].ToString()),
                                ParentNodeKey = (dr["ParentNodeKey"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["ParentNodeKey"].ToString())),
                                SortOrder = (dr["SortOrder"] == DBNull.Value ? (double?)null : double.Parse(dr["SortOrder"].ToString())),
                                PublicationKey = (dr["PublicationKey"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["PublicationKey"].ToString())),
                                VolumeKey = (dr["VolumeKey"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["VolumeKey"].ToString())),
                                BookMarkOptions = (dr["BookmarkOptions"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["BookmarkOptions"].ToString())),
                                IsSplitDocument = (dr["IsSplitDocument"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["IsSplitDocument"].ToString())),
                                IsStartOfVolume = (dr["IsStartOfVolume"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["IsStartOfVolume"].ToString())),
                                OmitFromToc = (dr["OmitFromToc"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["OmitFromToc"].ToString())),
                                SheetColor = (dr["SheetColor"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["SheetColor"].ToString())),
                                ReferenceObjectKey = (dr["ReferenceObjectKey"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["ReferenceObjectKey"].ToString())),
                                IsScaleDown = (dr["IsScaleDown"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["IsScaleDown"].ToString())),
                                ShortTitle = (dr["ShortTitle"] == DBNull.Value ? "" : dr["ShortTitle"].ToString()),
                                OutputMapping = (dr["OutputMapping"] == DBNull.Value ? "" : dr["OutputMapping"].ToString()),
                                Isdeleted = (dr["isdeleted"] == DBNull.Value ? (int?)null : int.Parse(dr["isdeleted"].ToString())),
                                HybridOutputFileKey = (dr["HybridOutputFileKey"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["HybridOutputFileKey"].ToString())),
                                Metadataentrykey = (dr["MetadataEntryKey"] == DBNull.Value ? (Int64?)null : Int64.Parse(dr["MetadataEntryKey"].ToString()))
                            };

                            // Only the first row is mapped; any further rows the query returns are
                            // ignored.
                            break;
                        }
                    }
                    return control;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// Binds the one "?" in the SQL built by UpdateObject, the target VolumeKey; the node keys
        /// are already written into the text, so no other parameter is added.
        /// </summary>
        protected Nullable<Int64> UpdateObjectDelegate(ITrsDbCommand cmd, Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateObjectDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("VolumeKey", OleDbType.BigInt, 0, "VolumeKey").Value = param;

                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateObjectDelegate threw exception: ", ex);
                    throw;
                }
            }
        }


        #region INodeDBAccess Members
        /// <summary>
        /// Adds a new item to the database
        /// This function invokes the spIPubNodeInsert
        /// </summary>
        /// <param name="param"></param>
        /// <returns>Id of object added</returns>
        public Nullable<Int64> AddNew(IpubNode param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The insert runs through spIPubNodeInsert with AddNewDelegate, and the key
                    // from its output parameter is what AddNew returns.
                    return TrsGenericConnectCommand1Param<Nullable<Int64>, IpubNode>("AddNew", CommandType.StoredProcedure, "spIPubNodeInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    // The new Exception carries only the ErrorString text; the original
                    // exception's type and stack trace are kept only in the error log above.
                    CustomErrorDetail cust = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Delete an item from the database
        /// This function invokes the spIPubNodeDelete
        /// </summary>
        /// <param name="param"></param>
        /// <returns>Int indicating sucess or fail</returns>
        public Nullable<Int64> Delete(Int64 param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // Passes the node key to spIPubNodeDelete through DeleteDelegate and returns
                    // its row count.
                    return TrsGenericConnectCommand1Param<Nullable<Int64>, Int64>("Delete", CommandType.StoredProcedure, "spIPubNodeDelete", DeleteDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the db for a specific Node ID
        /// </summary>
        /// <param name="param"></param>
        /// <returns>IpubNode object</returns>
        public IpubNode Find(Int64 param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Find");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    // The isdeleted = 0 filter means a soft-deleted node is not found and Find
                    // returns null for it; the single "?" is bound by FindDelegate.
                    String commandText = "Select * From ipub_node Where isdeleted = 0 and NodeKey = ?";
                    return TrsGenericConnectCommand1Param<IpubNode, Int64>("Find", CommandType.Text, commandText, FindDelegate, param);

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Updates a an item in the database
        /// This function invokes the spIPubNodeUpdate SP
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int indicating success or fail</returns>
        public Nullable<Int64> Update(IpubNode param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // Runs spIPubNodeUpdate through UpdateDelegate; every field of param is sent,
                    // so the caller passes a fully populated node, not only the changed fields.
                    return TrsGenericConnectCommand1Param<Nullable<Int64>, IpubNode>("Update", CommandType.StoredProcedure, "spIPubNodeUpdate", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Moves nodes to volumes: each dictionary key is the target volume key as text and each
        /// value is a comma-separated list of node keys, one UPDATE per entry. For example, {"42":
        /// "7,9"} runs "update ipub_node set VolumeKey = ? where (NodeKey = 7 or NodeKey = 9)" with
        /// ? bound to 42. An empty dictionary runs nothing. The method returns 0 whatever the row
        /// counts are.
        /// </summary>
        public override Int64 UpdateObject(IDictionary<string, object> param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateObject");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateObject"))
            {
                try
                {
                    // Declared outside the loop but reassigned on every pass, so no value carries
                    // over between entries.
                    long toKey = 0;
                    string strFromNodeKey = string.Empty;
                    foreach (KeyValuePair<string, object> pair in param)
                    {
                        // The statement text is rebuilt from scratch for each entry.
                        string commandText = "update ipub_node set ";
                        toKey = Convert.ToInt64(pair.Key);
                        // Each piece goes through Convert.ToInt64, so only the decimal form of a
                        // long is written into the SQL; a non-numeric piece, or an empty value,
                        // whose Split yields one empty string, throws FormatException, which the
                        // catch below wraps.
                        strFromNodeKey = string.Join(" or ", pair.Value.ToString().Split(',').Select(t => "NodeKey = " + Convert.ToInt64(t)));
                        commandText = commandText + "VolumeKey = ? where (" + strFromNodeKey + ")";
                        // Each entry is sent as its own command, and the row count
                        // UpdateObjectDelegate returns is discarded.
                        TrsGenericConnectCommand1Param<Nullable<Int64>, Int64>("UpdateObject", CommandType.Text, commandText, UpdateObjectDelegate, toKey);
                    }

                    return 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateObject threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("UpdateObject threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Sets one column to a string value for many nodes in one batch of statements; keys are
        /// node keys and values are the new column text. For example, {5: "A", 6: "B"} with column
        /// "NodeTitle" builds two "UPDATE ipub_node SET NodeTitle = ? WHERE NodeKey = ?;"
        /// statements with parameters "A", 5, "B", 6. The method returns 0 whatever ExecuteNonQuery
        /// reports.
        /// </summary>
        public Int64 ReplaceNodes(IDictionary<long, string> param, string column)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside ReplaceNodes");

            using (LogTimerFactory.DatabaseRunTimer(Log, "ReplaceNodes"))
            {
                try
                {
                    StringBuilder commandText = new StringBuilder();

                    var parameters = new List<object>();
                    // For the Npgsql provider the statement list is placed between BEGIN and END;
                    // other providers get the bare list of statements.
                    if (GetDbProvider() == DbProvider.Npgsql)
                    {
                        commandText.AppendLine("BEGIN ");
                    }

                    foreach (KeyValuePair<long, string> pair in param)
                    {
                        // A column name cannot be bound as a parameter, so it is concatenated into
                        // the SQL and must first match an identifier pattern: a letter or
                        // underscore, then letters, digits or underscores. Null or anything else
                        // throws ArgumentException, which the outer catch wraps. The check sits
                        // inside the loop, so an empty dictionary skips it.
                        if (column == null || !Regex.IsMatch(column, "^[A-Za-z_][A-Za-z0-9_]*$"))
                            throw new ArgumentException("Invalid column name: " + column);
                        commandText.Append("UPDATE ipub_node SET " + column + " = ? WHERE NodeKey = ?; ");
                        // Value then key, matching the order of the two "?" placeholders in each
                        // statement just appended.
                        parameters.Add(pair.Value);
                        parameters.Add(pair.Key);
                    }

                    if (GetDbProvider() == DbProvider.Npgsql)
                    {
                        commandText.AppendLine("END;");
                    }

                    string sql = commandText.ToString();

                    // The lambda captures the parameters list built above and binds it when the
                    // helper hands it the command.
                    TrsGenericConnectCommand("ReplaceNodes", CommandType.Text, sql,
                        cmd =>
                        {
                            // The list holds pairs, so the loop steps by two: the even slot is
                            // bound as VarWChar for the SET value and the odd slot as BigInt for
                            // the key. Names are generated from the index, giving Param0, Param1,
                            // Param2 and so on.
                            for (var i = 0; i < parameters.Count; i += 2)
                            {
                                cmd.Parameters.Add(string.Format("Param{0}", i), OleDbType.VarWChar).Value = parameters[i];
                                cmd.Parameters.Add(string.Format("Param{0}", i + 1), OleDbType.BigInt).Value = parameters[i + 1];
                            }

                            return cmd.ExecuteNonQuery();
                        });
                    // Always 0 here; the row count from ExecuteNonQuery inside the lambda is not
                    // passed back to the caller.
                    return 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ReplaceNodes threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("ReplaceNodes threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Searches a volume for nodes of type 2 or 3 whose title contains a keyword, ignoring case
        /// by lowercasing both sides. param0 is the volume key and param1 the keyword;
        /// Convert.ToString turns a null keyword into an empty string, giving a pattern of '%%'
        /// that matches every non-null title. CONCAT is nested so each call takes just two
        /// arguments.
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    DataSet dsNodes = new DataSet("dsPubNodes");
                    string keyword = Convert.ToString(param1).ToLower();

                    String commandText = "select * from ipub_node where isdeleted = 0 and volumekey = ? and lower(nodetitle) like CONCAT(CONCAT('%', ?),'%') and type in (2,3)";
                    // The property names Volumekey and Keyword are read through dynamic in
                    // Query2DataSetDelegate; they are resolved only at run time, so a mismatch
                    // compiles but fails with a binder exception.
                    object p = new { Volumekey = param0, Keyword = keyword };

                    // The resulting table is added to a new DataSet named dsPubNodes, so callers
                    // get a single-table DataSet.
                    DataTable table = TrsGenericConnectCommand1Param<DataTable, object>
                                ("Query2DataSet", CommandType.Text, commandText, Query2DataSetDelegate, p);
                    dsNodes.Tables.Add(table);

                    return dsNodes;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataSet threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds the volume key and then the keyword, matching the order of the two "?" in
        /// Query2DataSet's SQL, and fills a table named tbPubNodes through the base
        /// QueryTableDelegate.
        /// </summary>
        private DataTable Query2DataSetDelegate(ITrsDbCommand cmd, dynamic param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataSetDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSetDelegate"))
            {
                try
                {
                    IDbDataParameter par1 = cmd.Parameters.Add("VolumeKey", OleDbType.BigInt, 0, "VolumeKey");
                    par1.Value = param.Volumekey;
                    IDbDataParameter par2 = cmd.Parameters.Add("NodeTitle", OleDbType.VarWChar, 500, "NodeTitle");
                    par2.Value = param.Keyword;
                    DataTable table = QueryTableDelegate(cmd, "tbPubNodes");
                    return table;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataSetDelegate threw exception: ", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Returns every non-deleted node in a DataSet. No parameters are bound, so the base
        /// QueryTableDelegate is passed directly with the table name tbPubNodes as its argument.
        /// </summary>
        public DataSet RetrieveAll()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside RetrieveAll");
            using (LogTimerFactory.DatabaseRunTimer(Log, "RetrieveAll"))
            {
                try
                {
                    DataSet dsNodes = new DataSet("dsPubNodes");

                    String commandText = "select * from ipub_node where isdeleted = 0";

                    DataTable table = TrsGenericConnectCommand1Param<DataTable, String>
                                ("RetrieveAll", CommandType.Text, commandText, QueryTableDelegate, "tbPubNodes");
                    dsNodes.Tables.Add(table);

                    return dsNodes;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("RetrieveAll threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("RetrieveAll threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Builds a file report as the UNION of two SELECTs: GetSql1 reaches DMS records through
        /// cover pages and GetSql2 through documents. The same filters are appended to both halves,
        /// and a value of "[ALL]" leaves that filter out. The six arguments are cast to string and
        /// DateTime, so a wrongly typed argument throws InvalidCastException, which is wrapped.
        /// </summary>
        public override DataTable Query6DataTable(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query6DataTable");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query6DataTable"))
            {
                try
                {
                    string pubName = (string)param0;
                    string volumeName = (string)param1;
                    string dmsCode = (string)param2;
                    string referencepath = (string)param3;
                    DateTime fromDate = (DateTime)param4;
                    DateTime toDate = (DateTime)param5;

                    var provider = GetDbProvider();
                    string commandtext1 = GetSql1();
                    string commandtext2 = GetSql2();

                    // The publication comparison lowercases both sides, so "[all]" also disables
                    // the filter; the volume and DMS checks compare case-sensitively.
                    if (pubName.ToLower() != "[ALL]".ToLower())
                    {
                        commandtext1 += " and IPUB_PUBLICATION.PublicationName = ? ";
                        commandtext2 += " and IPUB_PUBLICATION.PublicationName = ? ";
                    }

                    if (volumeName != "[ALL]")
                    {
                        commandtext1 += "and IPUB_VOLUME.VolumeName = ? ";
                        commandtext2 += "and IPUB_VOLUME.VolumeName = ? ";
                    }

                    // The reference path filter is also skipped when the value is an empty string,
                    // not just for "[ALL]".
                    if (referencepath != string.Empty && referencepath != "[ALL]")
                    {
                        commandtext1 += "and VELVOVO_DMSDOCUMENT.REFERENCEPATH = ? ";
                        commandtext2 += "and VELVOVO_DMSDOCUMENT.REFERENCEPATH = ? ";
                    }

                    if (dmsCode != "[ALL]")
                    {
                        commandtext1 += "and VELVOVO_DMSDOCUMENT.Dms = ? ";
                        commandtext2 += "and VELVOVO_DMSDOCUMENT.Dms = ? ";
                    }

                    // The date range is written into the SQL as literals produced by the base
                    // CreateDateString for the current provider, so no parameters are added for
                    // the dates.
                    if (fromDate.ToString() != string.Empty)
                    {
                        commandtext1 += string.Format("and VELVOVO_DMSDOCUMENT.CreationDate BETWEEN  {0} AND {1} ", CreateDateString(provider, fromDate), CreateDateString(provider, toDate));
                        commandtext2 += string.Format("and VELVOVO_DMSDOCUMENT.CreationDate BETWEEN  {0} AND {1} ", CreateDateString(provider, fromDate), CreateDateString(provider, toDate));
                    }

                    // Both halves list the same columns under the same aliases, so UNION can
                    // combine them by position; UNION also removes rows that appear in both
                    // halves.
                    string commandText = commandtext1 + " UNION " + commandtext2;
                    // Property names here must match those read through dynamic in
                    // Query6DataSetDelegate, and the values are the ones the filters above were
                    // built from.
                    object p = new { PublicationName = pubName, VolumeName = volumeName, REFERENCEPATH = referencepath, Dms = dmsCode };

                    return TrsGenericConnectCommand1Param<DataTable, object>("Query6DataTable", CommandType.Text, commandText, Query6DataSetDelegate, p);

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query6DataTable threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("Query6DataTable threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Each filter text appears once in each half of the UNION, so the parameters are added
        /// twice: the first block for commandtext1, the second for commandtext2, both in the order
        /// publication, volume, reference path, DMS. For example, a publication "P" with every
        /// other filter off gives two "?" and PublicationName added twice. The conditions must stay
        /// in step with Query6DataTable, or the count of placeholders and parameters will differ.
        /// </summary>
        private DataTable Query6DataSetDelegate(ITrsDbCommand cmd, dynamic param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query6DataSetDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query6DataSetDelegate"))
            {
                try
                {
                    if (param.PublicationName.ToLower() != "[ALL]".ToLower())
                    {
                        IDbDataParameter par0 = cmd.Parameters.Add("PublicationName", OleDbType.VarWChar, 1000, "PublicationName");
                        par0.Value = param.PublicationName;
                    }
                    if (param.VolumeName != "[ALL]")
                    {
                        IDbDataParameter par1 = cmd.Parameters.Add("VolumeName", OleDbType.VarWChar, 1000, "VolumeName");
                        par1.Value = param.VolumeName;
                    }

                    if (param.REFERENCEPATH != string.Empty && param.REFERENCEPATH != "[ALL]")
                    {
                        IDbDataParameter par2 = cmd.Parameters.Add("ReferencePath", OleDbType.VarWChar, 1500, "ReferencePath");
                        par2.Value = param.REFERENCEPATH;
                    }
                    if (param.Dms != "[ALL]")
                    {
                        IDbDataParameter par3 = cmd.Parameters.Add("Dms", OleDbType.VarWChar, 200, "Dms");
                        par3.Value = param.Dms;
                    }
                    if (param.PublicationName.ToLower() != "[ALL]".ToLower())
                    {
                        IDbDataParameter par0 = cmd.Parameters.Add("PublicationName", OleDbType.VarWChar, 1000, "PublicationName");
                        par0.Value = param.PublicationName;
                    }
                    if (param.VolumeName != "[ALL]")
                    {
                        IDbDataParameter par1 = cmd.Parameters.Add("VolumeName", OleDbType.VarWChar, 1000, "VolumeName");
                        par1.Value = param.VolumeName;
                    }
                    if (param.REFERENCEPATH != string.Empty && param.REFERENCEPATH != "[ALL]")
                    {
                        IDbDataParameter par2 = cmd.Parameters.Add("ReferencePath", OleDbType.VarWChar, 1500, "ReferencePath");
                        par2.Value = param.REFERENCEPATH;
                    }

                    if (param.Dms != "[ALL]")
                    {
                        IDbDataParameter par3 = cmd.Parameters.Add("Dms", OleDbType.VarWChar, 200, "Dms");
                        par3.Value = param.Dms;
                    }

                    // The filled table is named FileManagement and returned directly rather than
                    // inside a DataSet.
                    DataTable table = QueryTableDelegate(cmd, "FileManagement");

                    return table;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query6DataSetDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// SELECT for nodes of type 1 or 8 whose ReferenceObjectKey matches both a cover page and a
        /// non-deleted document. The DMS chain runs from the cover page's rendition to its version
        /// and DMS document, and DocumentNodeKey holds the CoverPageKey. The text ends with a WHERE
        /// clause and trailing spaces, so appended filters start with "and".
        /// </summary>
        private string GetSql1()
        {
            return "SELECT " +
                                "CAST(IPUB_PUBLICATION.PublicationName AS VARCHAR(2000)) \"Publication\", "
                                + "CAST(IPUB_VOLUME.VolumeName AS VARCHAR(2000)) \"Volume Name\", "
                                + "VELVOVO_DMSDOCUMENT.CreationDate \"Creation Date\", "
                                + "CAST(VELVOVO_DMSDOCUMENT.Dms AS VARCHAR(2000)) \"DMS\", "
                                + "CAST(IPUB_NODE.NodeTitle AS VARCHAR(2000)) \"File Title\","
                                + "CAST(VELVOVO_DMSDOCUMENT.Volume AS VARCHAR(2000)) \"Dms Volume\", "
                                + "CAST(VELVOVO_DMSVERSION.VersionLabel AS VARCHAR(2000)) \"Dms Version\", "
                                + "CAST(VELVOVO_DMSDOCUMENT.referencepath AS VARCHAR(2000)) \"File ID\","
                                + "CAST(IPUB_DOCUMENT.OutputPDFVersion AS VARCHAR(100)) \"Output PDF Version\","
                                + "CAST(IPUB_NODE.PublicationKey AS VARCHAR(2000)) \"PublicationKey\", "
                                + "CAST(IPUB_COVERPAGE.CoverPageKey AS VARCHAR(2000)) \"DocumentNodeKey\", "
                                + "CAST(IPUB_NODE.ReferenceObjectKey AS VARCHAR(2000)) \"ReferenceObjectKey\", "
                                + "CAST(IPUB_NODE.IsDeleted AS VARCHAR(2000)) \"IsDeleted\" "
                            + "FROM IPUB_NODE "
                                + "INNER JOIN IPUB_VOLUME ON IPUB_NODE.VOLUMEKEY = IPUB_VOLUME.VOLUMEKEY "
                                + "INNER JOIN IPUB_PUBLICATION ON IPUB_VOLUME.PUBLICATIONKEY = IPUB_PUBLICATION.PUBLICATIONKEY "
                                + "INNER JOIN IPUB_DOCUMENT ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey and IPUB_DOCUMENT.IsDeleted = 0 "
                                + "INNER JOIN IPUB_COVERPAGE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_COVERPAGE.CoverPageKey and (IPUB_NODE.TYPE = 1 or IPUB_NODE.TYPE = 8) "
                                + "INNER JOIN VELVOVO_DMSRENDITION ON IPUB_COVERPAGE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey "
                                + "INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey "
                                + "INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey "
                            + "WHERE ipub_node.publicationkey = ipub_publication.publicationkey and ipub_node.VOLUMEKEY = ipub_volume.volumekey  ";
        }

        /// <summary>
        /// SELECT for nodes whose ReferenceObjectKey matches a non-deleted document, taking the
        /// rendition from the document itself, with no node-type condition. It returns the same
        /// columns and aliases as GetSql1 so the two can be joined by UNION, with DocumentNodeKey
        /// holding the DocumentKey.
        /// </summary>
        private string GetSql2()
        {
            return "SELECT "
                                + "CAST(IPUB_PUBLICATION.PublicationName AS VARCHAR(2000)) \"Publication\", "
                                + "CAST(IPUB_VOLUME.VolumeName AS VARCHAR(2000)) \"Volume Name\", "
                                + "VELVOVO_DMSDOCUMENT.CreationDate \"Creation Date\", "
                                + "CAST(VELVOVO_DMSDOCUMENT.Dms AS VARCHAR(2000)) \"DMS\", "
                                + "CAST(IPUB_NODE.NodeTitle AS VARCHAR(2000)) \"File Title\", "
                                + "CAST(VELVOVO_DMSDOCUMENT.Volume AS VARCHAR(2000)) \"Dms Volume\", "
                                + "CAST(VELVOVO_DMSVERSION.VersionLabel AS VARCHAR(2000)) \"Dms Version\", "
                                + "CAST(VELVOVO_DMSDOCUMENT.referencepath AS VARCHAR(2000)) \"File ID\", "
                                + "CAST(IPUB_DOCUMENT.OutputPDFVersion AS VARCHAR(100)) \"Output PDF Version\","
                                + "CAST(IPUB_NODE.PublicationKey AS VARCHAR(2000)) \"PublicationKey\", "
                                + "CAST(IPUB_DOCUMENT.DocumentKey AS VARCHAR(2000)) \"DocumentNodeKey\", "
                                + "CAST(IPUB_NODE.ReferenceObjectKey AS VARCHAR(2000)) \"ReferenceObjectKey\", "
                                + "CAST(IPUB_NODE.IsDeleted AS VARCHAR(2000)) \"IsDeleted\" "
                            + "from ipub_node INNER JOIN IPUB_VOLUME ON IPUB_NODE.VOLUMEKEY = IPUB_VOLUME.VOLUMEKEY "
                                + "INNER JOIN IPUB_PUBLICATION ON IPUB_VOLUME.PUBLICATIONKEY = IPUB_PUBLICATION.PUBLICATIONKEY "
                                + "INNER JOIN IPUB_DOCUMENT ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey and IPUB_DOCUMENT.IsDeleted = 0 "
                                + "INNER JOIN VELVOVO_DMSRENDITION ON IPUB_DOCUMENT.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey "
                                + "INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey "
                                + "INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey "
                            + "WHERE ipub_node.publicationkey = ipub_publication.publicationkey and ipub_node.VOLUMEKEY = ipub_volume.volumekey  ";
        }


        /// <summary>
        /// For each node of a publication, returns the latest history date for two action codes.
        /// param0 and param1 are the action codes and param2 the publication key; all three are
        /// unboxed to Int64, so a boxed int throws InvalidCastException. With codes 1 and 2,
        /// LAST_QUEUED_DATE is MAX of ACTIONDATE over rows whose ACTIONCODE is 1, and
        /// LAST_MODIFIED_DATE does the same for 2.
        /// </summary>
        public override DataSet Query3DataSet(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query3DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
            {
                try
                {
                    DataSet rdata = new DataSet();
                    StringBuilder commandText = new StringBuilder();

                    Int64 param1Int = (Int64)param0;
                    Int64 param2Int = (Int64)param1;
                    Int64 param3Int = (Int64)param2;

                    commandText.Append(" SELECT AA.PUBLICATIONKEY AS \"PUBLICATION_KEY\" ");
                    commandText.Append("\t\t  ,BB.TREENODEKEY ");
                    // The numeric values are appended as text into the SQL; the tab characters
                    // that follow separate the number from THEN.
                    commandText.Append("       ,MAX(CASE BB.ACTIONCODE WHEN ").Append(param1Int);
                    commandText.Append("\t\t\t\tTHEN Bb.ACTIONDATE ELSE NULL END) AS \"LAST_QUEUED_DATE\" ");
                    commandText.Append("       ,MAX(CASE BB.ACTIONCODE WHEN ").Append(param2Int);
                    commandText.Append("\t\t\t\tTHEN BB.ACTIONDATE ELSE NULL END) AS \"LAST_MODIFIED_DATE\" ");
                    // The join condition in the WHERE clause means only nodes with at least one
                    // history row appear in the result.
                    commandText.Append(" FROM IPUB_NODE AA, IPUB_NODEHISTORY BB");
                    commandText.Append("\tWHERE AA.NODEKEY = BB.TREENODEKEY ");
                    commandText.Append("\t\t  AND AA.PUBLICATIONKEY = ").Append(param3Int);
                    commandText.Append(" GROUP BY AA.PUBLICATIONKEY, BB.TREENODEKEY ");

                    // No parameters are bound, so QueryTableDelegate is passed directly with the
                    // table name AllPublicationNodeInfo.
                    rdata.Tables.Add(TrsGenericConnectCommand1Param<DataTable, String>
                            ("Query3DataSet", CommandType.Text, commandText.ToString(), QueryTableDelegate, "AllPublicationNodeInfo"));

                    return rdata;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3DataSet threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("Query3DataSet threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the DmsRenditionKey of the document a node refers to, for a non-deleted node of
        /// type 2 or 3 whose document is not deleted. The node key is unboxed to Int64 and
        /// formatted into the SQL text.
        /// </summary>
        public override Nullable<Int64> Query1Long(object param0)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1Long");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1Long"))
            {
                try
                {
                    Int64 param0Int = (Int64)param0;
                    StringBuilder commandText = new StringBuilder();
                    commandText.Append("SELECT D.DmsRenditionKey FROM IPub_Node N, IPub_Document D");
                    commandText.Append(string.Format(" WHERE N.NodeKey = {0} AND (N.Type = 2 OR N.Type = 3)", param0Int));
                    commandText.Append(" AND N.ReferenceObjectKey = D.DocumentKey AND N.IsDeleted = 0 AND D.IsDeleted = 0");
                    string commandTextString = commandText.ToString();
                    // Convert.ToInt64 turns a null scalar into 0, so a node that matches nothing
                    // gives 0 rather than null.
                    Int64 par1 = Convert.ToInt64(TrsGenericConnectCommand<object>("Query1Long", CommandType.Text, commandTextString, ExecuteScalarQueryDelegate));

                    return par1;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1Long threw exception: ", ex);
                    CustomErrorDetail cust = new CustomErrorDetail("Query1Long threw exception", ex.Message);
                    throw new Exception(cust.ErrorString);
                }
            }
        }
        #endregion

    }
}
