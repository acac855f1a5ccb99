/*
 * Adds, deletes, finds, updates, retrieves all, and looks up by mapping key for missing-data
 * records, passing each call to a service channel from the inherited DBServiceFactory. Each method
 * wraps its work in a LogTimerFactory database timer scope. Inside that scope it opens a new
 * channel, makes one service call, logs and rethrows any exception, and disposes the channel in
 * finally. The class holds no state of its own besides its static logger, so the calls are
 * independent of one another.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
	public class DBMissingDataRepository : DBBaseRepository<IDBMissingDataServiceFactory, IDBMissingDataService>, IDBMissingDataRepository
	{
		#region DEFINITIONS

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); //Common logger at class level

		#endregion

		#region Methods

		public long? AddNew(VelvovoMissingdata param)
		{
			// The timer object is disposed when this block is left, whether by return or by the
			// rethrown exception. Because the inner finally runs first, channel disposal falls
			// inside the timed span. The label is typed by hand and must be changed if the class
			// or method is renamed.
			using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMissingDataRepository function: AddNew"))
			{
                IDBMissingDataService channel = null;

                try
                {
                    // Channel creation sits inside the try, so a failure to create the channel is
                    // logged and rethrown in the same way as a failed service call.
                    channel = DBServiceFactory.CreateChannel();
                    return channel.AddNew(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    throw;
                }
                finally
                {
                    // Disposes only a channel that was actually created. The cast throws
                    // InvalidCastException if the channel object does not implement IDisposable.
                    if (channel != null) { ((IDisposable)channel).Dispose(); }
                }
            }
		}

		public long? Delete(long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMissingDataRepository function: Delete"))
			{
                IDBMissingDataService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Delete(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null) { ((IDisposable)channel).Dispose(); }
                }
            }
		}

		public VelvovoMissingdata Find(long param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMissingDataRepository function: Find"))
			{
                IDBMissingDataService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // The record from the service is returned unchanged, and this layer adds no
                    // handling for a missing record.
                    return channel.Find(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null) { ((IDisposable)channel).Dispose(); }
                }
            }
		}

		public DataSet GetMissingDatasByMappingKey(long mappingKey)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMissingDataRepository function: GetMissingDatasByMappingKey"))
			{
                IDBMissingDataService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // The mapping key is passed to the service's Query1DataSet; the repository
                    // method name does not match the service method name.
                    return channel.Query1DataSet(mappingKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMissingDatasByMappingKey threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null) { ((IDisposable)channel).Dispose(); }
                }
            }
		}

		public DataSet RetrieveAll()
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMissingDataRepository function: RetrieveAll"))
			{
                IDBMissingDataService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // Takes no filter, and this layer applies no paging; whatever the service
                    // returns is passed back as one DataSet.
                    return channel.RetrieveAll();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("RetrieveAll threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null) { ((IDisposable)channel).Dispose(); }
                }
            }
		}

		public long? Update(VelvovoMissingdata param)
		{
			using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMissingDataRepository function: Update"))
			{
                IDBMissingDataService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // Works the same way as AddNew: the record goes through without any check, and
                    // the nullable long result is returned as the service gives it.
                    return channel.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null) { ((IDisposable)channel).Dispose(); }
                }
            }
		}

		#endregion
	}
}
