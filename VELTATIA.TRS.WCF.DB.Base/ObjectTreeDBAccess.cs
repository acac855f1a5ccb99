/*
 * Reads and writes rows of a table of parent-to-child links between objects, keyed by OBJECTKEY,
 * using the connection helpers inherited from DBAccess. Each public method either builds SQL text
 * or names a stored procedure. It passes that to a base-class helper along with a delegate that
 * takes the command and a parameter. The delegate binds the parameters, runs the command and
 * shapes the result. Delegates log a failure and rethrow it, so it is logged twice: the public
 * method logs it again and throws a plain Exception built from a CustomErrorDetail string and the
 * original message. Results come back as a single VelvovoObjecttree, a DataSet holding one table
 * named tbObjectTrees, or a list of longs read from the first column.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Common.Logging.Timer;
   
namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Reads and writes rows of VELVOVO_OBJECTTREE. Each row is one parent-to-child link with a type
    /// for each side, an info text and a status.
    /// </summary>
    public class ObjectTreeDBAccess : DBAccess, IObjectTreeDBAccess
    {
        #region · Definiciones ·
        #region · Atributos ·
        /// <summary>
        /// Logger named after the declaring type, found by reflection, so every message from this
        /// class is filed under this class's name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType); //Log4Net Declaration
        #endregion

        #region · Propiedades ·
        #endregion

        #region · Constructores ·
        #endregion
        #endregion
        #region · Implementaciones ·
        #region · Propiedades ·
        #endregion

        #region · Metodos ·

        /// <summary>
        /// Numeric forms of the user and group members of ObjectType, fixed when the instance is
        /// built; in this class they only serve as the child and parent type filters of
        /// DeleteDataObject.
        /// </summary>
        protected int UserType = Convert.ToInt32(ObjectType.User);
        protected int GroupType = Convert.ToInt32(ObjectType.Group);

        #region Get Objects

        #region · Delegados ·
        /// <summary>
        /// Delegado que implementa el metodo Insert de la clase
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected long? AddNewDelegate(ITrsDbCommand cmd, VelvovoObjecttree param)
        {
            // The timer returned for this name is disposed on every way out of the block,
            // including when an exception propagates.
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // OleDb binds stored procedure parameters by position, not by name, so the
                    // output key is added first and the inputs follow in the order the procedure
                    // expects; reordering these lines would shift every value into the wrong slot.
                    IDbDataParameter pParam = cmd.Parameters.Add("OBJECTKEY", OleDbType.BigInt, 0, "OBJECTKEY");
                    pParam.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("PARENTKEY", OleDbType.BigInt, 0, "PARENTKEY").Value = param.ParentKey;
                    cmd.Parameters.Add("PARENTTYPE", OleDbType.BigInt, 0, "PARENTTYPE").Value = param.ParentType;
                    cmd.Parameters.Add("CHILDKEY", OleDbType.BigInt, 0, "CHILDKEY").Value = param.ChildKey;
                    cmd.Parameters.Add("CHILDTYPE", OleDbType.BigInt, 0, "CHILDTYPE").Value = param.ChildType;
                    cmd.Parameters.Add("INFO", OleDbType.VarWChar, 1500, "INFO").Value = param.Info;
                    cmd.Parameters.Add("OBJECTSTATUS", OleDbType.BigInt, 0, "OBJECTSTATUS").Value = param.ObjectStatus;
                    // The procedure fills the output parameter while it runs, so its value can
                    // only be read after this call returns.
                    cmd.ExecuteNonQuery();
                    return (long?)pParam.Value;
                }
                catch (Exception ex)
                {
                    // The bare throw keeps the original stack trace, and AddNew catches the
                    // exception again and wraps it.
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the key to the single placeholder of the delete text built in Delete. It returns
        /// the affected-row count widened to long, so 0 means no row had that key.
        /// </summary>
        protected long? DeleteDelegate(ITrsDbCommand cmd, long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("OBJECTKEY", OleDbType.BigInt, 0, "OBJECTKEY").Value = param;
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the find query for one key and maps the row to a VelvovoObjecttree; returns null
        /// when no row comes back.
        /// </summary>
        protected VelvovoObjecttree FindDelegate(ITrsDbCommand cmd, long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("OBJECTKEY", OleDbType.BigInt, 0, "OBJECTKEY").Value = param;
                    VelvovoObjecttree objectTree = null;
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // The break at the end means only the first row is ever mapped, even if
                        // the reader returns more than one.
                        while (reader.Read())
                        {
                            // Each value is read through ToString and parsed, so a provider
                            // returning, say, a decimal 42 still yields the long 42. A DBNull
                            // column becomes null, except INFO, which becomes an empty string.
                            // OBJECTKEY has no null check and is always parsed.
                            objectTree = new VelvovoObjecttree()
                            {
                                ObjectKey = long.Parse(reader["OBJECTKEY"].ToString()),
                                ParentKey = reader["PARENTKEY"] != DBNull.Value ? long.Parse(reader["PARENTKEY"].ToString()) : (long?)null,
                                ParentType = reader["PARENTTYPE"] != DBNull.Value ? long.Parse(reader["PARENTTYPE"].ToString()) : (long?)null,
                                ChildKey = reader["CHILDKEY"] != DBNull.Value ? long.Parse(reader["CHILDKEY"].ToString()) : (long?)null,
                                ChildType = reader["CHILDTYPE"] != DBNull.Value ? long.Parse(reader["CHILDTYPE"].ToString()) : (long?)null,
                                Info = reader["INFO"] != DBNull.Value ? reader["INFO"].ToString() : "",
                                ObjectStatus = reader["OBJECTSTATUS"] != DBNull.Value ? int.Parse(reader["OBJECTSTATUS"].ToString()) : (int?)null
                            };
                            break;
                        }
                    }
                    return objectTree;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Expects param to hold the parent key at index 0 and the child key at index 1, matching
        /// the order of the two placeholders in Query2ArrayList, since OleDb binds '?' markers by
        /// position.
        /// </summary>
        protected DataTable ObjectKeysDelegate(ITrsDbCommand cmd, object[] param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "ObjectKeysDelegate"))
            {
                try
                {
                    // A null key is sent as DBNull; with the '= ?' comparison a NULL compares as
                    // unknown in SQL, so no row matches for that side.
                    cmd.Parameters.Add("PARENTKEY", OleDbType.BigInt, 0, "PARENTKEY").Value = param[0] ?? DBNull.Value;
                    cmd.Parameters.Add("CHILDKEY", OleDbType.BigInt, 0, "CHILDKEY").Value = param[1] ?? DBNull.Value;
                    DataTable dt = new DataTable("tbObjectTrees");
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // DataTable.Load takes its columns from the reader's schema, so the table
                        // holds whatever columns the query selects, here only OBJECTKEY.
                        dt.Load(reader);
                    }
                    return dt;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("ObjectKeysDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        #endregion

        #region · Interfaz IRepository<DataType> ·Delegados ·
        
        /// <summary>
        /// Metodo que implementa el Insert de IRepository
        /// </summary>
        /// <param name="param"></param>
        public long? AddNew(VelvovoObjecttree param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Runs the SPISIOBJECTTREE stored procedure through AddNewDelegate. The
                    // returned value is the OBJECTKEY the procedure writes to its output
                    // parameter.
                    return TrsGenericConnectCommand1Param<long?, VelvovoObjecttree>("AddNew", CommandType.StoredProcedure, "SPISIOBJECTTREE", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    // The new Exception carries only the formatted string, not the original
                    // exception, so its type and stack trace survive only in the log entry above.
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Metodo que implementa el Delete de IRepository
        /// </summary>
        /// <param name="param"></param>
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    string strQuery = "delete from velvovo_objecttree where OBJECTKEY = ?";
                    // CommandType.Text with a single '?' placeholder; DeleteDelegate binds the key
                    // to it.
                    return TrsGenericConnectCommand1Param<long?, long>("Delete", CommandType.Text, strQuery, DeleteDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }
        /// <summary>
        /// Deletes the link between the given parent and child, but only where the parent has the
        /// group type, the child has the user type and the status is 0. It returns the number of
        /// rows removed.
        /// </summary>
        public long? DeleteDataObject(VelvovoObjecttree param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteDataObject");
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDataObject"))
            {
                try
                {
                    // The keys and type numbers are concatenated straight into the SQL text rather
                    // than bound as parameters. For example, ParentKey 7 and ChildKey 12 give
                    // 'parentkey = 7 and childkey = 12' followed by the group and user type
                    // numbers.
                    string strQuery = @"delete from velvovo_objecttree where parentkey = " + param.ParentKey + " and childkey = " + param.ChildKey
                        + " and parenttype = " + GroupType + " and childtype = " + UserType + " and objectstatus = 0";
                    // The inherited ExecuteNoneQueryDelegate yields an int, which is widened to
                    // long for the return type.
                    return (long)TrsGenericConnectCommand<int>("DeleteDataObject", CommandType.Text, strQuery, ExecuteNoneQueryDelegate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDataObject threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("DeleteDataObject threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }
        /// <summary>
        /// Metodo que implementa el Find de IRepository
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public VelvovoObjecttree Find(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Find");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    // Selects every column so that FindDelegate can read each field it maps by
                    // name.
                    string query = @"Select * From VELVOVO_OBJECTTREE Where ObjectKey = ?";
                    return TrsGenericConnectCommand1Param<VelvovoObjecttree, long>("Find", CommandType.Text, query, FindDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Metodo que implementa el Update de IRepository
        /// </summary>
        /// <param name="param"></param>
        public long? Update(VelvovoObjecttree param)
        {
            if(Log.IsErrorEnabled) Log.Error("Update is not implemented at the dbaccess object.");
            CustomErrorDetail err = new CustomErrorDetail("Update is not implemented at the dbaccess object.", "");
            throw new Exception(err.ErrorString);
        }
        #endregion

        #region  Metodos adicionales por requerimiento ·Delegados ·
        /// <summary>
        /// Metodo que retorna el Dataset de todos los elementos de objecttree
        /// </summary> 
        /// <returns></returns>
        public DataSet RetrieveAll()
        {
            // RetrieveAll has no filter and loads the whole table into memory in one DataTable.
            if (Log.IsDebugEnabled) Log.Debug("Inside RetrieveAll");
            using (LogTimerFactory.DatabaseRunTimer(Log, "RetrieveAll"))
            {
                try
                {
                    DataSet ds = new DataSet("dsObjectTrees");
                    string query = "select * from VELVOVO_OBJECTTREE";
                    // The last argument, tbObjectTrees, is handed to the inherited
                    // QueryTableDelegate and is the table name the callers here expect.
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, string>("RetrieveAll", CommandType.Text, query, QueryTableDelegate, "tbObjectTrees");
                    // The table is wrapped in a DataSet named dsObjectTrees, the same shape
                    // GetObjectsbyParent and GetObjectsbyChild return.
                    ds.Tables.Add(dt);
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("RetrieveAll threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("RetrieveAll threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the CHILDKEY of every link whose parent is parentKey. There is no Distinct, so a
        /// child linked twice to the same parent appears twice. No match gives an empty list, and a
        /// null table from the helper gives null.
        /// </summary>
        public IEnumerable<long> GetChildrenbyParent(long parentKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetChildrenbyParent");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetChildrenbyParent"))
            {
                try
                {
                    // The key is formatted into the text, so the query for parent 5 reads 'SELECT
                    // CHILDKEY FROM velvovo_objecttree WHERE PARENTKEY = 5'.
                    string query = String.Format("SELECT CHILDKEY FROM velvovo_objecttree WHERE PARENTKEY = {0}", parentKey);
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, string>("GetChildrenbyParent", CommandType.Text, query, QueryTableDelegate, "tbObjectTrees");
                    // Reads column 0 of each row, the only column selected, and converts it with
                    // Convert.ToInt64. ToList materialises the result before the connection work
                    // is over.
                    return (dt != null) ? dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToList() : null;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetChildrenbyParent threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("GetChildrenbyParent threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Mirror of GetChildrenbyParent: returns the PARENTKEY of every link whose child is
        /// childKey, duplicates included.
        /// </summary>
        public IEnumerable<long> GetParentbyChild(long childKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetParentbyChild");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetParentbyChild"))
            {
                try
                {
                    string query = String.Format("SELECT PARENTKEY FROM velvovo_objecttree WHERE CHILDKEY = {0}", childKey);
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, string>("GetParentbyChild", CommandType.Text, query, QueryTableDelegate, "tbObjectTrees");
                    // Same projection as in GetChildrenbyParent; column 0 is the selected
                    // PARENTKEY.
                    return (dt != null) ? dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToList() : null;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetParentbyChild threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("GetParentbyChild threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns full link rows for one parent as a DataSet, for callers that need the types,
        /// info and status as well as the keys.
        /// </summary>
        public DataSet GetObjectsbyParent(long parentKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetObjectsbyParent");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetObjectsbyParent"))
            {
                try
                {
                    DataSet ds = new DataSet("dsObjectTrees");
                    string query = String.Format("SELECT * FROM velvovo_objecttree WHERE PARENTKEY = {0}", parentKey);
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, string>("GetObjectsbyParent", CommandType.Text, query, QueryTableDelegate, "tbObjectTrees");
                    ds.Tables.Add(dt);
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetObjectsbyParent threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("GetObjectsbyParent threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns full link rows for one child, in the same DataSet and table naming as
        /// GetObjectsbyParent.
        /// </summary>
        public DataSet GetObjectsbyChild(long childKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetObjectsbyChild");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetObjectsbyChild"))
            {
                try
                {
                    DataSet ds = new DataSet("dsObjectTrees");
                    string query = String.Format("SELECT * FROM velvovo_objecttree WHERE CHILDKEY = {0}", childKey);
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, string>("GetObjectsbyChild", CommandType.Text, query, QueryTableDelegate, "tbObjectTrees");
                    ds.Tables.Add(dt);
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetObjectsbyChild threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("GetObjectsbyChild threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the link's own keys (OBJECTKEY), not the child keys, for every row with this
        /// parent. These are the values Find and Delete take.
        /// </summary>
        public IEnumerable<long> GetObjectKeysbyParent(long parentKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetObjectKeysbyParent");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetObjectKeysbyParent"))
            {
                try
                {
                    string query = String.Format("SELECT OBJECTKEY FROM velvovo_objecttree WHERE PARENTKEY = {0}", parentKey);
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, string>("GetObjectKeysbyParent", CommandType.Text, query, QueryTableDelegate, "tbObjectTrees");
                    return (dt != null) ? dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToList() : null;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetObjectKeysbyParent threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("GetObjectKeysbyParent threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the OBJECTKEY of every link whose child is childKey. Each key can be passed to
        /// Find or Delete.
        /// </summary>
        public IEnumerable<long> GetObjectKeysbyChild(long childKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetObjectKeysbyChild");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetObjectKeysbyChild"))
            {
                try
                {
                    string query = String.Format("SELECT OBJECTKEY FROM velvovo_objecttree WHERE CHILDKEY = {0}", childKey);
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, string>("GetObjectKeysbyChild", CommandType.Text, query, QueryTableDelegate, "tbObjectTrees");
                    return (dt != null) ? dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToList() : null;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetObjectKeysbyChild threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("GetObjectKeysbyChild threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }
        /// <summary>
        /// Override of the base query hook: param0 is the parent key and param1 the child key,
        /// either possibly null. The result is the OBJECTKEY of each link joining exactly that
        /// pair.
        /// </summary>
        public override ArrayList Query2ArrayList(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query2ArrayList");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2ArrayList"))
            {
                try
                {
                    string query = "SELECT OBJECTKEY FROM VELVOVO_OBJECTTREE WHERE PARENTKEY = ? AND CHILDKEY = ?";
                    // The two keys are packed into an object array in placeholder order;
                    // ObjectKeysDelegate binds index 0 to PARENTKEY and index 1 to CHILDKEY.
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, object[]>("Query2ArrayList", CommandType.Text, query, ObjectKeysDelegate, new object[] { param0, param1 });
                    ArrayList al = new ArrayList();
                    // Each key is boxed as a long in the ArrayList, so callers must unbox to long,
                    // not int.
                    al.AddRange(dt != null ? dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToArray() : null);
                    return al;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2ArrayList threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Query2ArrayList threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }
        #endregion

        /// <summary>
        /// Fixed name this access class reports through the base-class Name property.
        /// </summary>
        public override string Name
        {
            get { return "OBJECTTREE"; }
        }
        #endregion
        #endregion
        #endregion
    }
}
