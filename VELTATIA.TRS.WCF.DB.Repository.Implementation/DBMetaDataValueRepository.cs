/*
 * Performs create, read, update, delete and lookup operations for metadata value records by
 * passing each call to a service channel obtained from the inherited DBServiceFactory. Every
 * method follows the same steps: open a new channel, make one service call, log and rethrow any
 * exception, and dispose the channel in a finally block. The class keeps no state of its own apart
 * from its static logger, and each call opens and closes its own channel.
 */
using log4net;
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
	public class DBMetaDataValueRepository : DBBaseRepository<IDBMetaDataValueServiceFactory, IDBMetaDataValueService>, IDBMetaDataValueRepository
	{
		#region DEFINITIONS

		/// <summary>
		/// Inside a static field initializer, GetCurrentMethod returns the type's static
		/// constructor, so DeclaringType is this class and log4net names the logger after it.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); //Common logger at class level

		#endregion

		#region Methods

		public long? AddNew(VelvovoMetadatavalue param)
		{
            // Declared outside the try so that finally can reach it; it stays null if
            // CreateChannel throws, and the null check in finally depends on that.
            IDBMetaDataValueService channel = null;

            try
            {
                channel = DBServiceFactory.CreateChannel();
                // The param object is passed through without any check. Finally runs only after
                // this call has produced its value, so the channel is disposed after the result is
                // in hand.
                return channel.AddNew(param);
            }
            catch (Exception e)
            {
                // The bare throw below rethrows the same exception with its original stack trace,
                // so logging here does not hide the failure from callers.
                if (Log.IsErrorEnabled)
                    Log.Error("AddNew threw exception: ", e);
                throw;
            }    
            finally
            {
                // The explicit cast compiles whether or not the service interface declares
                // Dispose. At run time it throws InvalidCastException if the channel object does
                // not implement IDisposable. Disposal is skipped when CreateChannel failed.
                if (channel != null) { ((IDisposable)channel).Dispose(); }
            }
        }

		public long? Delete(long param)
		{
            IDBMetaDataValueService channel = null;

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

		public VelvovoMetadatavalue Find(long param)
		{
            IDBMetaDataValueService channel = null;

            try
            {
                channel = DBServiceFactory.CreateChannel();
                // The service result is returned unchanged, and this layer adds no handling for a
                // missing record.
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

		public DataSet GetForExplorer(string metadataName)
		{
            IDBMetaDataValueService channel = null;

            try
            {
                channel = DBServiceFactory.CreateChannel();
                // The repository and service names differ here: GetForExplorer is served by the
                // service's Query1DataSet, with metadataName passed unchanged.
                return channel.Query1DataSet(metadataName);
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetForExplorer threw exception: ", e);
                throw;
            }
            finally
            {
                if (channel != null) { ((IDisposable)channel).Dispose(); }
            }
        }

		public DataSet GetAllProductNames()
		{
            IDBMetaDataValueService channel = null;

            try
            {
                channel = DBServiceFactory.CreateChannel();
                return channel.GetAllProductNames();
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetAllProductNames threw exception: ", e);
                throw;
            }
            finally
            {
                if (channel != null) { ((IDisposable)channel).Dispose(); }
            }
        }

		public DataSet GetAllDrugProductNames()
		{
            IDBMetaDataValueService channel = null;

            try
            {
                channel = DBServiceFactory.CreateChannel();
                return channel.GetAllDrugProductNames();
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetAllDrugProductNames threw exception: ", e);
                throw;
            }
            finally
            {
                if (channel != null) { ((IDisposable)channel).Dispose(); }
            }
        }

		public DataSet SelectByMetadataName(string metadataName)
		{
            IDBMetaDataValueService channel = null;

            try
            {
                channel = DBServiceFactory.CreateChannel();
                // Passes the same metadataName as GetForExplorer, but to a different service
                // method. Which rows each method returns is decided by the service.
                return channel.SelectByMetadataName(metadataName);
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("SelectByMetadataName threw exception: ", e);
                throw;
            }
            finally
            {
                if (channel != null) { ((IDisposable)channel).Dispose(); }
            }
        }

		public long? Update(VelvovoMetadatavalue param)
		{
            IDBMetaDataValueService channel = null;

            try
            {
                channel = DBServiceFactory.CreateChannel();
                // The record passes through without any check, and the nullable long comes
                // straight from the service.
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

		#endregion
	}
}
