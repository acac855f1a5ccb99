using VELTATIA.TRS.Common.Data.Domain;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBLeafNodeRepository : DBBaseRepository<IDBLeafNodeServiceFactory, IDBLeafNodeService>, IDBLeafNodeRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(EctdLeafnode param)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: AddNew"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    long? result = service.AddNew(param);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public bool ContainsLeaf(long submissionId, string href)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: ContainsLeaf"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    bool result = service.Query2Bool(submissionId, href);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ContainsLeaf threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: Delete"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    long? result = service.Delete(param);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public EctdLeafnode Find(long param)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: Find"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    EctdLeafnode result = service.Find(param);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public long GetLeafFromHRef(long submissionId, string href)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafFromHRef"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    long? result = service.Query2Long(submissionId, href);
                    return result.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafFromHRef threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public long GetLeafFromHRefAndFolderNodeTemplateId(long submissionId, string href, string folderNodeTemplateId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafFromHRefAndFolderNodeTemplateId"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    long? result = service.GetLeafFromHRefFolderNodeTemplateId(submissionId, href, folderNodeTemplateId);
                    return result.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafFromHRefAndFolderNodeTemplateId threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafNodesbyFolderKey(long folderNodeKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafNodesbyFolderKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafNodesbyFolderKey(folderNodeKey);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafNodesbyFolderKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public ArrayList GetLifecycleOrigin(long applicationID, long submissionId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLifecycleOrigin"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    ArrayList result = service.Query2ArrayList(applicationID, submissionId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLifecycleOrigin threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public bool HasDependentLeaf(long applicationId, long submissionId, long leafId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: HasDependentLeaf"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    bool result = service.Query3Bool(applicationId, submissionId, leafId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("HasDependentLeaf threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafsbyKeys(IEnumerable<long> leafNodeKeys)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafsbyKeys"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafsbyKeys(leafNodeKeys);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafsbyKeys threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafsbyRefKey(long referenceLeafNodeKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafsbyRefKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafsbyRefKey(referenceLeafNodeKey);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafsbyRefKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafsbySubmissionandNodeStatus(long submissionKey, IEnumerable<long> leafNodeStatuses)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafsbySubmissionandNodeStatus"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafsbySubmissionandNodeStatus(submissionKey, leafNodeStatuses);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafsbySubmissionandNodeStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafsbySubmissionNodeStatusandHref(long submissionKey, IEnumerable<long> leafNodeStatuses, string xlinkHref)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafsbySubmissionNodeStatusandHref"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafsbySubmissionNodeStatusandHref(submissionKey, leafNodeStatuses, xlinkHref);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafsbySubmissionNodeStatusandHref threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet RetrieveAll()
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: RetrieveAll"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.RetrieveAll();
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("RetrieveAll threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public IList<long> GetLeafKeysBySubmissionAndLeafId(long submissionId, string leafId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafKeysBySubmissionAndLeafId"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    IList<long> result = service.GetLeafKeysBySubmissionAndLeafId(submissionId, leafId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafKeysBySubmissionAndLeafId threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public IList<long> GetLeafKeysBySubmissionAndLeafIdPreserveLeafID(long submissionId, string leafId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafKeysBySubmissionAndLeafIdPreserveLeafID"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    IList<long> result = service.GetLeafKeysBySubmissionAndLeafIdPreserveLeafID(submissionId, leafId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafKeysBySubmissionAndLeafIdPreserveLeafID threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet RetrieveLeafsBySubmissionAndLeafAndLeafNode(long submissionId, string leafId, long leafNodeKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: RetrieveLeafsBySubmissionAndLeafAndLeafNode"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.Query3DataSet(submissionId, leafId, leafNodeKey);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("RetrieveLeafsBySubmissionAndLeafAndLeafNode threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public long? Update(EctdLeafnode param)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: Update"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    long? result = service.Update(param);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public int GetReferencedLeafCount(long referenceLeafNodeKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetReferencedLeafCount"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    int result = service.Query1Int32(referenceLeafNodeKey);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetReferencedLeafCount threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetSequenceandXlinkhrefforApplication(string volume, string initialId, string versionLabel, string contentType, long id)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetSequenceandXlinkhrefforApplication"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetSequenceandXlinkhrefforApplication(volume, initialId, versionLabel, contentType, id);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequenceandXlinkhrefforApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetSequenceandXlinkhrefforSubmission(string volume, string initialId, string versionLabel, string contentType, long id)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetSequenceandXlinkhrefforSubmission"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetSequenceandXlinkhrefforSubmission(volume, initialId, versionLabel, contentType, id);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSequenceandXlinkhrefforSubmission threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public int CountLeafsbyStudyandApplication(string studyId, long applicationId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: CountLeafsbyStudyandApplication"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    int result = service.CountLeafsbyStudyandApplication(studyId, applicationId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountLeafsbyStudyandApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public int CountLeafsbyStudyandSubmission(string studyId, long submissionId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: CountLeafsbyStudyandSubmission"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    int result = service.CountLeafsbyStudyandSubmission(studyId, submissionId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountLeafsbyStudyandSubmission threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public int CountLeafsbyStudyandFolder(string studyId, long folderKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: CountLeafsbyStudyandFolder"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    int result = service.CountLeafsbyStudyandFolder(studyId, folderKey);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountLeafsbyStudyandFolder threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafNodes(bool includeParent, long applicationId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafNodes"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafNodes(includeParent, applicationId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafNodes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafNodesbyApplication(long applicationId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafNodesbyApplication"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafNodesbyApplication(applicationId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafNodesbyApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafNodesByApplicationIncludePrimary(long applicationId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafNodesByApplicationIncludePrimary"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafNodesByApplicationIncludePrimary(applicationId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafNodesByApplicationIncludePrimary threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafNodesbyParentTemplate(long applicationId, string parentTemplateNodeId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafNodesbyParentTemplate"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.Execute2DataSet(applicationId, parentTemplateNodeId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafNodesbyParentTemplate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafNodesbyTemplate(long applicationId, string templateNodeId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafNodesbyTemplate"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafNodesbyTemplate(applicationId, templateNodeId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafNodesbyTemplate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafandFolderKey(string studyId, long applicationId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafandFolderKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafandFolderKey(studyId, applicationId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafandFolderKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetReferenceLeafNodes(long leafId, long submisionId = 0)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetReferenceLeafNodes"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetReferenceLeafNodes(leafId, submisionId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetReferenceLeafNodes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataTable GetELNERENTitles(long applicationId, int sequenceNumber)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetELNERENTitles"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataTable result = service.Query2DataTable(applicationId, sequenceNumber);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetELNERENTitles threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public bool IsExistEctdLeafWithRenditionKey(long submissionKey, long renditionKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: IsExistEctdLeafWithRenditionKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    bool result = service.IsExistEctdLeafWithRenditionKey(submissionKey, renditionKey);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsExistEctdLeafWithRenditionKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public long GetLifeCycleOriginSubmissionKey(long appId, long renditionKey, long leafNodeKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLifeCycleOriginSubmissionKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    long? result = service.Query3Long(appId, renditionKey, leafNodeKey);
                    return result.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLifeCycleOriginSubmissionKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafNodeByLifeCycleOrigin(long lifeCycleOriginLeafKey, long submissionKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafNodeByLifeCycleOrigin"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafNodeByLifeCycleOrigin(lifeCycleOriginLeafKey, submissionKey);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafNodeByLifeCycleOrigin threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public long GetDmsRenditionKeyByLeafNodeKey(long leafNodeKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetDmsRenditionKeyByLeafNodeKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    long? result = service.Query1Long(leafNodeKey);
                    return result.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsRenditionKeyByLeafNodeKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataTable GetLeafInfo(long leafId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafInfo"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataTable result = service.GetLeafInfo(leafId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafInfo threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataSet GetLeafNodesIncludePrimary(bool includeParent, long applicationId)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafNodesIncludePrimary"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataSet result = service.GetLeafNodesIncludePrimary(includeParent, applicationId);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafNodesIncludePrimary threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public long? GetLeafNodeStatus(long leafNodeKey)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafNodeStatus"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    long? result = service.GetLeafNodeStatus(leafNodeKey);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafNodeStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataTable GetLeafType(List<long> leafNodeKeys)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafType"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataTable result = service.GetLeafType(leafNodeKeys);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafType threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataTable GetNumberOfFilesInSequence(long applicationKey, long sequenceNumber)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetNumberOfFilesInSequence"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataTable result = service.GetNumberOfFilesInSequence(applicationKey, sequenceNumber);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetNumberOfFilesInSequence threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public long ReplaceLeafNodes(IDictionary<long, string> param, string column)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: ReplaceLeafNodes"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    long result = service.ReplaceLeafNodes(param, column);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ReplaceLeafNodes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }

        public DataTable GetLeafInfoByDocId(IDictionary<string, string> docIds, string appName, int sequenceNumber)
        {
            IDBLeafNodeService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafNodeRepository function: GetLeafInfoByDocId"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    DataTable result = service.GetLeafInfoByDocId(docIds, appName, sequenceNumber);
                    return result;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLeafInfoByDocId threw exception: ", ex);
                    throw;
                }
                finally
                {
                    service?.Dispose();
                }
            }
        }
    }
}
