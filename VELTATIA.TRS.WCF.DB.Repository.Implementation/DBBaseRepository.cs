using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Unity;
using Unity;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public abstract class DBBaseRepository<T, U>
        : IDBAccess, IDisposable
        where T : IDBServiceFactory<U>
        where U : class, IDBService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IPropertyService> GetPropertyService { get; set; }

        public string EndPointName { get; set; }

        [Dependency]
        public Func<T> GetDBServiceFactory { get; set; }
        protected T DBServiceFactory
        {
            get
            {
                T dbServiceFactory = default(T);

                dbServiceFactory = this.GetDBServiceFactory();

                return dbServiceFactory;
            }
        }

        /// <summary>
        /// Runs the call on a new channel of the service, timed and logged under the repository's
        /// class name, and disposes the channel; a failure is logged and rethrown.
        /// </summary>
        protected R CallService<R>(string name, Func<U, R> call)
        {
            U dbService = default(U);
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: {GetType().Name} function: {name}"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return call(dbService);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error(name + " threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        public DateTime GetCurrentDateTime()
        {
            U proxy = default(U);

            try
            {
                proxy = this.DBServiceFactory.CreateChannel();

                return proxy.GetCurrentDateTime();
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetCurrentDBTime threw exception: ", ex);

                throw;
            }
            finally
            {
                if (proxy != null)
                    proxy.Dispose();
            }
        }
        public long AddNewObject(IDictionary<string, object> param)
        {
            throw new NotImplementedException();
        }

        public long UpdateObject(IDictionary<string, object> param)
        {
            throw new NotImplementedException();
        }

        public long DeleteObject(IDictionary<string, object> param)
        {
            throw new NotImplementedException();
        }

        public ArrayList Query1ArrayList(object param0)
        {
            throw new NotImplementedException();
        }

        public ArrayList Query2ArrayList(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public ArrayList Query3ArrayList(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public ArrayList Query4ArrayList(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public ArrayList Query5ArrayList(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public ArrayList Query6ArrayList(object param0, object param1, object param2, object param3, object param4,
            object param5)
        {
            throw new NotImplementedException();
        }

        public ArrayList Query7ArrayList(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public ArrayList Query8ArrayList(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public bool Query1Bool(object param0)
        {
            throw new NotImplementedException();
        }

        public bool Query2Bool(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public bool Query3Bool(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public bool Query4Bool(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public bool Query5Bool(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public bool Query6Bool(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public bool Query7Bool(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6)
        {
            throw new NotImplementedException();
        }

        public bool Query8Bool(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public int Query1Int32(object param0)
        {
            throw new NotImplementedException();
        }

        public int Query2Int32(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public int Query3Int32(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public int Query4Int32(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public int Query5Int32(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public int Query6Int32(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public int Query7Int32(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6)
        {
            throw new NotImplementedException();
        }

        public int Query8Int32(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public long Query1Int64(object param0)
        {
            throw new NotImplementedException();
        }

        public long Query2Int64(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public long Query3Int64(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public long Query4Int64(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public long Query5Int64(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public long Query6Int64(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public long Query7Int64(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6)
        {
            throw new NotImplementedException();
        }

        public long Query8Int64(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public long? Query1Long(object param0)
        {
            throw new NotImplementedException();
        }

        public long? Query2Long(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public long? Query3Long(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public long? Query4Long(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public long? Query5Long(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public long? Query6Long(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public long? Query7Long(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6)
        {
            throw new NotImplementedException();
        }

        public long? Query8Long(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public DataSet Query1DataSet(object param)
        {
            throw new NotImplementedException();
        }

        public DataSet Query2DataSet(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public DataSet Query3DataSet(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public DataSet Query5DataSet(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public DataSet Query6DataSet(object param0, object param1, object param2, object param3, object param4,
            object param5)
        {
            throw new NotImplementedException();
        }

        public DataSet Query7DataSet(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public DataSet Query8DataSet(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public DataTable Query1DataTable(object param0)
        {
            throw new NotImplementedException();
        }

        public DataTable Query2DataTable(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public DataTable Query3DataTable(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public DataTable Query4DataTable(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public DataTable Query5DataTable(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public DataTable Query6DataTable(object param0, object param1, object param2, object param3, object param4,
            object param5)
        {
            throw new NotImplementedException();
        }

        public DataTable Query7DataTable(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public DataTable Query8DataTable(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Query1IDictionary(object param0)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Query2IDictionary(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Query3IDictionary(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Query4IDictionary(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Query5IDictionary(object param0, object param1, object param2, object param3,
            object param4)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Query6IDictionary(object param0, object param1, object param2, object param3,
            object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Query7IDictionary(object param0, object param1, object param2, object param3,
            object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Query8IDictionary(object param0, object param1, object param2, object param3,
            object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public ArrayList Execute1ArrayList(object param0)
        {
            throw new NotImplementedException();
        }

        public ArrayList Execute2ArrayList(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public ArrayList Execute3ArrayList(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public ArrayList Execute4ArrayList(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public ArrayList Execute5ArrayList(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public ArrayList Execute6ArrayList(object param0, object param1, object param2, object param3, object param4,
            object param5)
        {
            throw new NotImplementedException();
        }

        public ArrayList Execute7ArrayList(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public ArrayList Execute8ArrayList(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteScalarArrayList(object param)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteNonQueryArrayList(object param)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteQuery1ArrayList(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteQuery2ArrayList(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteQuery3ArrayList(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteQuery4ArrayList(QueryType queryType, object param0, object param1, object param2,
            object param3)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteQuery5ArrayList(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteQuery6ArrayList(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteQuery7ArrayList(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public ArrayList ExecuteQuery8ArrayList(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public bool Execute1Bool(object param0)
        {
            throw new NotImplementedException();
        }

        public bool Execute2Bool(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public bool Execute3Bool(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public bool Execute4Bool(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public bool Execute5Bool(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public bool Execute6Bool(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public bool Execute7Bool(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6)
        {
            throw new NotImplementedException();
        }

        public bool Execute8Bool(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteScalarBool(object param)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteNonQueryBool(object param)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteQuery1Bool(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteQuery2Bool(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteQuery3Bool(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteQuery4Bool(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteQuery5Bool(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteQuery6Bool(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteQuery7Bool(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public bool ExecuteQuery8Bool(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public int Execute1Int32(object param0)
        {
            throw new NotImplementedException();
        }

        public int Execute2Int32(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public int Execute3Int32(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public int Execute4Int32(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public int Execute5Int32(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public int Execute6Int32(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public int Execute7Int32(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6)
        {
            throw new NotImplementedException();
        }

        public int Execute8Int32(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public int ExecuteScalarInt32(object param)
        {
            throw new NotImplementedException();
        }

        public int ExecuteNonQueryInt32(object param)
        {
            throw new NotImplementedException();
        }

        public int ExecuteQuery1Int32(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public int ExecuteQuery2Int32(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public int ExecuteQuery3Int32(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public int ExecuteQuery4Int32(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public int ExecuteQuery5Int32(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4)
        {
            throw new NotImplementedException();
        }

        public int ExecuteQuery6Int32(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public int ExecuteQuery7Int32(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public int ExecuteQuery8Int32(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public long Execute1Int64(object param0)
        {
            throw new NotImplementedException();
        }

        public long Execute2Int64(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public long Execute3Int64(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public long Execute4Int64(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public long Execute5Int64(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public long Execute6Int64(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public long Execute7Int64(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6)
        {
            throw new NotImplementedException();
        }

        public long Execute8Int64(object param0, object param1, object param2, object param3, object param4, object param5,
            object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public long ExecuteScalarInt64(object param)
        {
            throw new NotImplementedException();
        }

        public long ExecuteNonQueryInt64(object param)
        {
            throw new NotImplementedException();
        }

        public long ExecuteQuery1Int64(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public long ExecuteQuery2Int64(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public long ExecuteQuery3Int64(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public long ExecuteQuery4Int64(QueryType queryType, object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public long ExecuteQuery5Int64(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4)
        {
            throw new NotImplementedException();
        }

        public long ExecuteQuery6Int64(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public long ExecuteQuery7Int64(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public long ExecuteQuery8Int64(QueryType queryType, object param0, object param1, object param2, object param3,
            object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public DataSet Execute1DataSet(object param0)
        {
            throw new NotImplementedException();
        }

        public DataSet Execute2DataSet(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public DataSet Execute3DataSet(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public DataSet Execute4DataSet(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public DataSet Execute5DataSet(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public DataSet Execute6DataSet(object param0, object param1, object param2, object param3, object param4,
            object param5)
        {
            throw new NotImplementedException();
        }

        public DataSet Execute7DataSet(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public DataSet Execute8DataSet(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteScalarDataSet(object param)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteNonQueryDataSet(object param)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteQuery1DataSet(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteQuery2DataSet(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteQuery3DataSet(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteQuery4DataSet(QueryType queryType, object param0, object param1, object param2,
            object param3)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteQuery5DataSet(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteQuery6DataSet(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteQuery7DataSet(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public DataSet ExecuteQuery8DataSet(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public DataTable Execute1DataTable(object param0)
        {
            throw new NotImplementedException();
        }

        public DataTable Execute2DataTable(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public DataTable Execute3DataTable(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public DataTable Execute4DataTable(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public DataTable Execute5DataTable(object param0, object param1, object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public DataTable Execute6DataTable(object param0, object param1, object param2, object param3, object param4,
            object param5)
        {
            throw new NotImplementedException();
        }

        public DataTable Execute7DataTable(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public DataTable Execute8DataTable(object param0, object param1, object param2, object param3, object param4,
            object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteScalarDataTable(object param)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteNonQueryDataTable(object param)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteQuery1DataTable(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteQuery2DataTable(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteQuery3DataTable(QueryType queryType, object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteQuery4DataTable(QueryType queryType, object param0, object param1, object param2,
            object param3)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteQuery5DataTable(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteQuery6DataTable(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteQuery7DataTable(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public DataTable ExecuteQuery8DataTable(QueryType queryType, object param0, object param1, object param2,
            object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Execute1IDictionary(object param0)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Execute2IDictionary(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Execute3IDictionary(object param0, object param1, object param2)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Execute4IDictionary(object param0, object param1, object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Execute5IDictionary(object param0, object param1, object param2, object param3,
            object param4)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Execute6IDictionary(object param0, object param1, object param2, object param3,
            object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Execute7IDictionary(object param0, object param1, object param2, object param3,
            object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> Execute8IDictionary(object param0, object param1, object param2, object param3,
            object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteScalarIDictionary(object param)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteNonQueryIDictionary(object param)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteQuery1IDictionary(QueryType queryType, object param0)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteQuery2IDictionary(QueryType queryType, object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteQuery3IDictionary(QueryType queryType, object param0, object param1,
            object param2)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteQuery4IDictionary(QueryType queryType, object param0, object param1,
            object param2, object param3)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteQuery5IDictionary(QueryType queryType, object param0, object param1,
            object param2, object param3, object param4)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteQuery6IDictionary(QueryType queryType, object param0, object param1,
            object param2, object param3, object param4, object param5)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteQuery7IDictionary(QueryType queryType, object param0, object param1,
            object param2, object param3, object param4, object param5, object param6)
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, object> ExecuteQuery8IDictionary(QueryType queryType, object param0, object param1,
            object param2, object param3, object param4, object param5, object param6, object param7)
        {
            throw new NotImplementedException();
        }

        public string ServiceIsAlive(string msg)
        {
            throw new NotImplementedException();
        }

        public TrsVersionResponse GetTrsVersions()
        {
            TrsVersionResponse response = new TrsVersionResponse();
            response.SetErrorMessage("Not yet implemented");
            return response;
        }

        public virtual void Dispose()
        {
            GetPropertyService = null;
            GetDBServiceFactory = null;
        }

        public DataSet QueryMetadata2DataSet(object param0, object param1)
        {
            throw new NotImplementedException();
        }

        public long QueryAttachDetachSubmision(long submissionKey, long isDetached)
        {
            throw new NotImplementedException();
        }

        public DataSet QueryGetListProcessWithAppID(string appID, string stringSubID)
        {
            throw new NotImplementedException();
        }

        public bool QueryUpdatedProcessLog(long jobID, long appID, long seqID)
        {
            throw new NotImplementedException();
        }

        public DataSet QueryProcessLogByLeafID(long appID, long subID, string leafID)
        {
            throw new NotImplementedException();
        }

        public long? GetLeafFromHRefFolderNodeTemplateId(long submissionId, string href, string folderNodeTemplateId)
        {
            throw new NotImplementedException();
        }

        public DataTable QueryTableDelegateWithParamObject(ITrsDbCommand cmd, DBParameterObject paramObject)
        {
            throw new NotImplementedException();
        }

        public object ExecuteScalarQueryDelegateWithParamObject(ITrsDbCommand cmd, DBParameterObject paramObject)
        {
            throw new NotImplementedException();
        }

        public int ExecuteNoneQueryDelegateWithParamObject(ITrsDbCommand cmd, DBParameterObject paramObject)
        {
            throw new NotImplementedException();
        }

        public long? UpdateStatusByDmsRenditionKey(long dmsRenditionKey, string status)
        {
            throw new NotImplementedException();
        }

        public DataSet GetFullOptimizedApplicationByKey(object param0, string userKey = null)
        {
            throw new NotImplementedException();
        }
    }

}
