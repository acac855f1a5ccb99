using System;
using System.Collections.Generic;
using System.Data;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using System.Collections;
    using System.Reflection;
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.Logging.Timer;
    using VELTATIA.TRS.WCF.DB.Contract;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;
    using log4net;

    /// <summary>
    /// Every method follows one pattern: it opens a new channel for the call, times the call, logs
    /// and rethrows any failure, and closes the channel in finally. No channel is kept between
    /// calls, so a failed call leaves nothing behind for the next one.
    /// </summary>
    public class DBJobQueueRepository : DBBaseRepository<IDBJobQueueServiceFactory, IDBJobQueueService>, IDBJobQueueRepository
    {
        /// <summary>
        /// The logger is named after this class, so timer and error entries can be told apart from
        /// those of other repositories.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(VelvovoJobqueue param)
        {
            // Declared outside the try so finally can close it. It stays null when CreateChannel
            // throws.
            IDBJobQueueService DBService = null;
            // The timer's using block encloses the whole try, so the time it measures includes
            // creating the channel, the call, any failure and the channel close in finally.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: AddNew"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    // Returning from inside try still runs finally. The channel is closed after
                    // the result comes back and before the timer stops.
                    return DBService.AddNew(param);
                }
                catch (Exception ex)
                {
                    // The IsErrorEnabled check skips building the log entry when error logging is
                    // off. The exception is rethrown either way.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    // A bare throw keeps the original stack trace, so callers see the exception
                    // itself, not a wrapped one.
                    throw;
                }
                finally
                {
                    // Null only when CreateChannel itself threw; then there is no channel to
                    // close.
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }
        public long? Update(VelvovoJobqueue param)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: Update"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns the service's long? unchanged; nothing is checked here.
        /// </summary>
        public long? Delete(Int64 param)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: Delete"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }
        /// <summary>
        /// Claims a job for a server through the generic UpdateObject call. The result is true only
        /// when the service reports exactly 1, so a caller can tell the claim did not take.
        /// </summary>
        public bool Dequeue(Int64 jobKey, string server)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: Dequeue"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    // The keys "JobKey" and "ServerName" reach the service exactly as written.
                    // Renaming either one changes what the service receives.
                    var parameter = new Dictionary<string, object>
                    {
                        {"JobKey", jobKey},
                        { "ServerName", server}
                    };

                    // Only exactly 1 counts as success. For example, a result of 0 and a result of
                    // 2 both give false.
                    return DBService.UpdateObject(parameter) == 1;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Dequeue threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// Backed by the service operation Query3DataSet. The names differ, so search for the
        /// service name when tracing the query.
        /// </summary>
        public DataSet DirtyJobs(IEnumerable<long> types, long status, string serverName)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: DirtyJobs"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.Query3DataSet(types, status, serverName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DirtyJobs threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns whatever the service returns. A missing job is not turned into an exception or a
        /// default here.
        /// </summary>
        public VelvovoJobqueue Find(Int64 param)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: Find"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// Backed by Query2DataSet. Both sequences are passed as given, without being enumerated or
        /// checked here.
        /// </summary>
        public DataSet GetJobs(IEnumerable<long> types, IEnumerable<long> statuses)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetJobs"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.Query2DataSet(types, statuses);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetJobs threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// The DateTime is passed unchanged, including its Kind. No conversion to local or UTC time
        /// happens here.
        /// </summary>
        public DataTable GetJobsbyCreationDate(DateTime creationdate)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetJobsbyCreationDate"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.GetJobsbyCreationDate(creationdate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetJobsbyCreationDate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// Both arguments reach the service as given. A null or empty itemName is not checked here.
        /// </summary>
        public DataSet GetJobsbyTypeandName(long jobType, string itemName)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetJobsbyTypeandName"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.GetJobsbyTypeandName(jobType, itemName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetJobsbyTypeandName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        public DataSet RetrieveAll()
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: RetrieveAll"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.RetrieveAll();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("RetrieveAll threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// Backed by Query4DataSet. The arguments keep the order application, sequence, startDate,
        /// endDate, and nothing here checks that startDate comes before endDate.
        /// </summary>
        public DataSet GetProcessingHistory(string application, string sequence, DateTime startDate, DateTime endDate)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetProcessingHistory"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.Query4DataSet(application, sequence, startDate, endDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetProcessingHistory threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// Backed by Query1DataTable.
        /// </summary>
        public DataTable GetSuccessCompiledSubmissions(string application)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetSuccessCompiledSubmissions"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.Query1DataTable(application);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetSuccessCompiledSubmissions threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// jobKey is passed unchanged, and the result is the service's DataSet as returned.
        /// </summary>
        public DataSet GetPublicationInQueueInfo(long jobKey)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetPublicationInQueueInfo"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.GetPublicationInQueueInfo(jobKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPublicationInQueueInfo threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes non-generic IList, unlike the IEnumerable&lt;long&gt; parameters of GetJobs. The
        /// element types are not checked here.
        /// </summary>
        public DataSet GetJobsByTypeAndStatus(IList types, IList statuses)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetJobsByTypeAndStatus"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();

                    return DBService.GetJobsByTypeAndStatus(types, statuses);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetJobsByTypeAndStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// day and invalidJobTypes reach the service as given. Nothing here checks for a zero or
        /// negative day or a null list.
        /// </summary>
        public DataTable GetTimeProcessJobQueueWidgetByJobType(int day, List<int> invalidJobTypes)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetTimeProcessJobQueueWidgetByJobType"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();
                    return DBService.GetTimeProcessJobQueueWidgetByJobType(day, invalidJobTypes);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTimeProcessJobQueueWidgetByJobType threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// day is passed unchecked, as in the other widget queries.
        /// </summary>
        public DataTable GetTimeProcessJobQueueWidgetByRegion(int day)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetTimeProcessJobQueueWidgetByRegion"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();
                    return DBService.GetTimeProcessJobQueueWidgetByRegion(day);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTimeProcessJobQueueWidgetByRegion threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// day is passed unchecked; the range it covers is decided by the service.
        /// </summary>
        public DataTable GetDossiersProcessedByRegion(int day)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetDossiersProcessedByRegion"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();
                    return DBService.GetDossiersProcessedByRegion(day);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetDossiersProcessedByRegion threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// day is passed unchecked; any ranking or limit is applied by the service.
        /// </summary>
        public DataTable GetTopApplicationTypesThatTakeLongTime(int day)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetTopApplicationTypesThatTakeLongTime"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();
                    return DBService.GetTopApplicationTypesThatTakeLongTime(day);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTopApplicationTypesThatTakeLongTime threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// day is passed unchecked to the service.
        /// </summary>
        public DataTable GetAutomationJobWidget(int day)
        {
            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetAutomationJobWidget"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();
                    return DBService.GetAutomationJobWidget(day);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAutomationJobWidget threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }

        /// <summary>
        /// userName and invalidJobTypes reach the service as given. A null or empty value is not
        /// checked here.
        /// </summary>
        public DataTable GetMyJobQueueWidget(string userName, List<int> invalidJobTypes)
        {

            IDBJobQueueService DBService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBJobQueueRepository function: GetMyJobQueueWidget"))
            {
                try
                {
                    DBService = this.DBServiceFactory.CreateChannel();
                    return DBService.GetMyJobQueueWidget(userName, invalidJobTypes);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMyJobQueueWidget threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (DBService != null)
                        DBService.Dispose();
                }
            }
        }
    }
}
