/*
 * Extends the driver contract with further operations on folders, renditions, generic objects and
 * volumes, plus capability and limit queries. As in the base contract, nearly every operation
 * takes a DmsCredential first and answers with a typed response wrapper. WCF identifies operations
 * by name across the whole inherited contract, so variants carry suffixes such as WithDepth or
 * WithFields instead of being overloads. For the same reason, none of these names may repeat a
 * name from IDmsDriverService.
 */
using System.Collections.Generic;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;

namespace VELTATIA.TRS.WCF.DMS.Contract
{
    /// <summary>
    /// The operations a driver offers beyond IDmsDriverService; DmsBaseRepository casts its
    /// driver channel to this contract to reach them.
    /// </summary>
    [ServiceContract]
    public interface IDmsDriver : IDmsDriverService
    {
        /// <summary>
        /// The four FolderListGetFolderInfos operations differ only in the optional depth and
        /// fields arguments. All four return ListDmsFolderInfoResponse.
        /// </summary>
        [OperationContract]
        ListDmsFolderInfoResponse FolderListGetFolderInfos(DmsCredential credential, IList<DmsFolder> folderList);

        [OperationContract]
        ListDmsFolderInfoResponse FolderListGetFolderInfosWithDepth(DmsCredential credential, IList<DmsFolder> folderList, int depth);

        [OperationContract]
        ListDmsFolderInfoResponse FolderListGetFolderInfosWithFields(DmsCredential credential, IList<DmsFolder> folderList, DmsFolderInfoFields fields);

        [OperationContract]
        ListDmsFolderInfoResponse FolderListGetFolderInfosWithDepthAndFields(DmsCredential credential, IList<DmsFolder> folderList, int depth, DmsFolderInfoFields fields);

        /// <summary>
        /// Both folderList and list are sent, but only a VoidResponse comes back. Called through a
        /// WCF channel, both arrive as serialized copies, so any change made to folderList stays on
        /// the service side.
        /// </summary>
        [OperationContract]
        VoidResponse FolderListAddRange(DmsCredential credential, IList<DmsFolder> folderList, IList<DmsFolder> list);

        /// <summary>
        /// The name, content type, native type and initial version all arrive as plain strings, and
        /// no type in this signature constrains their values.
        /// </summary>
        [OperationContract]
        DmsFileResponse FolderCreateFile(DmsCredential credential, DmsFolder folder, string name, string contentType, string nativeType, string initialVersion);

        [OperationContract]
        DmsFileResponse FolderGetDmsFileFromPath(DmsCredential credential, DmsFolder folder, string path, string contentType);

        [OperationContract]
        ListDmsVersionResponse FolderGetAllVersions(DmsCredential credential, DmsFolder folder);

        [OperationContract]
        ListDmsVersionResponse FolderGetCurrentVersions(DmsCredential credential, DmsFolder folder);

        [OperationContract]
        ListDmsVersionResponse FolderGetLatestVersions(DmsCredential credential, DmsFolder folder);

        [OperationContract]
        ListDmsFolderResponse FolderGetFolders(DmsCredential credential, DmsFolder folder);

        [OperationContract]
        ListDmsDocumentResponse FolderGetDocuments(DmsCredential credential, DmsFolder folder);

        /// <summary>
        /// Capability and limit getters. Each takes only the credential and wraps a bool or an int,
        /// so a caller reads the value out of the response object.
        /// </summary>
        [OperationContract]
        BoolResponse GetCanSupportPageCount(DmsCredential credential);

        [OperationContract]
        BoolResponse GetSlashNotAllowedInSingleFolderName(DmsCredential credential);

        [OperationContract]
        IntResponse GetMaxPathLength(DmsCredential credential);

        [OperationContract]
        IntResponse GetMaxFileNameLength(DmsCredential credential);

        [OperationContract]
        BoolResponse GetCanSupportExecute(DmsCredential credential);

        [OperationContract]
        BoolResponse GetIsVDMSupported(DmsCredential credential);

        /// <summary>
        /// Driver, volume and path arrive as three separate strings, and the combined name comes
        /// back in CombineFullNameResponse. Compare SplitFullName in the base contract, which takes
        /// a single name string.
        /// </summary>
        [OperationContract]
        CombineFullNameResponse CombineFullName(DmsCredential credential, string driver, string volume, string path);

        [OperationContract]
        VoidResponse SetNTFSReadOnlyRecursive(DmsCredential credential, string volume, string folderPath);

        [OperationContract]
        ListDmsObjectInfoResponse ReadDataObjectInfos(DmsCredential credential, IList<DmsDataObject> dataObjects);

        [OperationContract]
        VoidResponse Refresh(DmsCredential credential);

        [OperationContract]
        DmsVolumeResponse GetVolume(DmsCredential credential, string name);

        [OperationContract]
        DmsFolderResponse SelectSingleFolder(DmsCredential credential, string fullName);

        /// <summary>
        /// Unlike VolumeLogin in the base contract, this operation takes an objectId instead of a
        /// user name and password, and it returns an IntResponse.
        /// </summary>
        [OperationContract]
        IntResponse VolumeTryLogin(DmsCredential credential, DmsVolume volume, string objectId);

        /// <summary>
        /// Rendition-list counterparts of the version-list operations in the base contract. They
        /// take the renditions and, here, a DmsDocumentInfoFields selection.
        /// </summary>
        [OperationContract]
        ListDmsDocumentInfoResponse RenditionListGetRenditionInfosWithFields(DmsCredential credential, IList<DmsRendition> renditionList, DmsDocumentInfoFields fields);

        [OperationContract]
        VoidResponse RenditionListAddRange(DmsCredential credential, IList<DmsRendition> renditionList, IList<DmsRendition> list);

        /// <summary>
        /// Fetches a rendition by its numeric key alone, without any folder or volume argument.
        /// </summary>
        [OperationContract]
        DmsRenditionResponse GetByRenditionKey(DmsCredential credential, long dmsRenditionKey);

        [OperationContract]
        VoidResponse RenditionDelete(DmsCredential credential, DmsRendition rendition);

        [OperationContract]
        VoidResponse RenditionRefresh(DmsCredential credential, DmsRendition rendition);

        /// <summary>
        /// These operations work on the general DmsObject type. ObjectSaveAttrChanges and
        /// ObjectImport take an attribute list, while ObjectRevokeAttrChanges takes only the
        /// object. ObjectImport alone returns a ListLogEntryResponse.
        /// </summary>
        [OperationContract]
        DmsObjectResponse ObjectGetParent(DmsCredential credential, DmsObject obj);

        [OperationContract]
        VoidResponse ObjectSaveAttrChanges(DmsCredential credential, DmsObject obj, IList<DmsAttributeInfo> attributes);

        [OperationContract]
        VoidResponse ObjectRevokeAttrChanges(DmsCredential credential, DmsObject obj);

        [OperationContract]
        ListLogEntryResponse ObjectImport(DmsCredential credential, DmsObject obj, IList<DmsAttributeInfo> attributes);

        [OperationContract]
        VoidResponse ObjectDelete(DmsCredential credential, DmsObject obj);

        [OperationContract]
        VoidResponse ObjectRefresh(DmsCredential credential, DmsObject obj);

        /// <summary>
        /// Returns general DmsObject entries, whereas FolderGetFolders and FolderGetDocuments
        /// return typed folder and document lists.
        /// </summary>
        [OperationContract]
        ListDmsObjectResponse FolderGetChildren(DmsCredential credential, DmsFolder folder);
    }
}
