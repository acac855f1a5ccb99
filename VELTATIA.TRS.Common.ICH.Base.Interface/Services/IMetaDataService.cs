/*
 * Declares the service that loads, adds, updates, deletes and reorders metadata for substances,
 * products, indications, novel excipients and excipients within a submission. Load members return
 * nested lists of IMetaData, the Related loads take a nested list that was already loaded, and the
 * writers take an ISubmission plus the field values. Update and delete members receive the
 * leaf-moving logic from the caller as a delegate rather than owning it. The service is
 * IDisposable, so callers release it with Dispose or a using block when they are done.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System.Collections.Generic;
using System.Collections;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Integration.Core;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Interface.Services
{
    public interface IMetaDataService : IDisposable
    {
        /// <summary>
        /// Region and Version are settable state on the service; none of the members below takes a
        /// region or version argument.
        /// </summary>
        string Region { get; set; }
        string Version { get; set; }
        /// <summary>
        /// Each of these loads takes a non-generic CollectionBase and a type string, and returns a
        /// list of lists of IMetaData.
        /// </summary>
        List<List<IMetaData>> LoadSubstance(CollectionBase ichNgCollection, string typeICH);
        List<List<IMetaData>> LoadProduct(CollectionBase ichNgCollection, string typeICH);
        List<List<IMetaData>> LoadIndication(CollectionBase ichNgCollection, string typeICH);
        List<List<IMetaData>> LoadRelatedIndication(CollectionBase ichNgCollection, string typeICH);
        /// <summary>
        /// The three Related loads take a nested list returned by an earlier load as their second
        /// argument, so that load must run first.
        /// </summary>
        List<List<IMetaData>> LoadRelatedSubstance(CollectionBase ichngCollection, List<List<IMetaData>> substances, string typeICH);
        List<List<IMetaData>> LoadRelatedProduct(CollectionBase ichngCollection, List<List<IMetaData>> products, string typeICH);
        List<List<IMetaData>> LoadRelatedProduct32(CollectionBase ichngCollection, List<List<IMetaData>> product32, string typeICH);
        List<List<IMetaData>> LoadNovel(CollectionBase ichNgCollection, string typeICH);
        List<List<IMetaData>> Load32AProduct(CollectionBase ichNgCollection, string typeICH);
        /// <summary>
        /// Unlike the other loads, this one is keyed by a product id string and the current
        /// submission rather than by a collection and type.
        /// </summary>
        List<List<IMetaData>> LoadExcipient(string productId, ISubmission currentSubmission);
        /// <summary>
        /// GetEAEUMetaDataValues below has the same signature; both return untyped
        /// List&lt;object&gt; values for a metadata name.
        /// </summary>
        List<object> GetMetaDataValues(string metadataName);
        List<object> GetEAEUMetaDataValues(string metadataName);
        List<string> AddSubstance(string substance, string manufacturer, string folderName,
            ISubmission currentSubmission, string mappingName);
        int CountNg32ax(string substance, string manufacturer, ISubmission currentSubmission);
        List<string> AddICHData(string substance, string manufacturer, string folderName, ISubmission currentSubmission, string mappingName);
        /// <summary>
        /// AddICHSameData has a second overload further down, and the compiler tells them apart by
        /// arity: this one takes five arguments and the product one takes seven.
        /// </summary>
        List<string> AddICHSameData(string substance, string manufacturer, string folderName, ISubmission currentSubmission, string mappingName);
        bool AddICHProduct32Data(string product, string substance, string dosageForm, string dosageStrength, string manufacturer, string folderName, ISubmission currentSubmission);
        /// <summary>
        /// name2 to name5 default to null, so BuildIndicationDefaultFolderName("x") passes x and
        /// four nulls. C# bakes default values into each call site, so changing a default requires
        /// callers to be recompiled.
        /// </summary>
        string BuildIndicationDefaultFolderName(string name1, string name2 = null, string name3 = null, string name4 = null, string name5 = null);
        List<string> AddICHIndication(string indication, string folderName, ISubmission currentSubmission);
        List<string> AddICHNovelExcipient(string indication, string folderName, ISubmission currentSubmission);
        bool CheckUpdateFolderNameSubstance(ISubmission currentSubmission, string newFolderName, string[] metadats);
        /// <summary>
        /// The Action&lt;ILeafObject, bool&gt; callback comes from the caller; when and how often
        /// it runs is up to the implementation.
        /// </summary>
        bool UpdateSubstance(string substance, string manufacturer, string folderName, ISubmission currentSubmission,
            bool userModify, NodeGroupCollection nodeGroups, Action<ILeafObject, bool> MoveMetadataLeafFunc);
        bool CanAddMetadata(ISubmission submission, string typeICH);
        bool RecCanUpdateMetadata(IFolderObject folder);
        List<string> AddICHDataProduct(string product, string dosageForm, string dosageStrength, string manufacturer, string folderName,
            ISubmission currentSubmission, string mappingName);
        List<string> ModifyICHDataProduct(string product, string dosageForm, string dosageStrength, string manufacturer, string folderName,
            ISubmission currentSubmission, NodeGroupCollection nodeGroupId, Action<ILeafObject, bool> MoveMetadataLeafFunc, bool userModify);
        /// <summary>
        /// Returns long, while the indication, novel and substance deletes return bool; the
        /// Predicate&lt;INodeGroup&gt; is supplied by the caller.
        /// </summary>
        long DeleteICHDataProduct(ISubmission currentSubmission, string nodeGroupId, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc);
        List<string> AddICHSameData(string product, string dosageForm, string dosageStrength, string manufacturer, string folderName,
            ISubmission currentSubmission, string mappingName);
        int CountNg32axProduct(string product, string dosageForm, string dosageStrength, string manufacturer, ISubmission currentSubmission);
        List<string> AddICHDataExcipient(string excipient, string folderName, ISubmission currentSubmission, string productId);
        /// <summary>
        /// Takes the excipient's node group id as a long and a separate nodeGroupId as a string,
        /// the same pair that DeleteICHDataExcipient uses.
        /// </summary>
        List<string> ModifyICHDataExcipient(string excipient, string folderName, long excipientNodeGroupId, ISubmission currentSubmission, string nodeGroupId,
            Action<ILeafObject, bool> MoveMetadataLeafFunc);
        long DeleteICHDataExcipient(long excipientNodeGroupId, ISubmission currentSubmission, string nodeGroupId, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc);
        bool CheckUpdateFolderNameProduct(ISubmission currentSubmission, string newFolderName, string[] metadats);
        bool CanUpdateMetadata(NodeGroupCollection nodeGroups);
        NodeGroupCollection GetNodeGroups(ISubmission currentSubmission, string stringNodeGroup);
        bool UpdateIndication(string indicationId, string indication, string folderNameId, string folderName,
            ISubmission currentSubmission, bool userModify, NodeGroupCollection nodeGroups, Action<ILeafObject, bool> MoveMetadataLeafFunc);
        /// <summary>
        /// Folder-name checks come in two shapes: these take a NodeGroupCollection, while the
        /// substance, product and novel variants take a string array.
        /// </summary>
        bool CheckUpdateFolderName(ISubmission currentSubmission, string newFolderName, NodeGroupCollection nodegroups);
        bool CheckUpdateFolderNameProduct32(ISubmission currentSubmission, string newFolderName, NodeGroupCollection nodegroups);
        bool UpdateNovelExcipient(string excipientId, string excipient, string folderNameId, string folderName,
            ISubmission currentSubmission, bool userModify, string[] metadatas, Action<ILeafObject, bool> MoveMetadataLeafFunc);
        bool CheckUpdateFolderNameNovel(ISubmission currentSubmission, string newFolderName, string[] metadats);
        /// <summary>
        /// Takes each of six fields as a value and id pair, for example product with productId,
        /// followed by the submission, user flag, collection and callback.
        /// </summary>
        bool UpdateProduct32(string product, string productId, string substance, string substanceId, string dosageForm, string dosageFormId,
            string dosageStrength, string dosageStrengthId, string manufacturer, string manufacturerId, string folderName, string folderNameId,
            ISubmission currentSubmission, bool userModify, NodeGroupCollection ngCollections, Action<ILeafObject, bool> MoveMetadataLeafFunc);
        bool DeleteIndication(ISubmission currentSubmission, string nodegroupCollection, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc);
        bool DeleteNovelExcipient(ISubmission currentSubmission, string nodegroupCollection, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc);
        bool DeleteSubstance(ISubmission currentSubmission, string nodegroupCollection, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc);
        bool DeleteProduct32(ISubmission currentSubmission, string stringNodeGroup,
            Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc);
        List<bool> GetElementStatusProduct32(string product, string substance, string dosageForm, string dosageStrength, string manufacturer,
            string folderName, NodeGroupCollection ngCollection, bool checkAdd, ISubmission currentSubmission);
        /// <summary>
        /// Both Allow members return int rather than bool, so callers compare the result against
        /// codes that the implementation defines.
        /// </summary>
        int AllowSaveMetadataInherit(ISubmission currentSubmission, string stringNodeGroup);
        int AllowModifyMetadata(ISubmission currentSubmission, string stringNodeGroup);
        /// <summary>
        /// Every UpdateSortOrder member takes an int operation whose meaning the implementation
        /// defines; the excipient variant also needs a nodeGroupId.
        /// </summary>
        bool UpdateSortOrderICH(string product, string substance, string dosageForm, string dosageStrength, string manufacturer,
            string folderName, ISubmission currentSubmission, int operation);
        bool UpdateSortOrderSubstance(string substance, string manufacturer, string folderName,
            ISubmission currentSubmission, int operation);
        bool UpdateSortOrderIndication(string indication, string folderName, ISubmission currentSubmission, int operation);
        bool UpdateSortOrderNovel(string novel, string folderName, ISubmission currentSubmission, int operation);
        bool UpdateSortOrderProductICH(string product, string dosageForm, string dosageStrength, string manufacturer,
           string folderName, ISubmission currentSubmission, int operation);
        bool UpdateSortOrderExcipientICH(string excipient, string folderName, ISubmission currentSubmission, int operation, string nodeGroupId);
        bool ProductMetadataEmpty(string product, string dosageForm, string dosageStrength, string manufacturer);
        /// <summary>
        /// CanAddExcipient and CanUpdateExcipient take the four product fields plus a
        /// NodeGroupCollection; the update check also takes the excipient's long node group id.
        /// </summary>
        bool CanAddExcipient(string product, string dosageForm, string dosageStrength, string manufacturer, NodeGroupCollection ngCollection);
        bool CanUpdateExcipient(long excipientNodeGroupId, string product, string dosageForm, string dosageStrength, string manufacturer,
            NodeGroupCollection ngCollection);
        /// <summary>
        /// Maps one NodeGroupCollection to another and takes no submission argument.
        /// </summary>
        NodeGroupCollection GetSubstanceNodeGroups(NodeGroupCollection ngCollection);
    }
}
