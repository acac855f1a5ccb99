/*
 * Wraps each database operation on applications in one pattern. It opens a channel to the
 * application database service through the factory inherited from the base repository, forwards
 * the arguments unchanged and returns the service's result. The one exception is a method that
 * wraps a single returned table in a new DataSet. Every call is timed by a database run timer
 * labelled with the class and method name, and any exception is logged at error level and
 * rethrown, so callers see the original failure. Each channel lives for one call only and is
 * disposed in a finally block, so methods share no channel state, and the last method also forces
 * a full garbage collection after each call.
 */
#region Using...

using System;
using System.Data;
using System.Reflection;


using VELTATIA.TRS.Common.Data.Domain;

using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;

using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Implements the repository interface on top of the generic base repository, which is closed
    /// over the application service factory and service contracts. The inherited DBServiceFactory
    /// member is the only source of channels below, and the class keeps no state of its own besides
    /// the logger.
    /// </summary>
    public class DBApplicationRepository : DBBaseRepository<IDBApplicationServiceFactory, IDBApplicationService>, IDBApplicationRepository
    {
        /// <summary>
        /// One logger is shared by all instances. Reflection on the running static initializer
        /// yields this class as the declaring type, so entries are filed under its name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region IDBApplicationRepository Members

        /// <summary>
        /// Inserts an application through the service and passes its nullable long result back
        /// untouched, so a null from the service reaches the caller as null.
        /// </summary>
        public Nullable<long> AddNew(EctdApplication param)
        {
            // Declared before the try so the finally block can see it. It stays null if
            // CreateChannel throws, and the null check below then skips Dispose.
            IDBApplicationService svc = null;

            // The timer's using block encloses the try/finally, so the measured time covers
            // channel creation, the remote call and channel disposal.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: AddNew"))
            {
                try
                {
                    // A channel is created for this call only, and nothing is cached between
                    // calls.
                    svc = DBServiceFactory.CreateChannel();
                    // The return value is computed before the finally block runs, so the channel
                    // is disposed only after the result has been received.
                    return svc.AddNew(param);
                }
                catch (Exception ex)
                {
                    // Checking the level first skips the Error call when error logging is off. The
                    // exception object is passed along so its stack trace is written too.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    // A bare throw rethrows the same exception with its original stack trace, so
                    // errors are never swallowed here and callers must handle service failures
                    // themselves.
                    throw;
                }
                finally
                {
                    // Runs on success and failure alike. If channel creation failed, there is no
                    // channel to close.
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads one application by its numeric key and returns whatever object the service
        /// produces, including null if the service returns none.
        /// </summary>
        public EctdApplication Find(long param)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: Find"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the changed application to the service and forwards the nullable long result
        /// exactly as the service gives it.
        /// </summary>
        public Nullable<long> Update(EctdApplication param)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: Update"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the application with the given key through the service and returns the service's
        /// nullable long result unchanged.
        /// </summary>
        public Nullable<long> Delete(long param)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: Delete"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's DataSet of all applications as is, with no filtering or copying
        /// done here.
        /// </summary>
        public DataSet GetAllApplications()
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetAllApplications"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetAllApplications();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllApplications threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards to the service's Query2DataSet with the key and the combined flag in that
        /// order. What the flag changes is decided by the service.
        /// </summary>
        public DataSet GetApplication(long applicationKey, bool isCombined)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetApplication"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    // The argument order must match Query2DataSet's parameters: key first, flag
                    // second.
                    return svc.Query2DataSet(applicationKey, isCombined);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }


        /// <summary>
        /// Accepts an untyped argument and hands it to the service without checks, so any type
        /// validation happens on the service side.
        /// </summary>
        public EctdApplication GetEctdApplicationObject(object param)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetEctdApplicationObject"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetEctdApplicationObject(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdApplicationObject threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes the list of strings through to the service and returns its list of application
        /// objects. An empty or null list is forwarded as is.
        /// </summary>
        public System.Collections.Generic.List<EctdApplication> GetEctdApplicationObjectList(System.Collections.Generic.List<string> arr)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetEctdApplicationObjectList"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetEctdApplicationObjectList(arr);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdApplicationObjectList threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }


        /// <summary>
        /// Maps to the long overload of Execute1DataSet, while GetFullApplicationByName uses the
        /// string overload. Here the channel variable is declared inside the timer block, which
        /// does not change when it is created or disposed.
        /// </summary>
        public DataSet GetFullApplicationByKey(long applicationKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetFullApplicationByKey"))
            {
                IDBApplicationService svc = null;

                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    // Because the key is a long, overload resolution picks the long version of
                    // Execute1DataSet.
                    return svc.Execute1DataSet(applicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetFullApplicationByKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }


        /// <summary>
        /// Calls Execute2DataSet with the application key and the array of submission keys. The
        /// array is sent as given, even if it is null or empty.
        /// </summary>
        public DataSet GetApplicationByKey(long applicationKey, long[] submissionList)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetApplicationByKey"))
            {
                IDBApplicationService svc = null;

                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.Execute2DataSet(applicationKey, submissionList);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationByKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Name-based counterpart of GetFullApplicationByKey. The string argument selects the
        /// string overload of Execute1DataSet.
        /// </summary>
        public DataSet GetFullApplicationByName(string applicationName)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetFullApplicationByName"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.Execute1DataSet(applicationName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetFullApplicationByName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike the other methods, the service returns a single DataTable here. It is placed into
        /// a new DataSet so the method keeps the DataSet return type.
        /// </summary>
        public DataSet GetAllUs33ApplicationInTermOfApplicationContainingFiles(string applicationContainingFilesMetaDataName, long templateKey)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetAllUs33ApplicationInTermOfApplicationContainingFiles"))
            {
                try
                {
                    // Created before the channel. If the service call fails, this empty DataSet is
                    // simply dropped when the exception is rethrown.
                    var dSet = new DataSet();
                    svc = DBServiceFactory.CreateChannel();
                    // DataTableCollection.Add throws ArgumentNullException for a null table and
                    // ArgumentException if the table already belongs to a DataSet. Either way, the
                    // catch below logs the exception and rethrows it.
                    dSet.Tables.Add(svc.Query2DataTable(applicationContainingFilesMetaDataName, templateKey));
                    return dSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllUs33ApplicationInTermOfApplicationContainingFiles threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards the all-columns flag to Query1DataSet and returns its DataSet unchanged.
        /// </summary>
        public DataSet GetEctdApplicationTree(bool bAllColumn)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetEctdApplicationTree"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.Query1DataSet(bAllColumn);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdApplicationTree threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the metadata name and value to the service in that order and returns the service's
        /// DataSet of matches.
        /// </summary>
        public DataSet GetApplicationKeyByMetaData(string metaDataName, string metaDataValue)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetApplicationKeyByMetaData"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetApplicationKeyByMetaData(metaDataName, metaDataValue);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationKeyByMetaData threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Like GetApplicationKeyByMetaData, but only the metadata value is passed to the service.
        /// </summary>
        public DataSet GetApplicationKeyBySubmissionTypeMetaData(string metaDataValue)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetApplicationKeyBySubmissionTypeMetaData"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetApplicationKeyBySubmissionTypeMetaData(metaDataValue);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationKeyBySubmissionTypeMetaData threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes no input and returns the service's region mapping DataSet unchanged.
        /// </summary>
        public DataSet GetApplicationRegionMappingTable()
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetApplicationRegionMappingTable"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetApplicationRegionMappingTable();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationRegionMappingTable threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps to Query1DataTable with the region string, so this method returns a DataTable
        /// rather than a DataSet.
        /// </summary>
        public DataTable GetApplicationByRegional(string regional)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetApplicationByRegional"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.Query1DataTable(regional);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationByRegional threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes the users string to the service as one value. Any splitting or parsing of it is
        /// left to the service.
        /// </summary>
        public DataTable GetGrantedApplications(string users)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetGrantedApplications"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetGrantedApplications(users);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGrantedApplications threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps to Query1Bool with the name and returns true or false straight from the service. A
        /// failure is rethrown, not turned into false.
        /// </summary>
        public bool IsApplicationExist(string applicationName)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: IsApplicationExist"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.Query1Bool(applicationName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsApplicationExist threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Two-argument overload that forwards the custom-fields flag and the region list to the
        /// matching service overload.
        /// </summary>
        public DataSet GetEctdApplicationTreeByRegional(bool haveCustomFields, System.Collections.Generic.List<string> listRegion)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetEctdApplicationTreeByRegional"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetEctdApplicationTreeByRegional(haveCustomFields, listRegion);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdApplicationTreeByRegional threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }



        /// <summary>
        /// Three-argument overload that adds the deleted-application flag. It uses the same timer
        /// label and error text as the two-argument overload, so their log entries look alike.
        /// </summary>
        public DataSet GetEctdApplicationTreeByRegional(bool haveCustomFields, System.Collections.Generic.List<string> listRegion,  bool includeDeletedApp)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetEctdApplicationTreeByRegional"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetEctdApplicationTreeByRegional(haveCustomFields, listRegion, includeDeletedApp);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdApplicationTreeByRegional threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes an untyped application argument and forwards it unchanged. Any type checking is
        /// left to the service.
        /// </summary>
        public DataSet GetApplicationInfo(object application)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetApplicationInfo"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetApplicationInfo(application);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationInfo threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// Resolves the application that owns the given submission key through the service and
        /// returns the object it gives back.
        /// </summary>
        public EctdApplication GetApplicationBySubmissionKey(long submissionKey)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetApplicationBySubmissionKey"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetApplicationBySubmissionKey(submissionKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationBySubmissionKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards the key to the service method with the same spelling and returns its DataSet.
        /// </summary>
        public DataSet GetInforApplcationByKey(long applicationKey)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetInforApplcationByKey"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetInforApplcationByKey(applicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetInforApplcationByKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }

            }
        }

        /// <summary>
        /// The optional user key defaults to null and is still passed along when omitted, after the
        /// include-parent flag and the application key.
        /// </summary>
        public DataSet GetApplicationIncrementallyByKey(bool includeParent, long applicationKey, string userkey = null)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetApplicationIncrementallyByKey"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetApplicationIncrementallyByKey(includeParent, applicationKey, userkey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationIncrementallyByKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }

            }
        }

        /// <summary>
        /// Name-based lookup forwarded to the service. GetSimpleApplicationByKey is the key-based
        /// form.
        /// </summary>
        public DataSet GetSimpleApplicationByName(string applicationName)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetSimpleApplicationByName"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetSimpleApplicationByName(applicationName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSimpleApplicationByName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }

            }
        }

        /// <summary>
        /// Key-based lookup forwarded to the service as is.
        /// </summary>
        public DataSet GetSimpleApplicationByKey(long applicationKey)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetSimpleApplicationByKey"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetSimpleApplicationByKey(applicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSimpleApplicationByKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }

            }
        }

        /// <summary>
        /// Same shape as GetSimpleApplicationByKey, but calls the service variant named for
        /// including deleted applications.
        /// </summary>
        public DataSet GetSimpleApplicationIncludeDeletedAppByKey(long applicationKey)
        {
            IDBApplicationService svc = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetSimpleApplicationIncludeDeletedAppByKey"))
            {
                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetSimpleApplicationIncludeDeletedAppByKey(applicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSimpleApplicationIncludeDeletedAppByKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (svc != null)
                        svc.Dispose();
                }

            }
        }

        /// <summary>
        /// Forwards the key and the optional user key to the service. Its finally block then forces
        /// a full garbage collection after every call, whether or not the call failed.
        /// </summary>
        public DataSet GetFullOptimizedApplicationByKey(long applicationKey, string userKey = null)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBApplicationRepository function: GetFullOptimizedApplicationByKey"))
            {
                IDBApplicationService svc = null;

                try
                {
                    svc = DBServiceFactory.CreateChannel();
                    return svc.GetFullOptimizedApplicationByKey(applicationKey, userKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetFullOptimizedApplicationByKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Disposal comes first, so the garbage collection below runs after the channel
                    // is closed.
                    if (svc != null)
                        svc.Dispose();

                    // DBApplicationRepository gets instantiated once when the application starts. This causes a lot of unmanaged memory to get allocated
                    // by the DataSet object (for cleaning up Data Table objects inside DataSet).
                    // But garbage collector never cleans it because DBApplicationRepository never exits due to being singleton repository.
                    // So here we are explicitly calling garbage collector.
                    GC.Collect();
                    // Blocks until the finalizers of objects found unreachable by the first
                    // collection have run.
                    GC.WaitForPendingFinalizers();
                    // The second collection reclaims objects whose finalizers just ran. The
                    // DataSet being returned is still referenced as the return value, so it
                    // survives.
                    GC.Collect();
                }
            }
        }
    }
}
