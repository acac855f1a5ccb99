/*
 * Forwards rendition, object and folder operations to a remote driver service and hands back its
 * results. Returned items are tagged with this repository's EndPointName, and with a Volume where
 * one is known. Each public method takes the same path. It creates a fresh client from
 * DmsRepositoryFactory and opens it if it is an IClientChannel. It then calls the driver with
 * LoggedOnUser and either returns or turns a failed response into a FaultException<DmsFault>.
 * CloseClient releases the client in finally. ObjectImport also runs the returned log entries
 * through ConvertDmsLogEntry, which rewrites those entries as it builds ILogEntry objects.
 */
using System;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    /// <summary>
    /// Base Repository class
    /// </summary>
    /// <typeparam name="T">Repository Factory object than can be passed to this repository</typeparam>
    public abstract partial class DmsBaseRepository<T> : IDmsRepository
    where T : DmsRepositoryFactory

    {
        #region DmsRepository Implementation

        /// <summary>
        /// Returns the driver's list of document infos after stamping every item's
        /// DmsRepositoryName with EndPointName, so callers can tell which endpoint each info came
        /// from.
        /// </summary>
        public virtual IList<DmsDocumentInfo> RenditionListGetRenditionInfosWithFields(IList<DmsRendition> renditionList, DmsDocumentInfoFields fields)
        {
            // Declared outside the try so the finally block can reach it; it stays null until
            // Create returns.
            IDmsDriverService client = null;

            // The timer is disposed when the using block ends, so the measured time covers client
            // creation, the remote call and CloseClient.
            using (LogTimerFactory.DMSTimer(Log, "RenditionListGetRenditionInfosWithFields"))
            {
                try
                {
                    // A new client is created for every call and never reused. Open is only
                    // attempted when the object is an IClientChannel; otherwise the call goes
                    // straight to the driver.
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    // The user and both arguments are passed unchanged; any filtering by fields
                    // happens on the driver side.
                    ListDmsDocumentInfoResponse proxyResult = (client as IDmsDriver).RenditionListGetRenditionInfosWithFields(LoggedOnUser, renditionList, fields);
                    // Success alone picks between returning and throwing; Message is only read on
                    // the failure path.
                    if (proxyResult.Success)
                    {
                        foreach (DmsDocumentInfo obj in proxyResult.Result)
                            obj.DmsRepositoryName = EndPointName;

                        return proxyResult.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("RenditionListGetRenditionInfosWithFields failed: " + proxyResult.Message);
                    // The failure message becomes both the DmsFault detail and the fault reason.
                    // The catch below catches this exception too, so a failed response is logged
                    // twice before it reaches the caller.
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    // Using a bare throw keeps the original stack trace. Every exception, whether
                    // from Create, Open, the driver call or the fault built above, leaves the
                    // method unchanged.
                    if (Log.IsErrorEnabled) Log.Error("RenditionListGetRenditionInfosWithFields threw exception: ", e);
                    throw;
                }
                finally
                {
                    // The client stays null if Create throws, so there is nothing to close. The
                    // channel is closed before it is disposed, or aborted if it has faulted.
                    if (client != null)
                    {
                        // Runs on every path, including the early return and any rethrow, so the
                        // channel is released even when the call fails.
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Sends renditionList and list to the driver in one call; nothing is returned or stamped,
        /// so success is signalled only by not throwing.
        /// </summary>
        public virtual void RenditionListAddRange(IList<DmsRendition> renditionList, IList<DmsRendition> list)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "RenditionListAddRange"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    VoidResponse proxyResult = (client as IDmsDriver).RenditionListAddRange(LoggedOnUser, renditionList, list);
                    // Returning inside the try still runs the finally block, so the client is
                    // closed before control goes back to the caller.
                    if (proxyResult.Success) return;
                    if (Log.IsErrorEnabled) Log.Error("RenditionListAddRange failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionListAddRange threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Looks up a single rendition by its numeric key and tags it with EndPointName.
        /// </summary>
        public virtual DmsRendition GetByRenditionKey(long dmsRenditionKey)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "GetByRenditionKey"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    DmsRenditionResponse proxyResult = (client as IDmsDriver).GetByRenditionKey(LoggedOnUser, dmsRenditionKey);
                    if (proxyResult.Success)
                    {
                        // A successful response may still carry a null result; that null is
                        // returned as is instead of being stamped, which avoids a
                        // NullReferenceException.
                        if (proxyResult.Result != null)
                        {
                            proxyResult.Result.DmsRepositoryName = EndPointName;
                        }
                        return proxyResult.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("GetByRenditionKey failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetByRenditionKey threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver to delete the given rendition; a failed response surfaces as a
        /// FaultException with the driver's message.
        /// </summary>
        public virtual void RenditionDelete(DmsRendition rendition)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "RenditionDelete"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    VoidResponse proxyResult = (client as IDmsDriver).RenditionDelete(LoggedOnUser, rendition);
                    if (proxyResult.Success) return;
                    if (Log.IsErrorEnabled) Log.Error("RenditionDelete failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionDelete threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver to refresh the given rendition; it returns nothing, and no local state
        /// is touched here.
        /// </summary>
        public virtual void RenditionRefresh(DmsRendition rendition)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "RenditionRefresh"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    VoidResponse proxyResult = (client as IDmsDriver).RenditionRefresh(LoggedOnUser, rendition);
                    if (proxyResult.Success) return;
                    if (Log.IsErrorEnabled) Log.Error("RenditionRefresh failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionRefresh threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Returns the parent of obj as reported by the driver, with two local properties filled
        /// in. A null result is returned as null.
        /// </summary>
        public virtual DmsObject ObjectGetParent(DmsObject obj)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "ObjectGetParent"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    DmsObjectResponse proxyResult = (client as IDmsDriver).ObjectGetParent(LoggedOnUser, obj);
                    if (proxyResult.Success)
                    {
                        if (proxyResult.Result != null)
                        {
                            proxyResult.Result.DmsRepositoryName = EndPointName;
                            // The parent inherits the child's Volume; for example, a child on
                            // volume V yields a parent with Volume V. This line needs obj to be
                            // non-null, but it only runs after a non-null result has come back.
                            proxyResult.Result.Volume = obj.Volume;
                        }
                        return proxyResult.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("ObjectGetParent failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("ObjectGetParent threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Sends the object together with its changed attribute list to the driver to be saved;
        /// there is no return value.
        /// </summary>
        public virtual void ObjectSaveAttrChanges(DmsObject obj, IList<DmsAttributeInfo> attributes)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "ObjectSaveAttrChanges"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    VoidResponse proxyResult = (client as IDmsDriver).ObjectSaveAttrChanges(LoggedOnUser, obj, attributes);
                    if (proxyResult.Success) return;
                    if (Log.IsErrorEnabled) Log.Error("ObjectSaveAttrChanges failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("ObjectSaveAttrChanges threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver to discard pending attribute changes on obj; success is signalled only
        /// by not throwing.
        /// </summary>
        public virtual void ObjectRevokeAttrChanges(DmsObject obj)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "ObjectRevokeAttrChanges"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    VoidResponse proxyResult = (client as IDmsDriver).ObjectRevokeAttrChanges(LoggedOnUser, obj);
                    if (proxyResult.Success) return;
                    if (Log.IsErrorEnabled) Log.Error("ObjectRevokeAttrChanges failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("ObjectRevokeAttrChanges threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Builds one ILogEntry for each driver log entry and writes the LogEntry's name, value and
        /// arguments back into that DmsLogEntry, so the input list is changed as well as converted.
        /// </summary>
        private IList<ILogEntry> ConvertDmsLogEntry(IList<DmsLogEntry> dmsLogEntries)
        {
            using (LogTimerFactory.DMSTimer(Log, "ConvertDmsLogEntry"))
            {
                var logEntries = new List<ILogEntry>();

                // A null input gives null rather than an empty list, and the list allocated above
                // is dropped. An empty input gives an empty list.
                if (dmsLogEntries == null) return null;

                for (int i = 0; i < dmsLogEntries.Count; i++)
                {
                    DmsLogEntry dmsLogEntry = dmsLogEntries[i];
                    // Each entry's Arguments must be non-null because Select is called on it. For
                    // example, ResourceValue "{0} added" with one argument (Name "a", Value "x")
                    // becomes a LogEntry carrying one NameValueItem a/x.
                    var logEntry = new LogEntry(dmsLogEntry.ResourceName, dmsLogEntry.ResourceValue, dmsLogEntry.Arguments.Select(a => (Common.Data.Interface.INameValueItem)new Common.Data.Logic.NameValueItem(a.Name, a.Value)).ToArray());
                    dmsLogEntry.ResourceName = logEntry.ResourceName;
                    dmsLogEntry.ResourceValue = logEntry.ResourceValue;
                    // The old argument list is replaced rather than cleared, so any other holder
                    // of that list keeps its original items.
                    dmsLogEntry.Arguments = new List<DmsNameValueItem>();

                    // If logEntry.Arguments is null, the lifted comparison null > 0 is false, and
                    // the entry keeps the empty list just assigned.
                    if (logEntry.Arguments?.Count() > 0)
                    {
                        for (int j = 0; j < logEntry.Arguments.Count(); j++)
                        {
                            var argument = logEntry.Arguments.ElementAt(j);
                            // Copies each argument back in order, so after the loop the
                            // DmsLogEntry holds the same name/value pairs as the LogEntry.
                            dmsLogEntry.Arguments.Add(new DmsNameValueItem{Name = argument.Name, Value = argument.Value});
                        }
                    }
                    // Entries are added in input order, so index i of the result matches index i
                    // of dmsLogEntries.
                    logEntries.Add(logEntry);
                }
                return logEntries;
            }
        }

        /// <summary>
        /// This method converts log entries passed to it by message and
        /// subsequent arguments and turns them into an Arguments[] to then
        /// pass them to the logentry object return by the import to be logged
        /// at the appservice side.
        /// Ex: ResourceValue = "10 Items has been added between {0} and {1}."
        /// Arguments[0] = "May 01, 2017"
        /// Arguments[1] = "May 12,2017"
        /// 
        /// This could get expensive by having to convert if there are a lot 
        /// of log entries to convert at once.  
        /// </summary>
        /// <param name="obj">Object to import</param>
        /// <param name="attributes">Attributes of the object to import</param>
        /// <returns>List<ILogEntry></returns>
        public virtual IList<ILogEntry> ObjectImport(DmsObject obj, IList<DmsAttributeInfo> attributes)
        {
            // Unlike the other methods, the successful result here is not stamped with
            // EndPointName; it is converted to ILogEntry objects instead.
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "ObjectImport"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    ListLogEntryResponse proxyResult = (client as IDmsDriver).ObjectImport(LoggedOnUser, obj, attributes);
                    if (proxyResult.Success)
                    {
                        // If the driver reports success with a null Result, ConvertDmsLogEntry
                        // returns null, and that is what the caller receives.
                        return ConvertDmsLogEntry(proxyResult.Result);
                    }
                    if (Log.IsErrorEnabled) Log.Error("ObjectImport failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("ObjectImport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver to delete obj for the logged-on user; failures surface as a
        /// FaultException carrying the driver's message.
        /// </summary>
        public virtual void ObjectDelete(DmsObject obj)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "ObjectDelete"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    VoidResponse proxyResult = (client as IDmsDriver).ObjectDelete(LoggedOnUser, obj);
                    if (proxyResult.Success) return;
                    if (Log.IsErrorEnabled) Log.Error("ObjectDelete failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("ObjectDelete threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver to refresh obj; nothing is returned, and the local object is not changed
        /// here.
        /// </summary>
        public virtual void ObjectRefresh(DmsObject obj)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "ObjectRefresh"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    VoidResponse proxyResult = (client as IDmsDriver).ObjectRefresh(LoggedOnUser, obj);
                    if (proxyResult.Success) return;
                    if (Log.IsErrorEnabled) Log.Error("ObjectRefresh failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("ObjectRefresh threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }

        /// <summary>
        /// Returns the folder's children, each given the folder's Volume and then passed to
        /// SetDmsObjectRepository.
        /// </summary>
        public virtual IList<DmsObject> FolderGetChildren(DmsFolder folder)
        {
            IDmsDriverService client = null;

            using (LogTimerFactory.DMSTimer(Log, "FolderGetChildren"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    ListDmsObjectResponse proxyResult = (client as IDmsDriver).FolderGetChildren(LoggedOnUser, folder);
                    if (proxyResult.Success)
                    {
                        foreach (DmsObject obj in proxyResult.Result)
                        {
                            // The Volume is set before SetDmsObjectRepository is called, so that
                            // method sees the folder's volume on each child.
                            obj.Volume = folder.Volume;
                            SetDmsObjectRepository(obj);
                        }
                        return proxyResult.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FolderGetChildrent failed: " + proxyResult.Message);
                    throw new FaultException<DmsFault>(new DmsFault{ DmsMessage = proxyResult.Message}, 
                        new FaultReason(proxyResult.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderGetChildrent threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseClient(client);

                    }
                }
            }
        }


        /// <summary>
        /// Releases a client made by DmsRepositoryFactory.Create. If the client is not an
        /// IClientChannel, channel is null and only Dispose runs.
        /// </summary>
        private static void CloseClient(IDmsDriverService client)
        {
            var channel = client as IClientChannel;
            try
            {
                // A faulted channel is aborted at once, because Close on a faulted channel throws
                // instead of ending the session cleanly.
                if (channel != null && channel.State == CommunicationState.Faulted) channel.Abort();
                else channel?.Close();
            }
            catch (CommunicationException) { channel.Abort(); }
            catch (TimeoutException) { channel.Abort(); }
            // Dispose is reached after Close succeeds, or after Abort once Close has thrown a
            // CommunicationException or TimeoutException.
            client.Dispose();
        }

        #endregion
    }
}
