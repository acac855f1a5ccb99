/*
 * Stores and reads publication template rows in ipub_template through the shared DBAccess helpers.
 * Each write method passes a stored procedure name, a delegate and the caller's value to
 * TrsGenericConnectCommand1Param. The delegate then binds the parameters and runs the command it
 * is given. Each read builds SQL text, runs it through QueryTableDelegate and collects the
 * returned tables into a DataSet. The type-filtered reads add a second table of
 * velvovo_dmsrendition rows that the templates reference. Delete removes a template through a
 * stored procedure, while Execute1Bool only sets isdeleted to 1, which hides the row from every
 * query that filters on isdeleted=0.
 */
using System;
using System.Data;
using System.Data.OleDb;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Project - Ipubipub.
    /// File Name - PubTemplateDBAccess.cs
    /// Namespace - VELTATIA.TRS.WCF.DB.Base
    /// Class Name - PubTemplateDBAccess.
    /// </summary>
    public class PubTemplateDBAccess : DBAccess, IPubTemplateDBAccess
    {

        #region Fields
        //log object instantiation.
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        //null value helper creation.
        private DBNullHelper _dbNullHelper = new DBNullHelper();
        #endregion

        #region Public Methods

        /// <summary>
        ///   Gets the name of the access object.
        ///   <value>
        ///     The name.
        ///   </value>
        /// </summary>
        override public string Name
        {
            // Constant name returned through the DBAccess.Name override.
            get { return "PUBTEMPLATE"; }
        }

        /// <summary>
        /// Adds the new delegate.
        /// </summary>
        /// <param name="insertCommand">The insert command.</param>
        /// <param name="param">The parameter.</param>
        /// <returns>Id</returns>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, IpubTemplate param)
        {
            // Binds the insert parameters for spIPUBTemplateInsert, runs it and returns the key
            // the procedure writes back. Parameters are added in the order TemplateKey, Name,
            // Type, DmsRenditionKey, Options. OleDb binds by position, so this order has to match
            // the procedure's parameter list.
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    //TemplateKey
                    IDbDataParameter templateKeyParam = insertCommand.Parameters.Add("TemplateKey", OleDbType.BigInt, 0, "TemplateKey");
                    // TemplateKey is an output parameter: the procedure supplies the key, and no
                    // caller value is sent for it.
                    templateKeyParam.Direction = ParameterDirection.Output;
                    // Gives the output parameter a starting value of 0, which remains only if the
                    // procedure does not set the key.
                    templateKeyParam.Value = 0;

                    //Name
                    insertCommand.Parameters.Add("Name", OleDbType.VarWChar, 200, "Name").Value = _dbNullHelper.ToDBNull(param.Name);

                    //Type
                    insertCommand.Parameters.Add("Type", OleDbType.Integer, 0, "Type").Value = _dbNullHelper.ToDBNull(param.Type);

                    //DmsRenditionKey
                    insertCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = _dbNullHelper.ToDBNull(param.DmsRenditionKey);

                    //Options
                    insertCommand.Parameters.Add("Options", OleDbType.VarWChar, 2000, "Options").Value = _dbNullHelper.ToDBNull(param.Options);

                    // The row count from ExecuteNonQuery is not used here. The result comes from
                    // the output parameter, which holds the new key only after the command has
                    // run.
                    insertCommand.ExecuteNonQuery();
                    // Unboxes the output value to long?; for example, a procedure that assigns key
                    // 57 makes this return 57.
                    return (long?)templateKeyParam.Value;
                }
                catch (Exception ex)
                {
                    // Logs and rethrows with a bare throw, so the original exception and its stack
                    // trace reach AddNew, which does the wrapping.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Enter the new object into the repository.  Once saved, subsequent calls to Find should return the newly saved object.
        /// </summary>
        /// <param name="param">The template.</param>
        /// <returns>
        /// A long or null
        /// </returns>
        /// <exception cref="System.Exception">The exception.</exception>
        public long? AddNew(IpubTemplate param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Because param is an IpubTemplate, this call uses the insert delegate above,
                    // and the key it returns goes straight back to the caller.
                    return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure, "spIPUBTemplateInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    // Callers receive a plain Exception whose message is the CustomErrorDetail
                    // text built from ex.Message. The original exception is not attached as an
                    // inner exception, so its type and stack trace survive only in the log.
                    CustomErrorDetail _custError = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Updates the delegate.
        /// </summary>
        /// <param name="updateCommand">The update command.</param>
        /// <param name="param">The parameter.</param>
        /// <returns>Id</returns>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, long param)
        {
            // Binds only TemplateKey from the key given and runs the command. Delete uses this
            // overload for spIPUBTemplateDelete.
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    //TemplateKey
                    updateCommand.Parameters.Add("TemplateKey", OleDbType.BigInt, 0, "TemplateKey").Value = param;
                    // Returns the affected-row count from ExecuteNonQuery, widened from int to
                    // long?.
                    return updateCommand.ExecuteNonQuery();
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
        /// Deletes this instance.
        /// </summary>
        /// <param name="param">The Key.</param>
        /// <returns></returns>
        public long? Delete(long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // Since param is a long, overload resolution picks
                    // UpdateDelegate(ITrsDbCommand, long), which binds only the key. This is the
                    // stored-procedure removal, as opposed to the isdeleted flag that Execute1Bool
                    // sets.
                    return TrsGenericConnectCommand1Param("Delete", CommandType.StoredProcedure, "spIPUBTemplateDelete", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Finds the specified object by using the primary key.
        /// </summary>
        /// <param name="param">The Key.</param>
        /// <returns></returns>
        public IpubTemplate Find(long param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Updates the delegate.
        /// </summary>
        /// <param name="updateCommand">The update command.</param>
        /// <param name="param">The parameter.</param>
        /// <returns>Id</returns>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, IpubTemplate param)
        {
            // Binds all five columns for spIPUBTemplateUpdate in the same order as the insert.
            // Here TemplateKey is an input taken from param.TemplateKey and is sent as given,
            // without going through ToDBNull.
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    //TemplateKey
                    updateCommand.Parameters.Add("TemplateKey", OleDbType.BigInt, 0, "TemplateKey").Value = param.TemplateKey;
                    //Name
                    updateCommand.Parameters.Add("Name", OleDbType.VarWChar, 200, "Name").Value = _dbNullHelper.ToDBNull(param.Name);
                    //Type
                    updateCommand.Parameters.Add("Type", OleDbType.Integer, 0, "Type").Value = _dbNullHelper.ToDBNull(param.Type);
                    //DmsRenditionKey
                    updateCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = _dbNullHelper.ToDBNull(param.DmsRenditionKey);
                    //Options
                    updateCommand.Parameters.Add("Options", OleDbType.VarWChar, 2000, "Options").Value = _dbNullHelper.ToDBNull(param.Options);

                    // The result is the affected-row count, for example 1 when one template row
                    // matched the key.
                    return updateCommand.ExecuteNonQuery();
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
        /// Update the object.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns></returns>
        public long? Update(IpubTemplate param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // param is an IpubTemplate, so this picks the five-parameter UpdateDelegate
                    // overload rather than the key-only one.
                    return TrsGenericConnectCommand1Param("Update", CommandType.StoredProcedure, "spIPUBTemplateUpdate", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query1s the data set.
        /// </summary>
        /// <param name="param0">The param0.</param>
        /// <returns></returns>
        override public DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    // param0 must hold a boxed int. Unboxing anything else, even a boxed long,
                    // throws InvalidCastException, which the catch below wraps.
                    int type = (int)param0;
                    DataSet ds = new DataSet();
                    // For type 2 the text becomes "select * from ipub_template where type =2 and
                    // isdeleted=0 order by upper(Name)". Sorting on upper(Name) makes the order
                    // ignore letter case.
                    string sqlCommand = string.Format("select * from ipub_template where type ={0} and isdeleted=0 order by upper(Name)", type);
                    // The last argument is passed on to QueryTableDelegate, and the DataTable it
                    // returns becomes the set's first table.
                    ds.Tables.Add(TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, sqlCommand, QueryTableDelegate, "ipub_template"));
                    // The subquery repeats the type and isdeleted filters, so this table holds
                    // only renditions referenced by templates in the first table. A rendition
                    // shared by several templates appears once, because IN matches each row at
                    // most once.
                    sqlCommand = string.Format("select * from velvovo_dmsrendition where dmsrenditionkey in (select DmsRenditionKey from ipub_template where type ={0} and isdeleted=0)", type);
                    ds.Tables.Add(TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, sqlCommand, QueryTableDelegate, "velvovo_dmsrendition"));
                    // ds.Tables[0] holds the templates and ds.Tables[1] holds their renditions, in
                    // the order they were added.
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception: ", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
        }
        /// <summary>
        /// Gets the template by ids.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">GetTemplateByIds threw exception</exception>
        public DataSet GetTemplateByIds(long[] keys)
        {
            // Returns the matching ipub_template rows as one table. There is no type or isdeleted
            // filter, so templates flagged by Execute1Bool still come back here.
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetTemplateByIds"))
            {
                try
                {
                    DataSet ds = new DataSet();
                    // Keys are joined with commas; for example, {5, 9} becomes "5,9" and the
                    // clause "templatekey in (5,9)". An empty array leaves "in ()". A null array
                    // makes string.Join throw ArgumentNullException, which the catch wraps.
                    string ids = string.Join(",", keys);
                    string sqlCommand = "select * from ipub_template where templatekey in (" + ids + ")";
                    ds.Tables.Add(TrsGenericConnectCommand1Param("GetTemplateByIds", CommandType.Text, sqlCommand, QueryTableDelegate, "ipub_template"));
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetTemplateByIds threw exception", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("GetTemplateByIds threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
        }
        /// <summary>
        /// Gets the template and rendition by ids.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <param name="type">The template type.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">GetTemplateAndRenditionByIds threw exception</exception>
        public DataSet GetTemplateAndRenditionByIds(long[] keys, int type = 1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetTemplateByIds"))
            {
                try
                {
                    DataSet ds = new DataSet();
                    string ids = string.Join(",", keys);
                    // With keys {5, 9} and the default type 1 this reads "... where type=1 and
                    // isdeleted=0 and templatekey in (5,9) order by upper(Name)". Unlike
                    // GetTemplateByIds, it leaves out flagged rows and rows of other types.
                    string sqlCommand = string.Format("select * from ipub_template where type={0} and isdeleted=0 and templatekey in ({1}) order by upper(Name)", type.ToString(), ids);
                    ds.Tables.Add(TrsGenericConnectCommand1Param("GetTemplateAndRenditionByIds", CommandType.Text, sqlCommand, QueryTableDelegate, "ipub_template"));
                    // The subquery uses the same type, isdeleted and key filters, so the
                    // renditions match exactly the templates returned in the first table.
                    sqlCommand = string.Format("select * from velvovo_dmsrendition where dmsrenditionkey in (select DmsRenditionKey from ipub_template where type={0} and isdeleted=0 and templatekey in ({1}))", type.ToString(), ids);
                    ds.Tables.Add(TrsGenericConnectCommand1Param("GetTemplateAndRenditionByIds", CommandType.Text, sqlCommand, QueryTableDelegate, "velvovo_dmsrendition"));
                    // Same layout as Query1DataSet: Tables[0] holds the templates and Tables[1]
                    // the renditions.
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetTemplateAndRenditionByIds threw exception", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("GetTemplateAndRenditionByIds threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Executes the a no result non-stored procedure query.
        /// </summary>
        /// <param name="param0">The template key.</param>
        /// <returns>
        /// true if query was exercised witout exception
        /// </returns>
        public override bool Execute1Bool(object param0)
        {
            bool retVal = true;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    // param0 must be a boxed long. For key 57 the text is "UPDATE IPUB_TEMPLATE
                    // SET isdeleted = 1 WHERE TemplateKey = 57". The row is kept, so Query1DataSet
                    // and GetTemplateAndRenditionByIds stop returning it while GetTemplateByIds
                    // still does.
                    string sqlCommand = string.Format("UPDATE IPUB_TEMPLATE SET isdeleted = 1 WHERE TemplateKey = {0}", (long)param0);
                    // Runs the text through ExecuteNoneQueryDelegate without checking the
                    // affected-row count, so a key that matches no row still returns normally.
                    TrsGenericConnectCommand("Execute1Bool", CommandType.Text, sqlCommand, ExecuteNoneQueryDelegate);
                }
                catch (Exception ex)
                {
                    retVal = false;
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute1Bool threw exception: ", ex);
                    CustomErrorDetail _custError = new CustomErrorDetail("Execute1Bool threw exception", ex.Message);
                    throw new Exception(_custError.ErrorString);
                }
            }
            // Reached only when the update ran without an exception, so the method returns true.
            return retVal;
        }

        #endregion
    }
}
