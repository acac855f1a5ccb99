/*
 * Forwards EctdTemplate operations to an IDBEctdTemplateService over a channel created by the
 * DBServiceFactory that the base repository supplies, with a fresh channel for each method call.
 * Every method follows the same sequence: open a timer scope, create a channel, make one service
 * call, log any exception at error level and rethrow it, then dispose the channel in finally. Most
 * methods return the service result unchanged. Two reshape raw query results into strings:
 * GetRegionalNamebyApplicationId reads the first cell of a table, and
 * GetRegionalTemplateTypeUsingByApplication reads the "Type" entry of a dictionary.
 */
using System.Data;
using System.Linq;
using System.Reflection;
using System;
using Microsoft.Practices.Unity;
using VELTATIA.TRS.Common.Configuration;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBEctdTemplateRepository : DBBaseRepository<IDBEctdTemplateServiceFactory, IDBEctdTemplateService>, IDBEctdTemplateRepository
    {

        /// <summary>
        /// One logger for the class, named after the declaring type that reflection finds when the
        /// static field is initialised; every method checks IsErrorEnabled on it before logging.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(EctdTemplate param)
        {
            // The timer scope opens before the channel exists and is disposed last, so it covers
            // channel creation, the service call, the channel's disposal and any rethrown
            // exception; the string identifies this class and method.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: AddNew"))
            {
                // Declared outside try and set to null so that finally can see it; if
                // CreateChannel throws, it stays null and the ?. skips Dispose.
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // The nullable long from the service is returned untouched; this layer does
                    // not decide what a null or a value means.
                    return channel.AddNew(param);
                }
                catch (Exception ex)
                {
					// The exception is logged only when error logging is on, then rethrown with
					// throw; so callers keep the original stack trace rather than getting a new
					// one.
					if (Log.IsErrorEnabled)						Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Runs on success and on failure alike, so each call releases the channel it
                    // created; the next call creates its own.
                    channel?.Dispose();
                }
            }
        }

        /// <summary>
        /// Same pattern as AddNew; the key is forwarded without any range check, so zero or
        /// negative keys reach the service as given.
        /// </summary>
        public long? Delete(long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: Delete"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Delete(param);
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("Delete threw exception: ", ex);					throw;				}				finally				{					channel?.Dispose();				}			}		}

        /// <summary>
        /// The key passes straight through; a missing record yields whatever the service returns,
        /// and that result is not checked here.
        /// </summary>
        public EctdTemplate Find(long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: Find"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Find(param);
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("Find threw exception: ", ex);					throw;				}				finally				{					channel?.Dispose();				}			}		}

        public string GetRegionalNamebyApplicationId(long applicationId)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: GetRegionalNamebyApplicationId"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // Takes the first column of the first row. A null table (through ?.) or a
                    // table with no rows leaves DataType null. For rows ("abc") and ("xyz") the
                    // value is "abc".
                    object DataType = channel.Query1DataTable(applicationId)?.Rows.Cast<DataRow>().Select(t => t[0]).FirstOrDefault();
                    // Null becomes string.Empty. A database null in the cell arrives as
                    // DBNull.Value, which is not null, and its ToString also gives an empty
                    // string, so this method never returns null.
                    return DataType == null ? string.Empty : DataType.ToString();
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("GetRegionalNamebyApplicationId threw exception: ", ex);					throw;				}				finally				{					channel?.Dispose();				}			}		}

        /// <summary>
        /// Looks up by submission key rather than by template key; apart from that it follows the
        /// same pass-through pattern as Find.
        /// </summary>
        public EctdTemplate GetRegionTemplateForSubmission(long submissionKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: GetRegionTemplateForSubmission"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetRegionTemplateForSubmission(submissionKey);
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("GetRegionTemplateForSubmission threw exception: ", ex);				throw;				}				finally				{					channel?.Dispose();				}			}		}

        /// <summary>
        /// The service's DataSet is returned as is; no filtering or paging is applied in this
        /// layer.
        /// </summary>
        public DataSet RetrieveAll()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: RetrieveAll"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.RetrieveAll();
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("RetrieveAll threw exception: ", ex);					throw;				}				finally				{					channel?.Dispose();				}			}		}

        public long? Update(EctdTemplate param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: Update"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Update(param);
                }
                catch (Exception ex)
                {
					if (Log.IsErrorEnabled)						Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    channel?.Dispose();
                }
            }
        }

        /// <summary>
        /// applicationName is forwarded unchanged, including null or empty values; there is no
        /// validation here.
        /// </summary>
        public DataTable GetTemplateType(string applicationName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: GetTemplateType"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetTemplateType(applicationName);
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("GetTemplateType threw exception: ", ex);						throw;				}				finally				{					channel?.Dispose();				}			}		}

        /// <summary>
        /// Takes no arguments, so the service alone decides which templates the DataSet contains.
        /// </summary>
        public DataSet GetRelatedSubmissionTemplates()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: GetRelatedSubmissionTemplates"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetRelatedSubmissionTemplates();
                }
                catch (Exception ex)
                {
					if (Log.IsErrorEnabled)						Log.Error("GetRelatedSubmissionTemplates threw exception: ", ex);					throw;				}				finally				{					channel?.Dispose();				}			}		}

        /// <summary>
        /// Unlike GetRegionalNamebyApplicationId, this reads a dictionary from the service rather
        /// than a table.
        /// </summary>
        public string GetRegionalTemplateTypeUsingByApplication(long applicationId)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: GetRegionalTemplateTypeUsingByApplication"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    var result = channel.Query1IDictionary(applicationId);

                    // A null or empty dictionary falls through to string.Empty.
                    if (result != null && result.Any())
                    {
                        // A dictionary without a "Type" key also ends at string.Empty.
                        if(result.TryGetValue("Type", out object value))
                        {
                            // The as cast yields null when the stored value is null or not a
                            // string, so this path can return null, unlike the fallback below. For
                            // example, {"Type": "abc"} gives "abc" and {"Type": 5} gives null.
                            return value as string;
                        }
                    }
                    return string.Empty;
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("GetRegionalTemplateTypeUsingByApplication threw exception: ", ex);					throw;				}				finally				{					channel?.Dispose();				}			}		}

        /// <summary>
        /// Both the submission key and the category go to the service in one call, without being
        /// checked here.
        /// </summary>
        public DataTable GetTemplateInfo(long submissionKey, string category)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdTemplateRepository function: GetTemplateInfo"))
            {
                IDBEctdTemplateService channel = null;
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetTemplateInfo(submissionKey, category);
                }
                catch (Exception ex)
                {					if (Log.IsErrorEnabled)						Log.Error("GetTemplateInfo threw exception: ", ex);						throw;				}				finally				{					channel?.Dispose();				}			}		}
    }
}
