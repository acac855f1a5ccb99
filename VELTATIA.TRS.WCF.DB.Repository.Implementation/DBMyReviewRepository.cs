/*
 * Reads and writes review records by passing each call to a service channel from the inherited
 * DBServiceFactory. It offers add, delete, find and update on single records, plus three queries
 * keyed by user id that return DataSets or a DataTable. Every method runs inside a LogTimerFactory
 * database timer scope, opens a new channel, makes one service call, logs and rethrows any
 * exception, and disposes the channel in finally. Channels are disposed by calling Dispose
 * directly on the service interface. The class keeps no state besides its static logger, so the
 * calls need no particular order.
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
	public class DBMyReviewRepository : DBBaseRepository<IDBMyReviewServiceFactory, IDBMyReviewService>, IDBMyReviewRepository
	{
		#region DEFINITIONS

		/// <summary>
		/// There is one logger per class, shared by all instances and passed to every timer scope
		/// below.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); //Common logger at class level

		#endregion

		#region Methods

		public long? AddNew(VelvovoMyreview param)
		{
            // The timer scope encloses channel creation, the service call, logging and disposal.
            // Its label is typed by hand and must be updated if the class or method is renamed.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMyReviewRepository function: AddNew"))
            {
                // Stays null if CreateChannel throws, which is the case the null check in finally
                // tests for.
                IDBMyReviewService channel = null;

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
                    // Dispose is called without a cast, so the service interface exposes it. The
                    // null check skips disposal when no channel was created.
                    if (channel != null) { channel.Dispose(); }
                }
            }
		}

		public long? Delete(long param)
		{
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMyReviewRepository function: Delete"))
            {
                IDBMyReviewService channel = null;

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
                    if (channel != null) { channel.Dispose(); }
                }
            }
		}

		public VelvovoMyreview Find(long param)
		{
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMyReviewRepository function: Find"))
            {
                IDBMyReviewService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // The service result is returned unchanged, and this layer adds no handling
                    // for a missing record.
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
                    if (channel != null) { channel.Dispose(); }
                }
            }
		}

		public DataSet GetEctdReviews(long userId)
		{
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMyReviewRepository function: GetEctdReviews"))
            {
                IDBMyReviewService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // The userId goes to the service unchanged; nothing here checks that it is
                    // positive or that it refers to an existing user.
                    return channel.GetEctdReviews(userId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdReviews threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null) { channel.Dispose(); }
                }
            }
		}

		public DataSet GetPubReviews(long userId)
		{
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMyReviewRepository function: GetPubReviews"))
            {
                IDBMyReviewService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // Follows the same per-user pattern as GetEctdReviews, but runs a different
                    // service query.
                    return channel.GetPubReviews(userId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPubReviews threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null) { channel.Dispose(); }
                }
            }
		}
		/// <summary>
		/// Works the same way as AddNew: the record passes through without any check, and the
		/// nullable long comes straight from the service.
		/// </summary>
		public long? Update(VelvovoMyreview param)
		{
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMyReviewRepository function: Update"))
            {
                IDBMyReviewService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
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
                    if (channel != null) { channel.Dispose(); }
                }
            }
		}


        /// <summary>
        /// Returns a DataTable rather than the DataSet used by the other per-user queries, matching
        /// the return type of the service call below.
        /// </summary>
        public DataTable GetWidgetMyReviewData(long userId)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBMyReviewRepository function: GetWidgetMyReviewData"))
            {
                IDBMyReviewService channel = null;

                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetWidgetMyReviewData(userId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetWidgetMyReviewData threw exception: ", e);
                    throw;
                }
                finally
                {
                    // As in the other methods, disposal here runs before the timer scope closes.
                    if (channel != null) { channel.Dispose(); }
                }
            }

        }
        #endregion
    }
}
