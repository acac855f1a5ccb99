using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Forwards each submission operation to IDBSubmissionService over a channel from
    /// DBServiceFactory. Every method has one shape: start a database timer, open a fresh channel,
    /// make one service call, log and rethrow on failure, then release the channel in finally. A
    /// channel is never reused across calls or kept after a method returns.
    /// </summary>
    public class DBSubmissionRepository : DBBaseRepository<IDBSubmissionServiceFactory, IDBSubmissionService>, IDBSubmissionRepository
    {
        /// <summary>
        /// The logger is named after the declaring type, so all entries from this class share one
        /// logger name and level setting.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(EctdSubmission param)
        {
            IDBSubmissionService client = null;
            // The timer's using wraps the whole try/finally. The measured time therefore includes
            // channel creation and the Dispose in finally, not only the remote call.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: AddNew"))
            {
                try
                {
                    // The channel is opened inside the try, so a failure to create it is logged
                    // like a failed call. In that case client stays null.
                    client = DBServiceFactory.CreateChannel();
                    // A null return from the service passes straight through; this layer adds no
                    // check on the returned key.
                    return client.AddNew(param);
                }
                catch (Exception e)
                {
                    // When error logging is off, the exception is rethrown with no log entry from
                    // this method.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    // A bare throw keeps the original stack trace, so callers see the service's
                    // exception unwrapped.
                    throw;
                }
                finally
                {
                    // The null check covers CreateChannel throwing before client was assigned.
                    // Dispose runs whether the call returned or threw, so every path that created
                    // a channel releases it.
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public EctdSubmission Find(long param)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: Find"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Find(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public long? Update(EctdSubmission param)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: Update"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: Delete"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Delete(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public bool IsSequenceExist(string application, int sequence)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: IsSequenceExist"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // Query2Bool receives application then sequence. That positional order is the
                    // only contract visible here, so it must match the service's parameters.
                    return client.Query2Bool(application, sequence);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsSequenceExist threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// This is the IsSequenceExist check with the current number added. It is forwarded as
        /// newSeqNum then oldSeqNum, in the order received.
        /// </summary>
        public bool IsSequenceExistWithOldSeqNum(string application, int newSeqNum, int oldSeqNum)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: IsSequenceExistWithOldSeqNum"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query3Bool(application, newSeqNum, oldSeqNum);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsSequenceExistWithOldSeqNum threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public long? SelectSingleLeaf(long submission, long rendition)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: SelectSingleLeaf"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // Query2Long receives submission then rendition. A null result is returned
                    // unchanged.
                    return client.Query2Long(submission, rendition);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("SelectSingleLeaf threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public bool UpdateSequenceNumber(long submissionKey, int newSeqNo, int oldSeqNo)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: UpdateSequenceNumber"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // The new number precedes the old one. Both are int, so a swap would still
                    // compile.
                    return client.UpdateSequenceNumber(submissionKey, newSeqNo, oldSeqNo);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateSequenceNumber threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public long? UpdateVLM(long newDocId, long oldDocId, string newSeqNumber, string oldSeqNumber)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: UpdateVLM"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // There are four positional arguments: two long document ids, then two string
                    // sequence numbers. Swapping new and old within either pair still compiles, so
                    // this order is the only guard.
                    return client.Query4Long(newDocId, oldDocId, newSeqNumber, oldSeqNumber);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateVLM threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetSubmissions()
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissions"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubmissions();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissions threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetSubmissionByApllicationkey(long applicationkey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionByApllicationkey"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query1DataSet(applicationkey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionByApllicationkey threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public bool IsCustomStatusUsed(string customStatusName)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: IsCustomStatusUsed"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query1Bool(customStatusName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsCustomStatusUsed threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// applicationKeys arrives as a ready string and is forwarded unchanged, so the caller owns
        /// its formatting. By contrast, GetApplicationKeysbyTemplate joins the keys itself.
        /// </summary>
        public DataSet GetSubmissionMetaDatasFromApplications(string applicationKeys, string appTypeMDName, string appContainingFilesMDName, string appNumberMDName)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionMetaDatasFromApplications"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query4DataSet(applicationKeys, appTypeMDName, appContainingFilesMDName, appNumberMDName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionMetaDatasFromApplications threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public IEnumerable<long> GetSubmissionsbyApplication(long applicationKey, string applicationTypeName, string applicationTypeValue)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionsbyApplication"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // Cast<long> unboxes each element, so the service must return boxed longs; a
                    // boxed int will not convert. A null list throws ArgumentNullException here,
                    // inside the try. A wrong element type, however, throws InvalidCastException
                    // only when the caller enumerates. That happens after the channel is closed
                    // and outside this method's logging.
                    return client.Query3ArrayList(applicationKey, applicationTypeName, applicationTypeValue).Cast<long>();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionsbyApplication threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public IEnumerable<EctdSubmission> GetSubmissionsbyApplicationkeyToList(long applicationKey)
        {
            IDBSubmissionService client = null;
            // This is declared outside the using so the value survives the block and is returned
            // after the timer closes. The timed span still covers the row conversion.
            IEnumerable<EctdSubmission> ret;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionsbyApplicationkeyToList"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    var dt = client.Query1DataTable(applicationKey);
                    // A null table yields a null result, not an empty list, so callers must check
                    // for null. ToList forces every row through ConvertToModel here. Mapping
                    // failures are therefore caught and logged inside the try instead of surfacing
                    // during the caller's enumeration.
                    ret = dt?.Rows.Cast<DataRow>().Select(r => r.ConvertToModel<EctdSubmission>()).ToList();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionsbyApplicationkeyToList threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }

            return ret;
        }

        public IEnumerable<long> GetApplicationKeysbyTemplate(IEnumerable<long> templateKeys)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetApplicationKeysbyTemplate"))
            {
                try
                {
                    // The string is built before the channel opens. A null templateKeys therefore
                    // throws ArgumentNullException while client is still null, leaving no channel
                    // to release. Example: keys 3, 7 and 12 give "3,7,12". An empty sequence gives
                    // an empty string, which is still sent to the service.
                    var templateKeysCsv = string.Join(",", templateKeys);
                    client = DBServiceFactory.CreateChannel();
                    // This uses the same lazy Cast<long> as GetSubmissionsbyApplication. An
                    // element type mismatch surfaces when the caller enumerates, not in this
                    // catch.
                    return client.Query1ArrayList(templateKeysCsv).Cast<long>();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationKeysbyTemplate threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public IEnumerable<long> GetNodeGroupKeys(IEnumerable<long> applicationKeys, IEnumerable<long> templateKeys)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetNodeGroupKeys"))
            {
                try
                {
                    // Both lists are joined before the channel opens, as in
                    // GetApplicationKeysbyTemplate. They are built templates first but passed
                    // application keys first, matching this method's own parameter order. Both are
                    // strings, so swapping them would still compile.
                    var templateKeysCsv = string.Join(",", templateKeys);
                    var applicationKeysCsv = string.Join(",", applicationKeys);
                    client = DBServiceFactory.CreateChannel();
                    // The result is cast lazily like the other ArrayList results; see
                    // GetSubmissionsbyApplication for when a bad element throws.
                    return client.Query2ArrayList(applicationKeysCsv, templateKeysCsv).Cast<long>();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetNodeGroupKeys threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public IEnumerable<long> GetApplicationKeysbyTemplateAndApplicationNumber(long templateKey, string applicationNumber)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetApplicationKeysbyTemplateAndApplicationNumber"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    var dt = client.Query2DataTable(templateKey, applicationNumber);
                    // Rows whose first column is DBNull are skipped rather than mapped to zero, so
                    // the result can be shorter than the row count. Every other value goes through
                    // ToString and Int64.Parse, so the column must render as a plain integer. A
                    // stored 42 gives 42, a value such as 3.5 fails with FormatException, and a
                    // value past Int64.MaxValue fails with OverflowException. A null table yields
                    // null, not an empty list. ToList runs the parse here, inside the try, so
                    // parse failures reach the handlers below.
                    return dt?.Rows.Cast<DataRow>().Where(t => t[0] != DBNull.Value).Select(t => Int64.Parse(t[0].ToString())).ToList();
                }
                catch (FormatException e)
                {
                    Log.Error("Unable to convert applicationKey column to long", e);
                    throw;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationKeysbyTemplateAndApplicationNumber threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// The Query1Int32 result is returned unchanged. Zero passes through like any other count.
        /// </summary>
        public int CountSubmissions(long applicationKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: CountSubmissions"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query1Int32(applicationKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountSubmissions threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetAllSubmissionsbyApplication(long applicationId)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetAllSubmissionsbyApplication"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetAllSubmissionsbyApplication(applicationId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsbyApplication threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetAllMetaNameValuesBySubKey(long submissionKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetAllMetaNameValuesBySubKey"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetAllMetaNameValuesBySubKey(submissionKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllMetaNameValuesBySubKey threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetEctdMetasBySubKeyAndMetaName(long submissionKey, string metadataName)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetEctdMetasBySubKeyAndMetaName"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetEctdMetasBySubKeyAndMetaName(submissionKey, metadataName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdMetasBySubKeyAndMetaName threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetAllDeletedMetasBySubKeyAndMetaName(long submissionKey, string metadataName)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetAllDeletedMetasBySubKeyAndMetaName"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetAllDeletedMetasBySubKeyAndMetaName(submissionKey, metadataName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDeletedMetasBySubKeyAndMetaName threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetAllMetaDatasBySubmissionKey(long submissionKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetAllMetaDatasBySubmissionKey"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetAllMetaDatasBySubmissionKey(submissionKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllMetaDatasBySubmissionKey threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetMappedPublicationsBySubKey(long submissionKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetMappedPublicationsBySubKey"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetMappedPublicationsBySubKey(submissionKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMappedPublicationsBySubKey threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetSubPubMappingBySubKey(long submissionKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubPubMappingBySubKey"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubPubMappingBySubKey(submissionKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubPubMappingBySubKey threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetSubmissionsInSubPubMappingContainingNoMetaData()
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionsInSubPubMappingContainingNoMetaData"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubmissionsInSubPubMappingContainingNoMetaData();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionsInSubPubMappingContainingNoMetaData threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetSubmissionsNotInSubPubMapping()
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionsNotInSubPubMapping"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubmissionsNotInSubPubMapping();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionsNotInSubPubMapping threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// The DateTime goes out unchanged. Its Kind is not adjusted here, so the caller decides
        /// whether it is local or UTC.
        /// </summary>
        public DataSet GetSubWithMDLastUpdatesAfterSpecificDateTime(DateTime lastUpdateTime)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubWithMDLastUpdatesAfterSpecificDateTime"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubWithMDLastUpdatesAfterSpecificDateTime(lastUpdateTime);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubWithMDLastUpdatesAfterSpecificDateTime threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetSubmissionsOfAnApplicationInSubPubMapping(long applicationKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionsOfAnApplicationInSubPubMapping"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubmissionsOfAnApplicationInSubPubMapping(applicationKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionsOfAnApplicationInSubPubMapping threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// names is forwarded as the given sequence. A deferred query behind it is evaluated when
        /// the call serializes it, inside the try, so its failures are logged here.
        /// </summary>
        public DataSet GetExplorerNotDefined(IEnumerable<string> names, long applicationKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetExplorerNotDefined"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetExplorerNotDefined(names, applicationKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetExplorerNotDefined threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetSequencesForReport(string applicationName)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSequencesForReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSequencesForReport(applicationName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequencesForReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }


        public DataSet GetSequencesNotDeleteForReport(string applicationName)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSequencesNotDeleteForReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSequencesNotDeleteForReport(applicationName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequencesNotDeleteForReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }


        /// <summary>
        /// sequence is a string here, whereas the existence checks take an int, so the caller
        /// formats it. The three arguments go to Query3DataTable in declared order.
        /// </summary>
        public DataTable GetSequenceStatusForReport(string application, string sequence, long sequenceStatusKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSequenceStatusForReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query3DataTable(application, sequence, sequenceStatusKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequenceStatusForReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// Region, application and sequence go to Query3DataSet in that order. All three are
        /// strings, so a swap would compile.
        /// </summary>
        public DataSet GetJPSequenceTrackingReport(string region, string application, string sequence)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetJPSequenceTrackingReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query3DataSet(region, application, sequence);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetJPSequenceTrackingReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }


        /// <summary>
        /// This takes the same three strings in the same order as GetJPSequenceTrackingReport, but
        /// returns a DataTable rather than a DataSet.
        /// </summary>
        public DataTable GetSequenceTrackingReport(string region, string application, string sequence)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSequenceTrackingReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSequenceTrackingReport(region, application, sequence);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequenceTrackingReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }


        public DataSet GetAllSubmissionsByApplicationIDReport(long applicationId)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetAllSubmissionsByApplicationIDReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetAllSubmissionsByApplicationIDReport(applicationId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsByApplicationIDReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }
        /// <summary>
        /// The list is sent as is. Its entries are strings, so the caller owns their format.
        /// </summary>
        public DataSet GetAllSubmissionsByApplicationListIDReport(List<string> arr)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetAllSubmissionsByApplicationListIDReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetAllSubmissionsByApplicationListIDReport(arr);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsByApplicationListIDReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetAllSubmissionsReport()
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetAllSubmissionsReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetAllSubmissionsReport();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// Both key lists arrive as ready strings and are forwarded unchanged. This method neither
        /// joins, trims nor validates them.
        /// </summary>
        public DataTable GetGrantedSubmissions(string userKeys, string applicationKeys)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetGrantedSubmissions"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetGrantedSubmissions(userKeys, applicationKeys);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetGrantedSubmissions threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// applicationKeys is forwarded exactly as given; no joining or validation happens here.
        /// </summary>
        public DataTable GetActiveSubmissionsFromApplicationList(string applicationKeys)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetActiveSubmissionsFromApplicationList"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetActiveSubmissionsFromApplicationList(applicationKeys);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetActiveSubmissionsFromApplicationList threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetAllSubmissionsOrderByApplicationSequenceForReport()
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetAllSubmissionsOrderByApplicationSequenceForReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetAllSubmissionsOrderByApplicationSequenceForReport();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllSubmissionsOrderByApplicationSequenceForReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public IEnumerable<long> GetSubmissionKeysWithSubmissionType(IEnumerable<long> submissionKeys, string submissionTypeName, string submissionTypeValue)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionKeysWithSubmissionType"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // submissionKeys is forwarded as given, and a deferred query is evaluated
                    // inside the try. The service already returns IEnumerable<long>, so unlike the
                    // ArrayList methods there is no cast here.
                    return client.GetSubmissionKeysWithSubmissionType(submissionKeys, submissionTypeName, submissionTypeValue);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionKeysWithSubmissionType threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public long AdjustSequenceNumber(long submissionKey, int sequenceNumber)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: AdjustSequenceNumber"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // Execute2Int64 receives key then number, and its long result is returned as
                    // is.
                    return client.Execute2Int64(submissionKey, sequenceNumber);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AdjustSequenceNumber threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public long GetPrimarySubmissionId(long applicationKey, int sequenceNumber)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetPrimarySubmissionId"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetPrimarySubmissionId(applicationKey, sequenceNumber);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPrimarySubmissionId threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetActiveSubmissions()
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetActiveSubmissions"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetActiveSubmissions();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetActiveSubmissions threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// Both dates are forwarded unchanged, with no check that actionDate precedes endDate.
        /// </summary>
        public DataSet GetSubmissionByOwner(DateTime actionDate, DateTime endDate)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionByOwner"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubmissionByOwner(actionDate, endDate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionByOwner threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// This shares its timer label with the parameterless GetSubmissions, so timing entries for
        /// the two overloads read the same. hasPermission is a long and is passed through without
        /// interpretation.
        /// </summary>
        public DataSet GetSubmissions(long userKey, string listRegion, long hasPermission)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissions"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubmissions(userKey, listRegion, hasPermission);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissions threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// isDetached is a long forwarded unchanged; this layer assigns no meaning to its values.
        /// </summary>
        public long AttachDetachSubmision(long submissionKey, long isDetached)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: AttachDetachSubmision function: AttachDetachSubmision"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.QueryAttachDetachSubmision(submissionKey, isDetached);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AttachDetachSubmision threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// sequenceNumber is a long here, while GetPrimarySubmissionId and AdjustSequenceNumber
        /// take an int.
        /// </summary>
        public DataSet GetSubmissionIDByApplicationIDImport(long applicationId, long sequenceNumber)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionIDByApplicationIDImport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubmissionIDByApplicationIDImport(applicationId, sequenceNumber);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionIDByApplicationIDImport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataSet GetSubmissionByApplicationIncludeDeleted(long applicationId)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBSubmissionRepository function: GetSubmissionByApplicationIncludeDeleted"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubmissionByApplicationIncludeDeleted(applicationId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionByApllicationkey threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// The service's long result is returned unchanged.
        /// </summary>
        public long ResoreSubmission(long submissionKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: ResoreSubmission function: ResoreSubmission"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.ResoreSubmission(submissionKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ResoreSubmission threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        public DataTable GetSubmissionInformation(long submissionKey)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: GetSubmissionInformation function: GetSubmissionInformation"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetSubmissionInformation(submissionKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSubmissionInformation threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }

        /// <summary>
        /// Neither range is checked for order or overlap; all four dates are forwarded as given.
        /// </summary>
        public DataTable GetYearOverYearDashBoardReport(DateTime firstYearStart, DateTime firstYearEnd, DateTime secondYearStart, DateTime secondYearEnd)
        {
            IDBSubmissionService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: GetYearOverYearDashBoardReport function: GetYearOverYearDashBoardReport"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.GetYearOverYearDashBoardReport(firstYearStart, firstYearEnd, secondYearStart, secondYearEnd);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetYearOverYearDashBoardReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }
        }
    }
}
