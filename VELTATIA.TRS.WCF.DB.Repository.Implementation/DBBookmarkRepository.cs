/*
 * Exposes bookmark storage operations as a repository by forwarding each call to a remote bookmark
 * service channel. Every method follows one pattern: create a fresh channel from the factory
 * supplied through the base class, make a single service call, log and rethrow any exception, and
 * dispose the channel in a finally block. Most methods also wrap this in a timer scope tied to the
 * class logger. No state is kept between calls except the static logger, so methods can be called
 * in any order and each call pays for its own channel. Many reads and writes are sent by name
 * through generic Query*DataSet and Execute*Bool service members, where the digit matches the
 * number of arguments passed, the name included.
 */
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Data;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Binds the base repository to the bookmark service factory and service contract, which gives
    /// DBServiceFactory its type. Implements IDBBookmarkRepository purely by delegation, with no
    /// caching and no argument checks of its own.
    /// </summary>
    public class DBBookmarkRepository : DBBaseRepository<IDBBookmarkServiceFactory, IDBBookmarkService>, IDBBookmarkRepository
    {
        /// <summary>
        /// One static logger per class, named after the declaring type found by reflection. Every
        /// method writes its errors through it and hands it to each timer scope.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region IRepository<LmBookmark>
        /// <summary>
        /// Sends the bookmark entity to the service's AddNew and returns its nullable long result
        /// unchanged. A null entity is passed through as is, since nothing here checks it.
        /// </summary>
        public long? AddNew(VELTATIA.TRS.Common.Data.Domain.LmBookmark param)
        {
            // Declared outside the try and set to null so the finally block can reach it. If
            // CreateChannel throws, it stays null and the null-conditional Dispose does nothing.
            IDBBookmarkService client = null;

            // The timer scope encloses try, catch and finally, so it covers channel creation, the
            // remote call and channel disposal. It is closed on failure as well as on success.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: AddNew"))
            {
                try
                {
                    // A channel is requested for this call and disposed at its end, so the method
                    // holds no channel beyond its own call.
                    client = DBServiceFactory.CreateChannel();
                    return client.AddNew(param);
                }
                catch (Exception ex)
                {
                    // Checking IsErrorEnabled first skips the Error call when the error level is
                    // off for this logger. The exception is still rethrown either way.
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("AddNew threw exception: ", ex);
                    }

                    // A bare throw rethrows the same exception with its original stack trace, so
                    // callers see the service failure itself. The log entry is added, not a
                    // replacement.
                    throw;
                }
                finally
                {
                    // Runs on both the success and the failure path. The value returned from the
                    // try is already computed, so disposing the channel here does not change what
                    // is returned.
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Same channel lifecycle as AddNew, forwarding the modified entity to the service's Update
        /// and returning its nullable long result unchanged.
        /// </summary>
        public long? Update(VELTATIA.TRS.Common.Data.Domain.LmBookmark param)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: Update"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Update threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes by key alone, unlike DeleteDbObject below, which sends the whole entity. The
        /// nullable long result comes straight from the service.
        /// </summary>
        public long? Delete(long param)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: Delete"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Delete threw exception: ", ex);
                    }

                    // Failures reach the caller as exceptions; there is no fallback return value
                    // such as null.
                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }
        #endregion

        #region IBookmarkDBAccess
        /// <summary>
        /// Asks the service whether the given bookmark exists and returns its answer. A service
        /// failure surfaces as an exception, never as false.
        /// </summary>
        public bool IsExistBookmark(VELTATIA.TRS.Common.Data.Domain.LmBookmark param)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: IsExistBookmark"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.IsExistBookmark(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("IsExistBookmark threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Entity-based delete variant: the service receives the full bookmark object rather than
        /// only a key.
        /// </summary>
        public long? DeleteDbObject(VELTATIA.TRS.Common.Data.Domain.LmBookmark param)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: DeleteDbObject"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.DeleteDbObject(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("DeleteDbObject threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs the named query "GetBookmarkInfomation" through the two-argument query call, with
        /// the bookmark key as its only value. The string is passed as written, so renaming this
        /// method leaves the query name unchanged.
        /// </summary>
        public DataSet GetBookmarkInfomation(long bookmarkKey)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetBookmarkInfomation"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query2DataSet("GetBookmarkInfomation", bookmarkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetBookmarkInfomation threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's validity answer for one bookmark key. Nothing is cached, so each
        /// call makes a new remote round trip.
        /// </summary>
        public bool CheckIsValidBookmark(long bookmarkKey)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: CheckIsValidBookmark"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.CheckIsValidBookmark(bookmarkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("CheckIsValidBookmark threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the stored sort order for a single bookmark as a long, while the update methods
        /// below take sort orders as double.
        /// </summary>
        public long GetBookmarkSortOrder(long bookmarkKey)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetBookmarkSortOrder"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetBookmarkSortOrder(bookmarkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetBookmarkSortOrder threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes a document key, not a bookmark key, and returns the service's maximum sort order
        /// for that document.
        /// </summary>
        public long GetMaxSortOrder(long documentKey)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetMaxSortOrder"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetMaxSortOrder(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetMaxSortOrder threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses its own service member, separate from the one GetBookmarkCount calls, even though
        /// both take the same document key argument.
        /// </summary>
        public long GetBookmarkCountIncludeDeletedBookmark(long documentKey)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetBookmarkCountIncludeDeletedBookmark"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetBookmarkCountIncludeDeletedBookmark(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetBookmarkCountIncludeDeletedBookmark threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads the bookmark rows for a document through the named query "GetAllBookmarkInfo",
        /// with the same error logging and channel disposal as the other methods.
        /// </summary>
        public DataSet GetAllBookmarkInfo(long documentKey)
        {
            IDBBookmarkService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                // The first string is the query name; Query2DataSet receives it plus the document
                // key, two arguments in all.
                return client.Query2DataSet("GetAllBookmarkInfo", documentKey);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetAllBookmarkInfo threw exception: ", ex);
                }

                throw;
            }
            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// Returns the service's count for the document key as a long.
        /// </summary>
        public long GetBookmarkCount(long documentKey)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetBookmarkCount"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetBookmarkCount(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetBookmarkCount threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a DataSet, not a bool: it runs the named query with the document key and group
        /// name, and callers inspect the rows themselves.
        /// </summary>
        public DataSet GetBookmarkIsExistByGroupName(long documentKey, string bookmarkGroupname)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetBookmarkIsExistByGroupName"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query3DataSet("GetBookmarkIsExistByGroupName", documentKey, bookmarkGroupname);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetBookmarkIsExistByGroupName threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards the document key and group name to the named query "GetReconciledBookmarkInfo".
        /// Only their position reaches the service, so the parameter's spelling here has no effect
        /// on the call.
        /// </summary>
        public DataSet GetReconciledBookmarkInfo(long documentKey, string bookmarkGrounname)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetReconciledBookmarkInfo"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query3DataSet("GetReconciledBookmarkInfo", documentKey, bookmarkGrounname);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetReconciledBookmarkInfo threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's boolean for a document and group name pair. The group name is
        /// passed through without trimming or null checks.
        /// </summary>
        public bool IsExistMigratedBookmark(long documentKey, string groupname)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: IsExistMigratedBookmark"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.IsExistMigratedBookmark(documentKey, groupname);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("IsExistMigratedBookmark threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes the document key before the bookmark key. Both are long, so swapping them would
        /// still compile and would query the wrong pair without any error.
        /// </summary>
        public bool IsReconciledBookmark(long documentKey, long bookmarkKey)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: IsReconciledBookmark"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.IsReconciledBookmark(documentKey, bookmarkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("IsReconciledBookmark threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Same argument order as IsReconciledBookmark, document first and then bookmark, returning
        /// the service's boolean.
        /// </summary>
        public bool HasChildBookmark(long documentKey, long bookmarkKey)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: HasChildBookmark"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.HasChildBookmark(documentKey, bookmarkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("HasChildBookmark threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Row-returning counterpart of HasChildBookmark, sending both keys to the named query
        /// "GetChildBookmarks". The three-argument query form is the name plus two values.
        /// </summary>
        public DataSet GetChildBookmarks(long documentKey, long bookmarkKey)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetChildBookmarks"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query3DataSet("GetChildBookmarks", documentKey, bookmarkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetChildBookmarks threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Count scoped to one group within a document, returned as a long straight from the
        /// service.
        /// </summary>
        public long GetBookmarkCountByGroupName(long documentKey, string bookmarkGroupname)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetBookmarkCountByGroupName"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetBookmarkCountByGroupName(documentKey, bookmarkGroupname);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetBookmarkCountByGroupName threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Named query with the document key and group name that returns the full rows, rather than
        /// the count given by GetBookmarkCountByGroupName.
        /// </summary>
        public DataSet GetAllBookmarkInfoByGroupName(long documentKey, string bookmarkGroupname)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetAllBookmarkInfoByGroupName"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query3DataSet("GetAllBookmarkInfoByGroupName", documentKey, bookmarkGroupname);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetAllBookmarkInfoByGroupName threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Service count for the document and group pair, returned as a long.
        /// </summary>
        public long GetReconciledBookmarkCount(long documentKey, string bookmarkGroupname)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetReconciledBookmarkCount"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetReconciledBookmarkCount(documentKey, bookmarkGroupname);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetReconciledBookmarkCount threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the four-argument query form: the name, the rendition key, the group and the
        /// includeGeneric flag, passed to the service in that order.
        /// </summary>
        public DataSet GetBookmarks(long rendition, string group, bool includeGeneric)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetBookmarks"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query4DataSet("GetBookmarks", rendition, group, includeGeneric);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetBookmarks threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Same query shape as GetBookmarks, but the first value is the parent rather than a
        /// rendition.
        /// </summary>
        public DataSet GetChildren(long parent, string group, bool includeGeneric)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetChildren"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query4DataSet("GetChildren", parent, group, includeGeneric);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetChildren threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the title before the group name. Both are strings, so a changed order here would
        /// swap them in the query without any compile error.
        /// </summary>
        public DataSet GetBookmarkKeyFromTitle(long documentKey, string title, string bookmarkGroupname)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetBookmarkKeyFromTitle"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query4DataSet("GetBookmarkKeyFromTitle", documentKey, title, bookmarkGroupname);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetBookmarkKeyFromTitle threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Document key, group and includeGeneric flag go to the named query "GetRootBookmarks" in
        /// the same order that GetBookmarks uses.
        /// </summary>
        public DataSet GetRootBookmarks(long documentKey, string bookmarkGroupname, bool includeGeneric)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetRootBookmarks"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query4DataSet("GetRootBookmarks", documentKey, bookmarkGroupname, includeGeneric);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetRootBookmarks threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        public DataSet GetChildBookmarksByDockeyAndBookmarkgroup(long documentKey, string bookmarkGroupname, bool includeGeneric)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetChildBookmarksByDockeyAndBookmarkgroup"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // The query name here is "GetChildBookmarks2", not the method name, so it
                    // stays apart from the two-value "GetChildBookmarks" query above. Searches for
                    // this query must use that string.
                    return client.Query4DataSet("GetChildBookmarks2", documentKey, bookmarkGroupname, includeGeneric);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetChildBookmarksByDockeyAndBookmarkgroup threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// The open flag is a long, not a bool, and is passed as the third value to the named
        /// command "UpdateOpenFlag".
        /// </summary>
        public bool UpdateOpenFlag(long documentKey, long bookmarkKey, long isOpen)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: UpdateOpenFlag"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // The returned bool comes from the service as is; this layer does not turn a
                    // false into an exception.
                    return client.Execute4Bool("UpdateOpenFlag", documentKey, bookmarkKey, isOpen);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdateOpenFlag threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }
        /// <summary>
        /// Writes one bookmark's sort order as a double through the four-argument command form:
        /// name, document key, bookmark key, value.
        /// </summary>
        public bool UpdateSortOrder(long documentKey, long bookmarkKey, double sortOrder)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: UpdateSortOrder"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Execute4Bool("UpdateSortOrder", documentKey, bookmarkKey, sortOrder);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdateSortOrder threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the document key, the bookmark key and a double to the command
        /// "UpdateChildSortOrder". No arithmetic on the value happens here; it is forwarded
        /// unchanged.
        /// </summary>
        public bool UpdateChildSortOrder(long documentKey, long bookmarkKey, double sortOrderIncrease)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: UpdateChildSortOrder"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Execute4Bool("UpdateChildSortOrder", documentKey, bookmarkKey, sortOrderIncrease);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdateChildSortOrder threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes the original and new document keys plus a destination name to
        /// "UpdateDestDocKeyNameGeneric". Unlike UpdateDestDocKeyName below, it sends no leaf key
        /// and no group name.
        /// </summary>
        public bool UpdateDestDocKeyNameGeneric(long originalDocKey, long newDocKey, string destDocName)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: UpdateDestDocKeyNameGeneric"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Execute4Bool("UpdateDestDocKeyNameGeneric", originalDocKey, newDocKey, destDocName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdateDestDocKeyNameGeneric threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the five-argument command form: name, document key, bookmark key, sort order, then
        /// indent.
        /// </summary>
        public bool UpdateBookmarkSortOrderAndIndent(long documentKey, long bookmarkKey, double sortOrder, long levelIndent)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: UpdateBookmarkSortOrderAndIndent"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // The sort order goes before the indent here. RestoreBookmark below sends them
                    // the other way round.
                    return client.Execute5Bool("UpdateBookmarkSortOrderAndIndent", documentKey, bookmarkKey, sortOrder, levelIndent);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdateBookmarkSortOrderAndIndent threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Indent comes before sort order in this call, the reverse of
        /// UpdateBookmarkSortOrderAndIndent. Each call must keep its own parameter order, because
        /// long and double values are both accepted by position.
        /// </summary>
        public bool RestoreBookmark(long documentKey, long bookmarkKey, long indent, double sortOrder)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: RestoreBookmark"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Execute5Bool("RestoreBookmark", documentKey, bookmarkKey, indent, sortOrder);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("RestoreBookmark threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }
        /// <summary>
        /// Five-argument command with the original document key, new document key, leaf key and
        /// group name, in that order.
        /// </summary>
        public bool UpdateDocumentKey(long originalDocKey, long newDocKey, long leafKey, string groupName)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: UpdateDocumentKey"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Execute5Bool("UpdateDocumentKey", originalDocKey, newDocKey, leafKey, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdateDocumentKey threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the widest command form here, six arguments: the name, both document keys, the
        /// destination name, the leaf key and the group name.
        /// </summary>
        public bool UpdateDestDocKeyName(long originalDocKey, long newDocKey, string destDocName, long leafKey, string groupName)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: UpdateDestDocKeyName"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // Order follows the method's parameters exactly. The destination name sits
                    // between the new document key and the leaf key.
                    return client.Execute6Bool("UpdateDestDocKeyName", originalDocKey, newDocKey, destDocName, leafKey, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdateDestDocKeyName threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }
        /// <summary>
        /// Sends the parent key between the bookmark key and the sort order. Reordering these long
        /// values would still compile, so the order must follow the parameter list.
        /// </summary>
        public bool UpdateBookmarkDataRelatedMove(long documentKey, long bookmarkKey, long parentKey, double sortOrder, long levelIndent)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: UpdateBookmarkDataRelatedMove"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Execute6Bool("UpdateBookmarkDataRelatedMove", documentKey, bookmarkKey, parentKey, sortOrder, levelIndent);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdateBookmarkDataRelatedMove threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }
        #endregion

        #region Ectd Virtual Document
        /// <summary>
        /// Unlike the methods above, this calls a dedicated typed service member and returns a
        /// DataTable. The ten filter values pass through unchanged, and the DateTime filters are
        /// value types, so callers must always supply a date.
        /// </summary>
        public DataTable GetEctdVirtualBookmarkForReport(string sourceApplication, string sourceSequence,
            string destApplication, string destSequence, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate,
            DateTime destStartDate, DateTime destEndDate)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetEctdVirtualBookmarkForReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // All ten values are passed in the same order as the method's parameters.
                    return client.GetEctdVirtualBookmarkForReport(sourceApplication, sourceSequence, destApplication, destSequence,
                        title, file, sourceStartDate, sourceEndDate, destStartDate, destEndDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetEctdVirtualBookmarkForReport threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// Publication counterpart of the eCTD report with eight filters, also returning the
        /// service's DataTable directly. Source and destination date ranges are each given as a
        /// start and an end.
        /// </summary>
        public DataTable GetPubVirtualBookmarkForReport(string publication, string volume, string title, string file,
            DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate)
        {
            IDBBookmarkService client = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRepository function: GetPubVirtualBookmarkForReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetPubVirtualBookmarkForReport(publication, volume, title, file, sourceStartDate, sourceEndDate,
                        destStartDate, destEndDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetPubVirtualBookmarkForReport threw exception: ", ex);
                    }

                    throw;
                }
                finally
                {
                    // Runs even when the report call throws, before the exception leaves the timer
                    // scope.
                    client?.Dispose();
                }
            }
        }
        #endregion
    }
}
