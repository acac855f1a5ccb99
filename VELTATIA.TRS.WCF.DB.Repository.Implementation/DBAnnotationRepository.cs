/*
 * Forwards annotation reads and writes to IDBAnnotationService through one short-lived channel per
 * call, obtained from the inherited DBServiceFactory. Every method runs the same sequence: it
 * opens a timer scope labelled with class and method, creates the channel, makes exactly one
 * service call, returns that result untouched and disposes the channel in finally. Exceptions are
 * logged at error level when enabled and then rethrown with their stack, so no method turns a
 * failure into an empty DataSet, null or false. Lookups take a srcDocKey, optionally narrowed by
 * owner and groupName, and the two report methods pass their filters straight through.
 */
#region

using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System.Reflection;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBAnnotationRepository : DBBaseRepository<IDBAnnotationServiceFactory, IDBAnnotationService>, IDBAnnotationRepository
    {
        #region FIELDS

        /// <summary>
        /// Built in a static initializer, where GetCurrentMethod().DeclaringType is this class, so
        /// log entries carry the repository's type name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region METHODS

        public long? AddNew(LmAnnotation param)
        {
            // Declared outside the try and set to null so the finally block can see it and can
            // tell whether CreateChannel ever returned.
            IDBAnnotationService dbContext = null;
            // The timer scope encloses the whole try/finally, so the span it covers includes
            // channel creation and disposal as well as the service call itself.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: AddNew"))
            {
                try
                {
                    // The channel lives only in this local and is never stored on the repository.
                    dbContext = DBServiceFactory.CreateChannel();
                    // The long? from the service is returned as is, and this layer gives no
                    // meaning to a null.
                    return dbContext.AddNew(param);
                }
                catch (Exception ex)
                {
                    // The IsErrorEnabled check skips building the log call when error logging is
                    // off, and the rethrow happens either way.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    // A bare throw keeps the original stack trace, whereas throw ex would restart
                    // it at this line.
                    throw;
                }
                finally
                {
                    // This runs on success and on failure, so any channel that was created is
                    // disposed before the method returns or the exception leaves.
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public LmAnnotation Find(long param)
        {
            IDBAnnotationService dbContext = null;
            // The label is a literal string, so a renamed method keeps its old label unless this
            // text is edited too.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: Find"))
            {
                try
                {
                    // Because the channel is created inside the try, a failure to create it is
                    // logged and rethrown the same way as a failed call.
                    dbContext = DBServiceFactory.CreateChannel();
                    // Whatever the service returns for the key is passed through, and there is no
                    // separate not-found handling at this layer.
                    return dbContext.Find(param);
                }
                catch (Exception ex)
                {
                    // Error(message, ex) hands the exception object to log4net with the message,
                    // so its details are logged and not only the text.
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public long? Update(LmAnnotation param)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: Update"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // Like AddNew, this sends the full LmAnnotation and returns the service's
                    // nullable long unchanged.
                    return dbContext.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The return type is long, not long? as in Update, so the value from Execute3Int64 cannot
        /// be null here.
        /// </summary>
        public long UpdateWithKey(long annotationKey, byte[] privateAnnotData, long deleted)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: UpdateWithKey"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // The argument order differs from this method's signature: the byte array and
                    // deleted go first and the key goes last. Both deleted and annotationKey are
                    // long, so swapping them would still compile and silently send the wrong
                    // values.
                    return dbContext.Execute3Int64(privateAnnotData, deleted, annotationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateWithKey threw exception: ", ex);
                    // On failure nothing is retried or rolled back here, and the caller receives
                    // the original exception.
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public long? Delete(long param)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: Delete"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // Only the key is sent, unlike DeleteDbObject in the relationship repository,
                    // which sends the whole entity.
                    return dbContext.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Only the channel is disposed here, and the returned DataSet is left to the caller.
        /// </summary>
        public DataSet GetSpecificAnnotation(long srcDocKey, string owner, string groupName)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetSpecificAnnotation"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // This is the specific form, taking the same srcDocKey and owner as
                    // GetGeneralAnnotation plus groupName, and the DataSet is returned as the
                    // service built it.
                    return dbContext.GetSpecificAnnotation(srcDocKey, owner, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificAnnotation threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public DataSet GetGeneralAnnotation(long srcDocKey, string owner)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetGeneralAnnotation"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // The general form has no groupName, and owner and srcDocKey are forwarded
                    // without any checks.
                    return dbContext.GetGeneralAnnotation(srcDocKey, owner);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGeneralAnnotation threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public DataSet GetSpecificAnnotationKey(long srcDocKey, string owner, string groupName)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetSpecificAnnotationKey"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // The key lookups take the same parameters as GetSpecificAnnotation and
                    // GetGeneralAnnotation but call separate service operations, and no keys are
                    // derived here from a full result.
                    return dbContext.GetSpecificAnnotationKey(srcDocKey, owner, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificAnnotationKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public DataSet GetGeneralAnnotationKey(long srcDocKey, string owner)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetGeneralAnnotationKey"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // Counterpart of GetSpecificAnnotationKey without groupName.
                    return dbContext.GetGeneralAnnotationKey(srcDocKey, owner);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGeneralAnnotationKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public DataSet GetSpecificUsers(long srcDocKey, string groupName)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetSpecificUsers"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // User lookups send no owner, only srcDocKey plus groupName in the specific
                    // form.
                    return dbContext.GetSpecificUsers(srcDocKey, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificUsers threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Only srcDocKey is sent.
        /// </summary>
        public DataSet GetGeneralUsers(long srcDocKey)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetGeneralUsers"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    return dbContext.GetGeneralUsers(srcDocKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGeneralUsers threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public DataSet GetSpecificAnnotationCount(long srcDocKey, string groupName)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetSpecificAnnotationCount"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // The count comes back as a DataSet, not a number, so callers must read the
                    // value out of its table.
                    return dbContext.GetSpecificAnnotationCount(srcDocKey, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificAnnotationCount threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public DataSet GetGeneralAnnotationCount(long srcDocKey)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetGeneralAnnotationCount"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // The general count sends only srcDocKey and has the same DataSet return as
                    // the specific count.
                    return dbContext.GetGeneralAnnotationCount(srcDocKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGeneralAnnotationCount threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public bool ExistMigratedSpecificAnnotation(long srcDocKey, string groupName)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: ExistMigratedSpecificAnnotation"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // Because any service failure is rethrown, false only ever means the service
                    // answered false, never that the call failed.
                    return dbContext.ExistMigratedSpecificAnnotation(srcDocKey, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ExistMigratedSpecificAnnotation threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public bool ExistMigratedGeneralAnnotation(long srcDocKey)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: ExistMigratedGeneralAnnotation"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // Same rule as ExistMigratedSpecificAnnotation: errors propagate and are never
                    // turned into false.
                    return dbContext.ExistMigratedGeneralAnnotation(srcDocKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ExistMigratedGeneralAnnotation threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public DataSet GetPublicGeneralUsers(long srcDocKey)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetPublicGeneralUsers"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // The public user lookups take the same arguments as GetGeneralUsers and
                    // GetSpecificUsers but call distinct service operations.
                    return dbContext.GetPublicGeneralUsers(srcDocKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPublicGeneralUsers threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Differs from GetSpecificUsers only in the service operation it calls.
        /// </summary>
        public DataSet GetPublicSpecificUsers(long srcDocKey, string groupName)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetPublicSpecificUsers"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    return dbContext.GetPublicSpecificUsers(srcDocKey, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPublicSpecificUsers threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public DataTable GetEctdVirtualAnnotationForReport(string sourceApplication, string sourceSequence,
                                                           string destApplication, string destSequence,
                                                           string title, string file, DateTime sourceStartDate,
                                                           DateTime sourceEndDate, DateTime destStartDate,
                                                           DateTime destEndDate)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetEctdVirtualAnnotationForReport"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // The ten arguments are forwarded positionally in declaration order. Six are
                    // strings and four are DateTime, so a transposition within either group still
                    // compiles. No range checks are made, so a start date later than its end date
                    // is passed on unchanged.
                    return dbContext.GetEctdVirtualAnnotationForReport(sourceApplication, sourceSequence,
                                                                       destApplication, destSequence, title, file,
                                                                       sourceStartDate, sourceEndDate, destStartDate,
                                                                       destEndDate);
                }
                catch (Exception ex)
                {
                    // Only the method name is logged, not the filter values that were sent.
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdVirtualAnnotationForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public DataTable GetPubVirtualAnnotationForReport(string publication, string volume, string title,
                                                          string file, DateTime sourceStartDate, DateTime sourceEndDate,
                                                          DateTime destStartDate, DateTime destEndDate)
        {
            IDBAnnotationService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRepository function: GetPubVirtualAnnotationForReport"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();
                    // The eight arguments are forwarded in declaration order with no validation,
                    // and like GetEctdVirtualAnnotationForReport this returns a DataTable rather
                    // than the DataSet used by the lookups.
                    return dbContext.GetPubVirtualAnnotationForReport(publication, volume, title, file, sourceStartDate,
                                                                      sourceEndDate, destStartDate, destEndDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPubVirtualAnnotationForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        #endregion
    }
}
