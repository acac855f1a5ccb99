/*
 * Declares asynchronous client operations on a publication's regional metadata. These operations
 * retrieve, add, update and delete entries, fetch descriptive objects for a region and version,
 * and create and retitle content blocks and document content. Each member returns a Task, and most
 * results are typed as object, so callers must cast them to the type the implementation produces.
 * The interface extends IDisposable, so whoever creates an instance must dispose it.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface IClientRegionalMetadata : IDisposable
    {
        Task<object> Retrieve(IPublication publication, string subset);

        /// <summary>
        /// This overload takes no publication, only a custom metadata name and its parameters.
        /// </summary>
        Task<object> Retrieve(string customMetaData, string[] param);

        Task<object> Retrieve(IPublication publication, string customMetaData, string[] param);

        Task<object> Add(IPublication publication, string regionalInformation, object webPubMetaDataEntry);

        Task<object> Update(IPublication publication, string regionalInformation, object webPubMetaDataEntry);

        Task<object> Delete(IPublication publication, string regionalInformation, long id);

        Task<object> Delete(IPublication publication, string regionalInformation, long id, object webPubMetaDataEntry);

        /// <summary>
        /// This Update overload also takes a callback that receives a leaf object and a flag.
        /// </summary>
        Task<object> Update(IPublication publication, string regionalInformation, object webPubMetaDataEntry, Action<ILeafObject, bool> moveMetadataLeaf);

        /// <summary>
        /// This Delete overload takes a predicate over node groups in place of a metadata entry.
        /// </summary>
        Task<object> Delete(IPublication publication, string regionalInformation, long id, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc);

        Task<object> GetDescriptiveObjects(string region, string version);

        Task<bool> CreateContentBlocks(IPublication publication);

        Task<object> GetChangedDocumentContentTitle(IPublication publication);

        Task<object> UpdateDocumentContentTitle(IPublication publication);

        Task<object> GetAllChangedContentBlockTitle(IPublication publication);

        Task<object> UpdateContentBlockTitle(IPublication publication, long nodeGroupKey, string titleName, string nTitle);

        Task<object> HandleJPFDApplication(IPublication publication, string fdFilePath);

        Task<bool> IsSubmissionModeEnabled(IPublication pub, string subTypeCode, bool isFdrd);
    }
}
