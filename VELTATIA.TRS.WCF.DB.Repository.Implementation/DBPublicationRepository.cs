/*
 * Wraps each publication data operation as a remote call. Every public method opens a new
 * IDBPublicationService channel from the inherited DBServiceFactory, forwards its arguments
 * unchanged to one service operation, and returns that operation's result as is. Each call runs
 * inside a LogTimerFactory database-run timer scope that spans channel creation, the remote call,
 * any error logging and channel disposal. Failures are logged at error level through the shared
 * static Log and rethrown, and the channel is disposed in a finally block whether the call
 * succeeds or fails. No channel or result is kept between calls; only the logger and the inherited
 * factory are shared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;
using System.Data;
using log4net;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
	/// <summary>
	/// Represents a DBPublicationRepository.
	/// </summary>
	public class DBPublicationRepository : DBBaseRepository<IDBPublicationServiceFactory, IDBPublicationService>
		, IDBPublicationRepository
	{
        /// <summary>
        /// One logger shared by every instance. The initializer runs inside the type initializer,
        /// so GetCurrentMethod().DeclaringType resolves to DBPublicationRepository and log entries
        /// carry this class's name without a hard-coded string.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Creates a database record for a new object.
		/// </summary>
        /// <param name="param">The Publication in which include the Publication Id, the Publication Name,the PublicationType, the PublicationType Id.</param>
		/// <returns>The new object's identifier value(The PublicationId).</returns>
		public long? AddNew(Common.Data.Domain.IpubPublication param)
		{
            // Starts as null so the finally block can tell whether CreateChannel returned; if
            // channel creation throws, this stays null and no Dispose is attempted.
            IDBPublicationService wcfChannel = null;
            // The using scope wraps the whole try/catch/finally, so the timer is disposed last,
            // after the channel has been disposed, whether the method returns normally or throws.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: AddNew"))
            {
                try
                {
                    // A fresh channel is created for each call and held only in this local, never
                    // in a field, so separate calls on one repository never share a channel.
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // The param object is passed as given, with no null check here, and the
                    // returned key reaches the caller unchanged, null included. The return value
                    // is computed before the finally block disposes the channel.
                    return wcfChannel.AddNew(param);
                }
                catch (Exception exception)
                {
                    // The IsErrorEnabled guard skips the log call when error logging is off;
                    // either way the exception still propagates to the caller.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", exception);
                    // A bare throw rethrows the same exception with its original stack trace, so
                    // callers see the service failure itself rather than a new exception raised
                    // here.
                    throw;
                }
                finally
                {
                    // The catch above covers only the try block, so an exception raised by Dispose
                    // here is not logged by this method.
                    if (wcfChannel != null)
                    {
                        // Disposal runs on success and failure alike, so the channel created in
                        // this call is released before control returns to the caller.
                        wcfChannel.Dispose();
                    }
                }
            }
		}

		/// <summary>
		/// updates the pubhlication.
		/// </summary>
        /// <param name="param">The Publication in which include the Publication Id, the Publication Name,the PublicationType, the PublicationType Id.</param>
		/// <returns>The id of the updated object</returns>
		public long? Update(Common.Data.Domain.IpubPublication param)
		{
            IDBPublicationService wcfChannel = null;
            // Same timing and channel pattern as AddNew; only the timer label and the forwarded
            // operation differ.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: Update"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Forwards the publication to the service's Update operation. Whatever long?
                    // the service returns, null included, is passed back with no check made here.
                    return wcfChannel.Update(param);
                }
                catch (Exception exception)
                {
                    // The message names the calling method, which is the only thing in the log
                    // line that tells the repository methods apart, since they share one logger.
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
		}

		/// <summary>
		/// deletes the pubhlication with the given pk.
		/// </summary>
        /// <param name="param">The publicationkey in Publication to be deleted.</param>
		public long? Delete(long param)
		{
            IDBPublicationService wcfChannel = null;
            // The timer label names this class and method; it is the string handed to the timer
            // for this call.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: Delete"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // The key is a plain long, so there is no null case on the way in; the long?
                    // result from the service's Delete is returned unchanged.
                    return wcfChannel.Delete(param);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", exception);
                    throw;
                }
                finally
                {
                    // Guarded like the others: if CreateChannel failed, there is nothing to
                    // dispose.
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
		}

        #region IPublicationRepository Members

        /// <summary>
        /// Gets all publications using the master page.
        /// </summary>
        public DataSet GetAllPublicationsUsingMasterPage(long masterPageKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetAllPublicationsUsingMasterPage"))
            {
                try
                {
                    // Channel creation sits inside the try, so a failure to open the channel is
                    // logged and rethrown the same way as a failure of the call itself.
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // The DataSet built by the service is handed back without inspection, so an
                    // empty result reaches the caller as is.
                    return wcfChannel.GetAllPublicationsUsingMasterPage(masterPageKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllPublicationsUsingMasterPage threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Gets all publications using tab template.
        /// </summary>
        /// <param name="tabKey">The tab key.</param>
        public DataSet GetAllPublicationsUsingTabTemplate(long tabKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetAllPublicationsUsingTabTemplate"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // tabKey is forwarded unchanged to the service operation of the same name; the
                    // repository adds only timing, logging and disposal.
                    return wcfChannel.GetAllPublicationsUsingTabTemplate(tabKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllPublicationsUsingTabTemplate threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Gets all publications using toc template.
        /// </summary>
        /// <param name="tocKey">The toc key.</param>
        public DataSet GetAllPublicationsUsingTocTemplate(long tocKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetAllPublicationsUsingTocTemplate"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // tocKey is forwarded unchanged; like the tab-template lookup, the result is a
                    // DataSet returned without inspection.
                    return wcfChannel.GetAllPublicationsUsingTocTemplate(tocKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllPublicationsUsingTocTemplate threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Updates publication by three param.
        /// </summary>
        /// <param name="publicationKey">The publication key.</param>
        /// <param name="publicationTypeKey">The publication type key.</param>
        /// <param name="publicationName">Name of the publication.</param>
        public long? UpdateBy3Param(long publicationKey, String publicationName, long? publicationTypeKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: UpdateBy3Param"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Arguments go to Execute3Int64 positionally in signature order:
                    // publicationKey, then publicationName, then publicationTypeKey. A null
                    // publicationTypeKey is forwarded as null, and the long? result is returned
                    // unchanged.
                    return wcfChannel.Execute3Int64(publicationKey, publicationName, publicationTypeKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateBy3Param threw exception: ", exception);
                    // Logged under the repository method name UpdateBy3Param, not under the name
                    // of the service operation it calls.
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members


        /// <summary>
        /// Loads the publication.
        /// </summary>
        /// <param name="publicationKey">The publication key.</param>
        public DataSet LoadPublication(long publicationKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: LoadPublication"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // publicationKey is forwarded unchanged and the service's DataSet is returned
                    // as received.
                    return wcfChannel.LoadPublication(publicationKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("LoadPublication threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members


        /// <summary>
        /// Gets the publications and templates.
        /// </summary>
        public DataSet GetPublicationsAndTemplates(Boolean queryCoreColumsOnly, Boolean includeDeleted)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetPublicationsAndTemplates"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Maps to the service operation Query2DataSet, not to one named like this
                    // method. The two flags go in the order queryCoreColumsOnly, includeDeleted;
                    // both are booleans, so swapping them would still compile and change which
                    // option is set.
                    return wcfChannel.Query2DataSet(queryCoreColumsOnly, includeDeleted);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPublicationsAndTemplates threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Gets the publications.
        /// </summary>
        public DataSet GetPublications(Boolean queryCoreColumsOnly, Boolean includeDeleted)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetPublications"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Takes the same two flags in the same order as GetPublicationsAndTemplates,
                    // but forwards them to the service's GetPublications operation.
                    return wcfChannel.GetPublications(queryCoreColumsOnly, includeDeleted);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPublications threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

       #region IPublicationRepository Members

        /// <summary>
        /// Gets the templates.
        /// </summary>
        public DataSet GetTemplates(Boolean queryCoreColumsOnly, Boolean includeDeleted)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetTemplates"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Same two flags and order again, sent to the GetTemplates operation; of these
                    // three methods only GetPublicationsAndTemplates uses an operation with a
                    // different name.
                    return wcfChannel.GetTemplates(queryCoreColumsOnly, includeDeleted);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetTemplates threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members


        /// <summary>
        /// Has no summary of its own. It opens a channel, calls
        /// GetReferencingPublicationUsingMasterPage with masterPageKey and returns the DataSet,
        /// with the same timer, log-and-rethrow and dispose steps as the other methods. Int64 is
        /// the same type as the long used elsewhere.
        /// </summary>
        public DataSet GetReferencingPublicationUsingMasterPage(Int64 masterPageKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetReferencingPublicationUsingMasterPage"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // The key is passed through unchanged; no range check is made, so any value,
                    // including zero or a negative, goes to the service.
                    return wcfChannel.GetReferencingPublicationUsingMasterPage(masterPageKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetReferencingPublicationUsingMasterPage threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }
        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Get the productKey by the publication
        /// </summary>
        public IpubExplorer GetProductGroup(long publicationKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetProductGroup"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Returns a single IpubExplorer object rather than a DataSet; it comes back
                    // from the service and is returned without any check.
                    return wcfChannel.GetProductGroup(publicationKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetProductGroup threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        // The result was already obtained before this line runs, so disposing the
                        // channel here does not affect the returned object.
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Get all publications are not mapped in Sub-Pub Catalogue.
        /// </summary>
        /// <returns>Dataset with all publications not mapped in Sub-Pub Catalogue.</returns>
        public DataSet GetPublicationsNotInSubPubMapping()
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetPublicationsNotInSubPubMapping"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Takes no arguments, so what comes back depends only on the service side.
                    return wcfChannel.GetPublicationsNotInSubPubMapping();
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPublicationsNotInSubPubMapping threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Get all publications without metadata.
        /// </summary>
        public DataSet GetPublicationsWithNoMetadataValue()
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetPublicationsWithNoMetadataValue"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Also parameterless; the DataSet from the service is returned as received.
                    return wcfChannel.GetPublicationsWithNoMetadataValue();
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPublicationsWithNoMetadataValue threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Get Product Information
        /// </summary>

        public IpubExplorer GetProduct(long publicationKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "ClassDBPublicationRepository function: GetProduct"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // GetProduct and GetProductGroup take the same publicationKey and both return
                    // IpubExplorer, but each calls a different service operation.
                    return wcfChannel.GetProduct(publicationKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetProduct threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members


        /// <summary>
        /// Gets the mapped submissions.
        /// </summary>
        /// <param name="publicationKey">The publication key.</param>
        public DataSet GetMappedSubmissions(long publicationKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "ClassDBPublicationRepository function: GetMappedSubmissions"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // publicationKey is forwarded unchanged; the DataSet of mapped submissions is
                    // returned as the service produced it.
                    return wcfChannel.GetMappedSubmissions(publicationKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMappedSubmissions threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members
        /// <summary>
        /// Gets the subscription for publication.
        /// </summary>
        /// <param name="publicationKey">The publication key.</param>
        public IList<VelvovoSubpubmapping> GetSubPubMappings(long publicationKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "ClassDBPublicationRepository function: GetSubPubMappings"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // The list comes back typed as IList<VelvovoSubpubmapping> and is returned
                    // without being copied or filtered here.
                    return wcfChannel.GetSubPubMappings(publicationKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubPubMappings threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Determines whether [is publication exist] [the specified publication name].
        /// </summary>
        /// <param name="publicationName">Name of the publication.</param>
        /// <returns>
        ///     <c>true</c> if [is publication exist] [the specified publication name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPublicationExist(long publicationTypeId, string publicationName)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "ClassDBPublicationRepository function: IsPublicationExist"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Maps to Query2Bool with publicationTypeId first and publicationName second,
                    // so the answer depends on both values; the bool is returned directly.
                    return wcfChannel.Query2Bool(publicationTypeId, publicationName);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsPublicationExist threw exception: ", exception);
                    // A failure is rethrown rather than turned into false, so callers can tell a
                    // failed lookup from a publication that does not exist.
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Gets the mapped publications.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        public IList<IpubPublication> GetMappedPublications(long applicationId)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "ClassDBPublicationRepository function: GetMappedPublications"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // applicationId is forwarded as is; the list of IpubPublication objects is
                    // returned without modification.
                    return wcfChannel.GetMappedPublications(applicationId);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMappedPublications threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members

        /// <summary>
        /// Gets the simple publicationby pub key.
        /// </summary>
        /// <param name="pubKey">The pub key.</param>
        public DataSet GetSimplePublicationbyPubKey(long pubKey)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBPublicationRepository function: GetSimplePublicationbyPubKey"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // pubKey is forwarded unchanged to the operation of the same name and the
                    // DataSet is returned as received.
                    return wcfChannel.GetSimplePublicationbyPubKey(pubKey);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSimplePublicationbyPubKey threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members


        /// <summary>
        /// Gets the user privileges.
        /// </summary>
        /// <param name="securityId">The security id.</param>
        /// <param name="combined">if set to <c>true</c> [combined].</param>
        /// <param name="pubId">The pub id.</param>
        /// <param name="pubtypeId">The pubtype id.</param>
        /// <param name="productId">The product id.</param>
        /// <param name="catId">The cat id.</param>
        public DataSet GetAllPrivilges(long securityId, bool combined, long pubId, long pubtypeId, long productId, long catId)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "ClassDBPublicationRepository function: GetAllPrivilges"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Maps to Query6DataSet with the six arguments in signature order: securityId,
                    // combined, pubId, pubtypeId, productId, catId. Five of them are long keys, so
                    // reordering them would compile yet change which key fills which slot.
                    return wcfChannel.Query6DataSet(securityId, combined, pubId, pubtypeId, productId, catId);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllPrivilges threw exception: ", exception);
                    // The log message uses the method's own spelling, GetAllPrivilges, so searches
                    // of the log must use that spelling.
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }

        #endregion

        #region IPublicationRepository Members


        /// <summary>
        /// Gets the data by crystal report.
        /// </summary>
        /// <param name="publication">The publication.</param>
        /// <param name="volume">The volume.</param>
        /// <param name="dms">The DMS.</param>
        public DataTable GetObjectInfoReport(string publication, string volume, string dms)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "ClassDBPublicationRepository function: GetObjectInfoReport"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Maps to Query3DataTable. The publication, volume and dms values are all
                    // strings, so their order must match the operation exactly, because the
                    // compiler cannot catch a swap. Unlike most methods here, it returns a
                    // DataTable rather than a DataSet.
                    return wcfChannel.Query3DataTable(publication, volume, dms);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetObjectInfoReport threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Gets the DMS documents for object report.
        /// </summary>
        /// <param name="publicationName">The publication.</param>
        /// <param name="volumeName">The volume.</param>
        /// <param name="dmsName">The DMS.</param>
        public DataTable GetDmsDocumentsForReport(string publicationName, string volumeName, string dmsName)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "ClassDBPublicationRepository function: GetDmsDocumentsForReport"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Takes the same three string inputs as GetObjectInfoReport, but sends them to
                    // the GetDmsDocumentsForReport operation by name, in the order publication,
                    // volume, DMS.
                    return wcfChannel.GetDmsDocumentsForReport(publicationName, volumeName, dmsName);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsDocumentsForReport threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        wcfChannel.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Gets the publication in status for report.
        /// </summary>
        /// <param name="publication">The publication.</param>
        /// <param name="status">The status.</param>
        public DataTable GetPublicationInStatusForReport(string publication, string status)
        {
            IDBPublicationService wcfChannel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "ClassDBPublicationRepository function: GetPublicationInStatusForReport"))
            {
                try
                {
                    wcfChannel = DBServiceFactory.CreateChannel();
                    // Maps to Query2DataTable with publication first and status second; both are
                    // strings, so their order has to match the operation.
                    return wcfChannel.Query2DataTable(publication, status);
                }
                catch (Exception exception)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPublicationInStatusForReport threw exception: ", exception);
                    throw;
                }
                finally
                {
                    if (wcfChannel != null)
                    {
                        // As in every method, the channel is disposed before the timer scope
                        // closes, so the timed span includes disposal.
                        wcfChannel.Dispose();
                    }
                }
            }
        }
        #endregion
	}
}
