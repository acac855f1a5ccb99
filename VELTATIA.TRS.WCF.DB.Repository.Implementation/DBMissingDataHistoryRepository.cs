/*
 * Records missing-data history entries with a single AddNew call. The call goes to a channel
 * opened from the inherited factory for that one call, and the channel is disposed in finally. Any
 * exception is logged and rethrown.
 */
using System;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
	public class DBMissingDataHistoryRepository : DBBaseRepository<IDBMissingDataHistoryServiceFactory, IDBMissingDataHistoryService>, IDBMissingDataHistoryRepository
	{
		#region DEFINITIONS

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); //Common logger at class level

		#endregion

		#region Methods

		public long? AddNew(VelvovoMissingdatahistory param)
		{
            IDBMissingDataHistoryService channel = null;

            try
            {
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
                // Dispose is called without a cast, so the service interface must expose it
                // directly. The null check skips disposal when CreateChannel threw.
                if (channel != null) { channel.Dispose(); }
            }
        }

		#endregion
	}
}
