/*
 * Asynchronous service for the regional metadata of a submission. It covers retrieval, add, update
 * and delete of node groups, and content-block and document-content title updates. It also runs
 * checks that gate metadata edits, sequence numbers and application membership. Most calls return
 * Task<object>, so callers must cast the awaited result to what they expect. It is disposable.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IClientRegionalMetadata : System.IDisposable
    {
        Task<object> Retrieve(ISubmission submission, string subset);
        Task<object> Retrieve(string customMetaData, string[] param);
        Task<object> Add(IEctdApplication ectdApplication, long subId, string regionalInformation, object webMetaDataNodeGroup);
        /// <summary>
        /// This overload also takes a callback that receives a leaf object and a flag, so the
        /// caller decides how metadata leaves move.
        /// </summary>
        Task<object> Add(IEctdApplication ectdApplication, long subId, string regionalInformation, object webMetaDataNodeGroup, Action<ILeafObject, bool> moveMetadataLeaf);
        Task<object> Update(IEctdApplication ectdApplication, long subId, string regionalInformation, object webMetaDataNodeGroup);
        Task<object> Delete(IEctdApplication ectdApplication, long subId, string regionalInformation, long id);
        /// <summary>
        /// The update counterpart of the callback overload of Add.
        /// </summary>
        Task<object> Update(IEctdApplication ectdApplication, long subId, string regionalInformation, object webMetaDataNodeGroup, Action<ILeafObject, bool> moveMetadataLeaf);
        /// <summary>
        /// Deletes by id and takes a predicate over INodeGroup that decides which groups have their
        /// leaves moved out of compiled output.
        /// </summary>
        Task<object> Delete(IEctdApplication ectdApplication, long subId, string regionalInformation, long id, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc);
        /// <summary>
        /// Deletes by node-group object rather than by id; the next Delete overload takes both.
        /// </summary>
        Task<object> Delete(IEctdApplication ectdApplication, long sudId, string regionalInformation, object webMetaDataNodeGroup);
        /// <summary>
        /// Returns a Task&lt;bool&gt; for one node group key and metadata name of the current
        /// submission.
        /// </summary>
        Task<bool> isAllowShowWarningMessageWhenInheritMetadata(ISubmission currentSubmission, long nodeGroupKey, string metaDataName);
        Task<object> GetDescriptiveObjects(string region, string version);
        Task<bool> CreateContentBlocks(IEctdApplication ectdApplication, long subId);
        Task<object> GetChangedDocumentContentTitle(IEctdApplication ectdApplication, long subId);
        Task<object> UpdateDocumentContentTitle(IEctdApplication ectdApplication, long subId);
        Task<object> GetAllChangedContentBlockTitle(IEctdApplication ectdApplication, long subId);
        Task<object> UpdateContentBlockTitle(IEctdApplication ectdApplication, long subId, long nodeGroupKey, string titleName, string nTitle);
        Task<object> HandleJPFDApplication(ISubmission currentSubmission, string fdFilePath);
        Task<object> Delete(IEctdApplication ectdApplication, long subId, string regionalInformation, long id, object webMetaDataNodeGroup);
        /// <summary>
        /// Unlike the other checks this one yields a Task&lt;string&gt; rather than a bool.
        /// </summary>
        Task<string> IsAllowForRemoveNonPrimaryFromGroupSubmission(IEctdApplication ectdApplication, long noneApplicationKey, ISubmission sub);
        Task<bool> CheckApplcationLevel(ISubmission currentSubmission, object webMetaDataNodeGroup);
        Task<object> CheckRegulatoryActivityLevel(ISubmission currentSubmission, object metadata, string oldValue);
        Task<object> CheckExistedSequenceNumber(object webMetaDataNodeGroup);
        Task<bool> CheckApplicationContainLeafs(ISubmission submission, string applicationNumber);
        Task<bool> CheckM11FormContainsLeafs(ISubmission submission, long nodeGroupKey);
        /// <summary>
        /// CanUpdateMetaData and CanAddNewMetaData take the same model object and give separate
        /// answers for update and add.
        /// </summary>
        Task<bool> CanUpdateMetaData(ISubmission submission, object model);
        Task<bool> CanAddNewMetaData(ISubmission submission, object model);
        Task<object> RetrieveDraftMetadataFlag(ISubmission submission);
        Task<object> UpdateDraftMetadataFlag(ISubmission submission);
    }
}
