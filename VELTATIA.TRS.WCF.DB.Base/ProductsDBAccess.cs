/*
 * Keeps product name, version, patch and update-date rows in velvovo_Products. AddNew returns the
 * key produced by the insert procedure. Update and Delete change one row chosen by its key.
 * GetProducts and Query1DataSet read all rows or one row into a table named velvovo_products. Each
 * public method hands its SQL or procedure name to an inherited TrsGenericConnectCommand helper
 * together with a delegate that binds parameters and executes. Failures are logged and rethrown as
 * a plain Exception carrying only the CustomErrorDetail text.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using log4net;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Rows live in velvovo_Products, keyed by productkey. Inserts go through the spProductsInsert
    /// procedure, and everything else through SQL text.
    /// </summary>
    public class ProductsDBAccess : DBAccess, IProductsDBAccess
    {
        /// <summary>
        /// The local logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override String Name { get { return "PRODUCTS"; } }

        /// <summary>
        /// Binds the output ProductKey first and then the four inputs; OLE DB matches parameters by
        /// position, so this order must follow spProductsInsert's parameter list. After execution,
        /// returns the key read back from the output parameter. Inputs are assigned as they are,
        /// with no conversion of null values.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoProduct param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    IDbDataParameter productsKey = insertCommand.Parameters.Add("ProductKey", OleDbType.BigInt, 0, "ProductKey");
                    productsKey.Direction = ParameterDirection.Output;
                    // Only a starting value; the key is read back after ExecuteNonQuery.
                    productsKey.Value = 0;

                    insertCommand.Parameters.Add("ProductName", OleDbType.VarWChar, 200, "ProductName").Value = param.ProductName;
                    insertCommand.Parameters.Add("ProductVersion", OleDbType.VarWChar, 200, "ProductVersion").Value = param.ProductVersion;
                    insertCommand.Parameters.Add("LastUpdated", OleDbType.Date, 0, "LastUpdated").Value = param.LastUpdated;
                    insertCommand.Parameters.Add("PatchNumber", OleDbType.VarWChar, 200, "PatchNumber").Value = param.PatchNumber;

                    insertCommand.ExecuteNonQuery();

                    return (long?)productsKey.Value;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", e);
                    // A bare throw keeps the original exception for AddNew's catch block.
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the four values in the order of the ? placeholders in Update's SQL: version, date,
        /// patch number, then the key used in the where clause. Null values are sent as
        /// DBNull.Value. Returns the ExecuteNonQuery count widened to long?. There is no timer or
        /// try/catch here, so errors go straight to Update's handler.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, VelvovoProduct param)
        {
            updateCommand.Parameters.Add("ProductVersion", OleDbType.VarWChar, 200, "ProductVersion").Value = (object)param.ProductVersion ?? DBNull.Value;
            updateCommand.Parameters.Add("LastUpdated", OleDbType.Date, 0, "LastUpdated").Value = (object)param.LastUpdated ?? DBNull.Value;
            updateCommand.Parameters.Add("PatchNumber", OleDbType.VarWChar, 200, "PatchNumber").Value = (object)param.PatchNumber ?? DBNull.Value;
            updateCommand.Parameters.Add("ProductKey", OleDbType.BigInt, 0, "ProductKey").Value = (object)param.Productkey ?? DBNull.Value;
            return updateCommand.ExecuteNonQuery();
        }

        #region IProductsDBAccess Members

        /// <summary>
        /// Returns the new ProductKey. On failure the original exception is logged and replaced by
        /// a plain Exception holding only the CustomErrorDetail message.
        /// </summary>
        public long? AddNew(VelvovoProduct param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, VelvovoProduct>(
                            "AddNew"
                            , CommandType.StoredProcedure
                            , "spProductsInsert"
                            , AddNewDelegate
                            , param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    var ced = new CustomErrorDetail("AddNew threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }

        /// <summary>
        /// Deletes the row whose productkey equals param and returns the integer result of
        /// ExecuteNoneQueryDelegate as long?. Because param is a long, only a formatted number
        /// reaches the SQL text.
        /// </summary>
        public long? Delete(long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    var queryString = string.Format("delete from velvovo_Products where productkey={0}", param);
                    return TrsGenericConnectCommand<int>(
                            "Delete"
                            , System.Data.CommandType.Text
                            , queryString
                            , ExecuteNoneQueryDelegate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    var ced = new CustomErrorDetail("Delete threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }

        /// <summary>
        /// Changes version, date and patch number of the row keyed by param.Productkey.
        /// UpdateDelegate binds the values in placeholder order and returns its execution count.
        /// </summary>
        public long? Update(VelvovoProduct param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    var queryString = "update velvovo_products set productversion = ?,lastupdate = ? ,patchnumber = ? where productkey = ?";
                    return TrsGenericConnectCommand1Param<long?, VelvovoProduct>(
                            "Update"
                            , System.Data.CommandType.Text
                            , queryString
                            , UpdateDelegate
                            , param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", e);
                    var ced = new CustomErrorDetail("Update threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }

        /// <summary>
        /// Get the product level informartion 
        /// </summary>
        /// <returns></returns>
        public DataSet GetProducts()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetProducts"))
            {
                try
                {
                    // Returns every product row in one table named velvovo_products.
                    var queryString = string.Format("select * from velvovo_Products");
                    DataSet ds = new DataSet();
                    ds.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "GetProducts"
                            , System.Data.CommandType.Text
                            , queryString
                            , QueryTableDelegate
                            , "velvovo_products"));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetProducts threw exception: ", e);
                    var ced = new CustomErrorDetail("GetProducts threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the row with the given productkey in table velvovo_products. param0 must be a
        /// boxed Int64; a boxed Int32 or any other type throws InvalidCastException, which is
        /// logged and rethrown as a plain Exception.
        /// </summary>
        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    String queryString = String.Format("select * from velvovo_Products where productkey = {0}", (Int64)param0);
                    DataSet ds = new DataSet();
                    ds.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "Query1DataSet"
                            , System.Data.CommandType.Text
                            , queryString
                            , QueryTableDelegate
                            , "velvovo_products"));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", e);
                    CustomErrorDetail ced = new CustomErrorDetail("Query1DataSet threw exception", e.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }
        #endregion
    }
}
