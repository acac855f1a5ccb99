/*
 * Declares the operations a DMS driver answers over WCF: volumes, folders, documents, versions,
 * renditions, files, attributes, credentials, search and raw queries, plus capability getters.
 * Almost every operation takes a DmsCredential first and returns a response wrapper from
 * ServiceObjects. The exceptions are the operations that take one request object, GetConfigValue,
 * which takes only a key, and GetNativeUrlRepository, which returns a bare string. Operation names
 * must be unique here and in the IDmsDriver extension, which is why related variants carry
 * suffixes. Only members marked OperationContract become operations, so the inherited Dispose is
 * not one.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;

namespace VELTATIA.TRS.WCF.DMS.Contract
{
    /// <summary>
    /// The service contract of a DMS driver. Every driver (File System, Documentum, ...) is a
    /// service of its own behind one endpoint; DmsBaseRepository talks to it through this contract.
    /// </summary>
    [ServiceContract]
    public interface IDmsDriverService : IDisposable
    {
        /// <summary>
        /// Both forms filter by contentTypes. The WithContentTypes form adds a
        /// DmsDocumentInfoFields argument, so its suffix does not mark the content types, which
        /// both already take.
        /// </summary>
        [OperationContract]
        ListDmsDocumentInfoResponse VersionListGetRenditionInfos(DmsCredential credential, IList<DmsVersion> versionList, IList<ContentType> contentTypes);

        [OperationContract]
        ListDmsDocumentInfoResponse VersionListGetRenditionInfosWithContentTypes(DmsCredential credential, IList<DmsVersion> versionList, IList<ContentType> contentTypes, DmsDocumentInfoFields fields);

        /// <summary>
        /// The ListAddRange operations share one shape: the target list, the items to add, and a
        /// VoidResponse. Through a channel the target list is a serialized copy, so additions are
        /// not sent back to the caller.
        /// </summary>
        [OperationContract]
        VoidResponse VersionListAddRange(DmsCredential credential, IList<DmsVersion> versionList, IList<DmsVersion> list);

        [OperationContract]
        VoidResponse VersionCreatePDFRendition(DmsCredential credential, DmsVersion version);

        /// <summary>
        /// Takes one request object and returns VoidMessageResponse. VersionCreatePDFRendition
        /// above instead passes the credential and the version directly.
        /// </summary>
        [OperationContract]
        VoidMessageResponse VersionCreateRendition(VersionCreateRenditionRequest request);

        [OperationContract]
        DmsRenditionResponse VersionGetRendition(DmsCredential credential, DmsVersion version, ContentType contentType);

        [OperationContract]
        ListDmsVersionResponse RenditionListGetVersions(DmsCredential credential, IList<DmsRendition> renditionList);

        [OperationContract]
        DmsVersionResponse RenditionGetVersion(DmsCredential credential, DmsRendition rendition);

        /// <summary>
        /// Three reads of one rendition: a DmsFile, a checksum string and a StreamResponse. Each
        /// takes only the credential and the rendition.
        /// </summary>
        [OperationContract]
        DmsFileResponse RenditionGetFile(DmsCredential credential, DmsRendition rendition);

        [OperationContract]
        StringResponse RenditionGetChecksum(DmsCredential credential, DmsRendition rendition);

        [OperationContract]
        StreamResponse RenditionGetStream(DmsCredential credential, DmsRendition dmsRendition);

        [OperationContract]
        ListDmsDocumentResponse RenditionListGetDocuments(DmsCredential credential, IList<DmsRendition> renditionList);

        [OperationContract]
        ListDmsDocumentInfoResponse RenditionListGetRenditionInfos(DmsCredential credential, IList<DmsRendition> renditionList);

        /// <summary>
        /// FileInfo is not imported from System.IO here, so it resolves to a type in one of the
        /// project namespaces this file uses.
        /// </summary>
        [OperationContract]
        DmsRenditionResponse FolderCreateRendition(DmsCredential credential, DmsFolder folder, FileInfo file, string path, DocumentType documentType, NextVersion nextVersion);

        /// <summary>
        /// The stream and attribute forms of rendition creation each take a single request object
        /// and return CreateRenditionWithResponse. Everything they need travels in that one
        /// argument.
        /// </summary>
        [OperationContract]
        CreateRenditionWithResponse FolderCreateRenditionWithStream(FolderCreateRenditionWithStreamRequest request);

        [OperationContract]
        CreateRenditionWithResponse FolderCreateRenditionWithAttributes(FolderCreateRenditionWithAttributesRequest request);

        /// <summary>
        /// The WithDocumentType form adds a DocumentType filter, while the plain form below takes
        /// only the folder and path.
        /// </summary>
        [OperationContract]
        DmsRenditionResponse FolderSelectSingleCurrentRenditionWithDocumentType(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType);

        [OperationContract]
        DmsRenditionResponse FolderSelectSingleCurrentRendition(DmsCredential credential, DmsFolder folder, string path);

        /// <summary>
        /// The two flags choose which kinds of child are considered.
        /// </summary>
        [OperationContract]
        BoolResponse FolderHasChildren(DmsCredential credential, DmsFolder folder, bool includeFiles, bool includeFolders);

        /// <summary>
        /// Takes a string-to-string dictionary and returns its answer as a StringResponse.
        /// </summary>
        [OperationContract]
        StringResponse FolderDownloadFileCollection(DmsCredential credential, DmsFolder folder, Dictionary<string, string> fileList);

        /// <summary>
        /// FileGetAttributes starts from a DmsFile and ObjectGetAttributes from a DmsObjectInfo.
        /// Both return ListDmsAttributeResponse.
        /// </summary>
        [OperationContract]
        ListDmsAttributeResponse FileGetAttributes(DmsCredential credential, DmsFile file);

        [OperationContract]
        ListDmsAttributeResponse ObjectGetAttributes(DmsCredential credential, DmsObjectInfo objInfo);

        /// <summary>
        /// Compound queries start from a DmsFile. The rendition-set forms also take customColumns,
        /// which FileGetCompoundChildren and FileGetCompoundFolders do not.
        /// </summary>
        [OperationContract]
        ListDmsFileResponse FileGetCompoundChildren(DmsCredential credential, DmsFile file);

        [OperationContract]
        DmsVersionResponse FileGetVersion(DmsCredential credential, DmsFile file);

        /// <summary>
        /// Three of the six compound rendition queries. The other three, for current-version
        /// primary renditions, all renditions at the current version and all-version primary
        /// renditions, appear further down with the same parameters.
        /// </summary>
        [OperationContract]
        ListDmsFileResponse FileGetCompoundAllRenditionsFromAllVersions(DmsCredential credential, DmsFile dmsFile, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsFileResponse FileGetCompoundPdfRenditionsAtCurrentVersion(DmsCredential credential, DmsFile dmsFile, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsFileResponse FileGetCompoundPdfRenditionsFromAllVersions(DmsCredential credential, DmsFile dmsFile, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsFolderResponse FileGetCompoundFolders(DmsCredential credential, DmsFile dmsFile);

        /// <summary>
        /// Document reads: all versions, the file, and the current or latest version, each taking
        /// only the credential and the document.
        /// </summary>
        [OperationContract]
        ListDmsVersionResponse DocumentGetAllVersions(DmsCredential credential, DmsDocument document);

        [OperationContract]
        DmsFileResponse DocumentGetFile(DmsCredential credential, DmsDocument document);

        [OperationContract]
        DmsVersionResponse DocumentGetCurrentVersion(DmsCredential credential, DmsDocument document);

        [OperationContract]
        DmsVersionResponse DocumentGetLatestVersion(DmsCredential credential, DmsDocument document);

        [OperationContract]
        VoidResponse DocumentListAddRange(DmsCredential credential, IList<DmsDocument> dmsDocuments, IList<DmsDocument> list);

        [OperationContract]
        VoidResponse DocumentDelete(DmsCredential credential, DmsDocument document);

        /// <summary>
        /// Check-in goes through request objects, and the content-type form has its own request and
        /// response types. Check-out, and undo further down, take the credential and the document
        /// directly.
        /// </summary>
        [OperationContract]
        DocumentCheckInResponse DocumentCheckIn(DocumentCheckInRequest dmsRequest);

        [OperationContract]
        DocumentCheckInWithContentTypeResponse DocumentCheckInWithContentType(DocumentCheckInWithContentTypeRequest dmsRequest);

        [OperationContract]
        VoidResponse DocumentCheckOut(DmsCredential credential, DmsDocument document);

        /// <summary>
        /// The volume-level rendition creator also takes one request object and shares
        /// CreateRenditionWithResponse with the folder, document and file forms.
        /// </summary>
        [OperationContract]
        CreateRenditionWithResponse VolumeCreateRendition(VolumeCreateRenditionRequest volumeCreateRenditionRequest);

        [OperationContract]
        DmsFolderResponse VolumeSelectSingleFolder(DmsCredential credential, DmsVolume volume, string path);

        /// <summary>
        /// Finds a document on a volume by initialID. VolumeGetDmsVersions and VolumeGetDmsVersion
        /// further down take the same id plus a label list.
        /// </summary>
        [OperationContract]
        DmsDocumentResponse VolumeGetDmsDocument(DmsCredential credential, DmsVolume volume, string initialID);

        [OperationContract]
        ListAttributeTypeResponse VolumeGetAttributes(DmsCredential credential, DmsVolume volume, string nativeDocType);

        [OperationContract]
        ListDocumentTypeResponse VolumeGetDocumentTypes(DmsCredential credential, DmsVolume volume);

        /// <summary>
        /// Lists folder names under parentPath and has its own response type instead of a shared
        /// wrapper.
        /// </summary>
        [OperationContract]
        VolumeGetFolderNamesResponse VolumeGetFolderNames(DmsCredential credential, DmsVolume dmsVolume, string parentPath);

        [OperationContract]
        StringResponse VolumeDownloadFolder(DmsCredential credential, DmsVolume dmsVolume, string folderPath);

        /// <summary>
        /// Selected children arrive as two string arrays, one for folders and one for files. The
        /// plain VolumeDownloadFolder above takes only the folder path, and both return a
        /// StringResponse.
        /// </summary>
        [OperationContract]
        StringResponse VolumeDownloadFolderSelectedChildren(DmsCredential credential, DmsVolume dmsVolume, string folderPath, string[] folderList, string[] fileList);

        /// <summary>
        /// Version reads: primary rendition, document type, implicit label, content types and all
        /// renditions, each taking only the credential and the version.
        /// </summary>
        [OperationContract]
        DmsRenditionResponse VersionGetPrimaryRendition(DmsCredential credential, DmsVersion version);

        [OperationContract]
        DocumentTypeResponse VersionGetDocumentType(DmsCredential credential, DmsVersion version);

        [OperationContract]
        ImplicitLabelResponse VersionGetImplicitLabel(DmsCredential credential, DmsVersion version);

        [OperationContract]
        ListContentTypeResponse VersionGetContentTypes(DmsCredential credential, DmsVersion version);

        [OperationContract]
        ListDmsRenditionResponse VersionRenditions(DmsCredential credential, DmsVersion version);

        /// <summary>
        /// Besides the leading credential, these take a further credential next to credentialList.
        /// It arrives as credential2 or, in CredentialListAdd, as domain, userName, password and
        /// path strings.
        /// </summary>
        [OperationContract]
        VoidResponse CredentialListAddWithCredential(DmsCredential credential, IList<DmsCredential> credentialList, DmsCredential credential2);

        /// <summary>
        /// Adds a validate flag and returns its own response type instead of VoidResponse.
        /// </summary>
        [OperationContract]
        CredentialListAddWithValidateResponse CredentialListAddWithValidate(DmsCredential credential, IList<DmsCredential> credentialList, DmsCredential credential2, bool validate);

        [OperationContract]
        VoidResponse CredentialListAdd(DmsCredential credential, IList<DmsCredential> credentialList, string domain, string userName, string password, string path);

        /// <summary>
        /// Takes baseDirectoryNames together with a path and returns DmsCredentialListResponse.
        /// </summary>
        [OperationContract]
        DmsCredentialListResponse CredentialListSelectCredentials(DmsCredential credential, IList<DmsCredential> credentialList, IList<string> baseDirectoryNames, string path);

        /// <summary>
        /// AttributeListSave takes only the list, unlike AttributeListAddRange, which also takes
        /// the items to add.
        /// </summary>
        [OperationContract]
        VoidResponse AttributeListSave(DmsCredential credential, IList<DmsAttribute> attributeList);

        [OperationContract]
        VoidResponse AttributeListAddRange(DmsCredential credential, IList<DmsAttribute> attributeList, IList<DmsAttribute> list);

        /// <summary>
        /// Two lookups in an attribute list, one by name string and one by AttributeType. Both
        /// return a single DmsAttributeResponse.
        /// </summary>
        [OperationContract]
        DmsAttributeResponse AttributeListGetAttributeWithName(DmsCredential credential, IList<DmsAttribute> attributeList, string name);

        [OperationContract]
        DmsAttributeResponse AttributeListGetAttribute(DmsCredential credential, IList<DmsAttribute> attributeList, AttributeType attributeType);

        [OperationContract]
        ListDmsAttributeInfoResponse AttributeListGetAttributeInfos(DmsCredential credential, IList<DmsAttribute> attributeList);

        /// <summary>
        /// Reads from a DmsDocumentInfo: its attributes, its labels and its content type.
        /// </summary>
        [OperationContract]
        ListDmsAttributeInfoResponse DocumentInfoGetAttributes(DmsCredential credential, DmsDocumentInfo documentInfo);

        [OperationContract]
        ListLabelResponse DocumentInfoGetLabels(DmsCredential credential, DmsDocumentInfo documentInfo);

        [OperationContract]
        ContentTypeResponse DocumentInfoGetContentType(DmsCredential credential, DmsDocumentInfo documentInfo);

        /// <summary>
        /// The content-type form calls its string objectName rather than path and adds a
        /// ContentType filter.
        /// </summary>
        [OperationContract]
        ListDmsDocumentResponse FolderSelectDocuments(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType);

        [OperationContract]
        ListDmsDocumentResponse FolderSelectDocumentsWithContentType(DmsCredential credential, DmsFolder folder, string objectName, DocumentType documentType, ContentType contentType);

        /// <summary>
        /// Six folder queries cross two version scopes, current and all, with three rendition
        /// choices: primary, all, or the listed contentTypes. Every one also takes fields and
        /// customColumns.
        /// </summary>
        [OperationContract]
        ListDmsDocumentInfoResponse FolderGetCurrentVersionPrimaryRenditionInfos(DmsCredential credential, DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsDocumentInfoResponse FolderGetCurrentVersionAllRenditionInfos(DmsCredential credential, DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsDocumentInfoResponse FolderGetCurrentVersionRenditionInfos(DmsCredential credential, DmsFolder folder, IList<ContentType> contentTypes, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsDocumentInfoResponse FolderGetAllVersionPrimaryRenditionInfos(DmsCredential credential, DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsDocumentInfoResponse FolderGetAllVersionAllRenditionInfos(DmsCredential credential, DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsDocumentInfoResponse FolderGetAllVersionRenditionInfos(DmsCredential credential, DmsFolder folder, IList<ContentType> contentTypes, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns);

        /// <summary>
        /// One form selects by a single ImplicitLabel and the WithLabels form by a list of Label.
        /// The same split recurs in FolderSelectSingleVersion, FolderContains and the
        /// VersionListSelect operations.
        /// </summary>
        [OperationContract]
        ListDmsVersionResponse FolderSelectVersions(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType, ImplicitLabel label);

        [OperationContract]
        ListDmsVersionResponse FolderSelectVersionsWithLabels(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType, IList<Label> labels);

        /// <summary>
        /// FolderCreateFolders takes a concrete List&lt;string&gt; rather than an IList and returns
        /// a list of folders. The NativeType form takes a name instead of a path.
        /// </summary>
        [OperationContract]
        DmsFolderResponse FolderCreateFolder(DmsCredential credential, DmsFolder folder, string path);

        [OperationContract]
        ListDmsFolderResponse FolderCreateFolders(DmsCredential credential, DmsFolder folder, List<string> paths);

        [OperationContract]
        DmsFolderResponse FolderCreateFolderWithNativeType(DmsCredential credential, DmsFolder folder, string name, string nativeType);

        [OperationContract]
        DmsDocumentResponse FolderCreateDocument(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType);

        /// <summary>
        /// FolderRename returns a DmsFolderResponse, whereas FileRename further down returns only a
        /// VoidResponse.
        /// </summary>
        [OperationContract]
        DmsFolderResponse FolderRename(DmsCredential credential, DmsFolder folder, string newName);

        /// <summary>
        /// The sources arrive as a volume string and a list of path strings, the destination as a
        /// DmsFolder. The answer is a list of strings.
        /// </summary>
        [OperationContract]
        ListStringResponse CopyToFolder(DmsCredential credential, string sourceVolume, List<string> listPath, DmsFolder desFolder, bool isDeleteSourceObject);

        /// <summary>
        /// TrashRetrieve takes a folder and a type string. TrashRestore and TrashErase act on one
        /// DmsFile each and answer with a bool.
        /// </summary>
        [OperationContract]
        ListDmsObjectResponse TrashRetrieve(DmsCredential credential, DmsFolder folder, string type);

        [OperationContract]
        BoolResponse TrashRestore(DmsCredential credential, DmsFile file);

        [OperationContract]
        BoolResponse TrashErase(DmsCredential credential, DmsFile file);

        /// <summary>
        /// Current-version selection by path, with or without a DocumentType filter, returning
        /// either a list or a single version.
        /// </summary>
        [OperationContract]
        ListDmsVersionResponse FolderSelectCurrentVersions(DmsCredential credential, DmsFolder folder, string path);

        [OperationContract]
        ListDmsVersionResponse FolderSelectCurrentVersionsWithDocumentType(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType);

        [OperationContract]
        DmsVersionResponse FolderSelectSingleCurrentVersion(DmsCredential credential, DmsFolder folder, string path);

        [OperationContract]
        DmsVersionResponse FolderSelectSingleCurrentVersionWithDocumentType(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType);

        /// <summary>
        /// Same initialID-plus-labels arguments; the first returns a list of versions and the
        /// second a single version.
        /// </summary>
        [OperationContract]
        ListDmsVersionResponse VolumeGetDmsVersions(DmsCredential credential, DmsVolume volume, string initialID, IList<Label> labels);

        [OperationContract]
        DmsVersionResponse VolumeGetDmsVersion(DmsCredential credential, DmsVolume volume, string initialID, IList<Label> labels);

        /// <summary>
        /// Derives a content type from a file name on the given volume.
        /// </summary>
        [OperationContract]
        ContentTypeResponse VolumeGetContentType(DmsCredential credential, DmsVolume volume, string filename);

        [OperationContract]
        NativeDocTypesResponse VolumeGetNativeDocTypes(DmsCredential credential, DmsVolume volume);

        [OperationContract]
        DmsFolderResponse VolumeGetRootFolder(DmsCredential credential, DmsVolume volume);

        /// <summary>
        /// Volume-list lookups, one by volume name and one by objectID, each returning one
        /// DmsVolumeResponse.
        /// </summary>
        [OperationContract]
        DmsVolumeResponse VolumeListGetVolume(DmsCredential credential, IList<DmsVolume> volumeList, string volumeName);

        [OperationContract]
        DmsVolumeResponse VolumeListFindVolumeFromID(DmsCredential credential, IList<DmsVolume> volumeList, string objectID);

        [OperationContract]
        VoidResponse VolumeListAddRangeOfVolumes(DmsCredential credential, IList<DmsVolume> volumeList, IList<DmsVolume> list);

        /// <summary>
        /// The @ lets the keyword bool serve as a parameter name. It is not part of the name, so
        /// the operation's parameter is called bool.
        /// </summary>
        [OperationContract]
        VoidResponse VolumeLogin(DmsCredential credential, DmsVolume volume, string username, string password, bool @bool);

        [OperationContract]
        VoidResponse VolumeLogout(DmsCredential credential, DmsVolume volume);

        [OperationContract]
        DmsFolderResponse VolumeCreateFolder(DmsCredential credential, DmsVolume volume, string fullName, string nativeType);

        /// <summary>
        /// The Cascade form adds a cascade flag and names its path fullPath; the plain form above
        /// names it fullName.
        /// </summary>
        [OperationContract]
        DmsFolderResponse VolumeCreateFolderCascade(DmsCredential credential, DmsVolume volume, string fullPath, bool cascade, string nativeType);

        [OperationContract]
        StringResponse VolumeGetLoginTicket(DmsCredential credential, DmsVolume volume);

        [OperationContract]
        VoidResponse DocumentUndoCheckOut(DmsCredential credential, DmsDocument document);

        [OperationContract]
        VoidResponse DocumentRefresh(DmsCredential credential, DmsDocument document);

        /// <summary>
        /// Converts the value string into an ImplicitLabel in the context of the given document.
        /// </summary>
        [OperationContract]
        ImplicitLabelResponse DocumentToImplicitLabel(DmsCredential credential, DmsDocument document, string value);

        /// <summary>
        /// Three ways to add a rendition to a document. The direct form takes a FileInfo,
        /// NextVersion and ContentType, and the attribute and stream forms take request objects.
        /// </summary>
        [OperationContract]
        DmsRenditionResponse DocumentCreateRendition(DmsCredential credential, DmsDocument document, FileInfo file, NextVersion nextVersion, ContentType contentType);

        [OperationContract]
        CreateRenditionWithResponse DocumentCreateRenditionWithAttributes(DocumentCreateRenditionWithAttributesRequest request);

        [OperationContract]
        CreateRenditionWithResponse DocumentCreateRenditionWithStream(DocumentCreateRenditionWithStreamRequest request);

        /// <summary>
        /// Takes a localPath string and returns a StreamResponse.
        /// </summary>
        [OperationContract]
        StreamResponse DocumentGetDmsBinaryWriter(DmsCredential credential, DmsDocument document, string localPath);

        [OperationContract]
        VoidResponse CredentialListAddRange(DmsCredential credential, IList<DmsCredential> credentialList, IList<DmsCredential> credentials);

        /// <summary>
        /// CredentialListValidate and the WithPath and WithCredential checks take an
        /// ISecureCredential, which is the only use of the security interface namespace here.
        /// </summary>
        [OperationContract]
        CredentialListValidateResponse CredentialListValidate(DmsCredential credential, IList<DmsCredential> credentialList, ISecureCredential credential2);

        /// <summary>
        /// Four permission checks on a single DmsRights value. The target is given either by path
        /// or by volume and objectID, optionally with a further credential.
        /// </summary>
        [OperationContract]
        BoolResponse CredentialListIsAllowed(DmsCredential credential, IList<DmsCredential> credentialList, string path, DmsRights right);

        [OperationContract]
        BoolResponse CredentialListIsAllowedWithObjectId(DmsCredential credential, IList<DmsCredential> credentialList, string volume, string objectID, DmsRights right);

        [OperationContract]
        BoolResponse CredentialListIsAllowedWithPath(DmsCredential credential, IList<DmsCredential> credentialList, ISecureCredential credential2, string path, DmsRights right);

        [OperationContract]
        BoolResponse CredentialListIsAllowedWithCredential(DmsCredential credential, IList<DmsCredential> credentialList, ISecureCredential credential2, string volume, string objectID, DmsRights right);

        /// <summary>
        /// Single-version selection with one implicit label or with a list of labels, in addition
        /// to path and DocumentType.
        /// </summary>
        [OperationContract]
        DmsVersionResponse FolderSelectSingleVersion(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType, ImplicitLabel label);

        [OperationContract]
        DmsVersionResponse FolderSelectSingleVersionLabelList(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType, IList<Label> labels);

        /// <summary>
        /// The NoDocumentType form drops the DocumentType argument but keeps the ContentType
        /// filter.
        /// </summary>
        [OperationContract]
        ListDmsRenditionResponse FolderSelectRenditionsNoDocumentType(DmsCredential credential, DmsFolder folder, string path, ContentType contentType);

        [OperationContract]
        ListDmsRenditionResponse FolderSelectRenditions(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType, ContentType contentType);

        /// <summary>
        /// The recursive flag is passed to the driver as given.
        /// </summary>
        [OperationContract]
        VoidResponse FolderDelete(DmsCredential credential, DmsFolder folder, bool recursive);

        [OperationContract]
        BoolResponse FolderContains(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType);

        [OperationContract]
        BoolResponse FolderContainsWithLabels(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType, IList<Label> labels);

        /// <summary>
        /// The content-type form again calls its string objectName where the plain form calls it
        /// path.
        /// </summary>
        [OperationContract]
        DmsDocumentResponse FolderSelectSingleDocumentWithContentType(DmsCredential credential, DmsFolder folder, string objectName, DocumentType documentType, ContentType contentType);

        [OperationContract]
        DmsDocumentResponse FolderSelectSingleDocument(DmsCredential credential, DmsFolder folder, string path, DocumentType documentType);

        [OperationContract]
        DmsFolderResponse FolderSelectSingleFolder(DmsCredential credential, DmsFolder folder, string path);

        /// <summary>
        /// The only single-rendition selection that takes a DocumentType, a label list and a
        /// ContentType together.
        /// </summary>
        [OperationContract]
        DmsRenditionResponse FolderSelectSingleRendition(DmsCredential credential, DmsFolder folder, string objectName, DocumentType documentType, IList<Label> labels, ContentType contentType);

        [OperationContract]
        DmsRenditionResponse FolderCreateRenditionWithContentType(DmsCredential credential, DmsFolder folder, FileInfo file, string objectName, DocumentType documentType, NextVersion nextVersion, ContentType contentType);

        /// <summary>
        /// Same as FileGetChecksum further down but without its contentType string.
        /// </summary>
        [OperationContract]
        StringResponse FileGetChecksumNoContentype(DmsCredential credential, DmsFile file);

        /// <summary>
        /// FileGetFileVersionLabel picks one file by a version label string, while
        /// FileGetAllFilesVersion and FileGetAllVersions return every version as files or as
        /// versions.
        /// </summary>
        [OperationContract]
        DmsFileResponse FileGetFileVersionLabel(DmsCredential credential, DmsFile file, string versionLabel);

        [OperationContract]
        ListDmsFileResponse FileGetAllFilesVersion(DmsCredential credential, DmsFile file);

        [OperationContract]
        ListDmsVersionResponse FileGetAllVersions(DmsCredential credential, DmsFile file);

        [OperationContract]
        StringResponse FileGetChecksum(DmsCredential credential, DmsFile file, string contentType);

        /// <summary>
        /// The three file reads take request objects and return StreamMessageResponse. The two
        /// content-type forms share the FileGetFileWithContentTypeRequest type.
        /// </summary>
        [OperationContract]
        StreamMessageResponse FileGetFile(FileGetFileRequest request);

        [OperationContract]
        StreamMessageResponse FileGetFileWithContentTypeEx(FileGetFileWithContentTypeRequest request);

        [OperationContract]
        StreamMessageResponse FileGetFileWithContentType(FileGetFileWithContentTypeRequest request);

        /// <summary>
        /// Returns a DateTimeResponse for the given file and content type.
        /// </summary>
        [OperationContract]
        DateTimeResponse FileGetModifiedTime(DmsCredential credential, DmsFile file, string contentType);

        /// <summary>
        /// FileCheckIn passes a NextVersion directly, while the WithPath form and FileAddRendition
        /// take request objects and return VoidMessageResponse.
        /// </summary>
        [OperationContract]
        VoidResponse FileCheckIn(DmsCredential credential, DmsFile file, NextVersion nextVersion);

        [OperationContract]
        VoidMessageResponse FileCheckInWithPath(FileCheckInWithPathRequest request);

        [OperationContract]
        VoidMessageResponse FileAddRendition(FileAddRenditionRequest request);

        /// <summary>
        /// Takes one name string and returns a SplitFullNameResponse.
        /// </summary>
        [OperationContract]
        SplitFullNameResponse SplitFullName(DmsCredential credential, string name);

        [OperationContract]
        BoolResponse VolumeHasAccess(DmsCredential credential, DmsVolume volume, string path);

        /// <summary>
        /// The only operation returning a bare string, so there is no response wrapper for a caller
        /// to inspect.
        /// </summary>
        [OperationContract]
        string GetNativeUrlRepository(DmsCredential credential, DmsFile dmsFile);

        /// <summary>
        /// The only operation that takes no credential, only the key.
        /// </summary>
        [OperationContract]
        StringResponse GetConfigValue(string key);

        /// <summary>
        /// Three invalid-character lists, for names in general, for file names and for folder
        /// names, each wrapped in ListCharResponse.
        /// </summary>
        [OperationContract]
        ListCharResponse GetInvalidNameChars(DmsCredential credential);

        [OperationContract]
        ListCharResponse GetInvalidFileNameChars(DmsCredential credential);

        [OperationContract]
        ListCharResponse GetInvalidFolderNameChars(DmsCredential credential);

        /// <summary>
        /// Capability getters. Each takes only the credential and wraps a bool.
        /// </summary>
        [OperationContract]
        BoolResponse GetCanSupportDocumentType(DmsCredential credential);

        [OperationContract]
        BoolResponse GetCanSupportAttribute(DmsCredential credential);

        [OperationContract]
        BoolResponse GetCanSupportVersion(DmsCredential credential);

        [OperationContract]
        ListDmsCredentialResponse GetDmsCredentials(DmsCredential credential);

        /// <summary>
        /// Returns the driver's crypto provider data in its own response type.
        /// </summary>
        [OperationContract]
        CryptoProviderDataResponse GetCryptoProviderData(DmsCredential credential);

        [OperationContract]
        BoolResponse GetVersioningControllable(DmsCredential credential);

        /// <summary>
        /// Duplication checks for file names and folder names come back in separate response types.
        /// </summary>
        [OperationContract]
        FileNameDuplicationCheckResponse GetFileNameDuplicationChecks(DmsCredential credential);

        [OperationContract]
        FolderNameDuplicationCheckResponse GetFolderNameDuplicationChecks(DmsCredential credential);

        [OperationContract]
        BoolResponse GetWindowsAuthEnabled(DmsCredential credential);

        [OperationContract]
        BoolResponse GetIsCaseSensitive(DmsCredential credential);

        [OperationContract]
        BoolResponse GetIsRequiredLoginLocation(DmsCredential credential);

        [OperationContract]
        BoolResponse GetCanSupportCustomColumn(DmsCredential credential);

        [OperationContract]
        VoidResponse FileCheckOut(DmsCredential credential, DmsFile file);

        [OperationContract]
        VoidResponse FileUndoCheckOut(DmsCredential credential, DmsFile file);

        /// <summary>
        /// FileCopyTo takes a docType string that FileMoveTo does not. Both return a
        /// DmsFileResponse.
        /// </summary>
        [OperationContract]
        DmsFileResponse FileCopyTo(DmsCredential credential, DmsFile sourceFile, DmsFolder targetLocation, string objectName, string docType, string initialVersion);

        [OperationContract]
        DmsFileResponse FileMoveTo(DmsCredential credential, DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion);

        [OperationContract]
        VoidResponse FileRename(DmsCredential credential, DmsFile file, string desPath);

        /// <summary>
        /// Both searches take the same parameters, a folder, a pattern, a subfolder flag and a
        /// DisplayMode, and return ListDmsDocumentInfoResponse.
        /// </summary>
        [OperationContract]
        ListDmsDocumentInfoResponse FileSearch(DmsCredential credential, DmsFolder folder, string searchPattern, bool includeSubFolder, DisplayMode displayMode);

        [OperationContract]
        ListDmsDocumentInfoResponse FileAndFolderSearch(DmsCredential credential, DmsFolder folder, string searchPattern, bool includeSubFolder, DisplayMode displayMode);

        /// <summary>
        /// dmsFilefile is the DMS file and file is the FileInfo to add, with the same NextVersion
        /// and ContentType arguments as DocumentCreateRendition.
        /// </summary>
        [OperationContract]
        DmsRenditionResponse FileCreateRendition(DmsCredential credential, DmsFile dmsFilefile, FileInfo file, NextVersion nextVersion, ContentType contentType);

        [OperationContract]
        CreateRenditionWithResponse FileCreateRenditionWithStream(FileCreateRenditionWithStreamRequest request);

        /// <summary>
        /// Takes the file and the isReadOnly flag and returns a VoidResponse.
        /// </summary>
        [OperationContract]
        VoidResponse FileSetReadOnly(DmsCredential credential, DmsFile file, bool isReadOnly);

        /// <summary>
        /// The remaining three compound rendition queries, with the same DmsFile and customColumns
        /// parameters as the earlier three.
        /// </summary>
        [OperationContract]
        ListDmsFileResponse FileGetCompoundCurrentVersionPrimaryRendition(DmsCredential credential, DmsFile dmsFile, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsFileResponse FileGetCompoundAllRenditionsAtCurrentVersion(DmsCredential credential, DmsFile dmsFile, IList<DmsCustomColumn> customColumns);

        [OperationContract]
        ListDmsFileResponse FileGetCompoundAllVersionsPrimaryRendition(DmsCredential credential, DmsFile dmsFile, IList<DmsCustomColumn> customColumns);

        /// <summary>
        /// VolumeGetSearchCriteria returns attribute types for a volume, while
        /// GetContentTypesConfigs returns strings and takes only the credential.
        /// </summary>
        [OperationContract]
        ListAttributeTypeResponse VolumeGetSearchCriteria(DmsCredential credential, DmsVolume volume);

        [OperationContract]
        ListStringResponse GetContentTypesConfigs(DmsCredential credential);

        /// <summary>
        /// searchKey and searchValue are typed object. Whatever is passed must be a type the
        /// contract's serializer knows, or the call fails before it reaches the driver.
        /// </summary>
        [OperationContract]
        ListDmsVersionResponse VolumeSearchByKeyValue(DmsCredential credential, DmsVolume volume, object searchKey, object searchValue, DmsFolder searchFolder);

        /// <summary>
        /// Two searches on a native document type: one on a single attribute with a
        /// ComparisonOperator and a value, the other with a list of SearchCondition and a
        /// DisplayMode.
        /// </summary>
        [OperationContract]
        ListDmsVersionResponse VolumeSearchWithOperator(DmsCredential credential, DmsVolume volume, string nativeDocType, AttributeType attributeType, ComparisonOperator comparisonOperator, string value);

        [OperationContract]
        ListDmsDocumentInfoResponse VolumeSearch(DmsCredential credential, DmsVolume volume, string nativeDocType, IList<SearchCondition> searchConditions, DisplayMode displayMode);

        /// <summary>
        /// Extension-to-content-type mapping returns a list of strings, while the reverse mapping
        /// returns a single string.
        /// </summary>
        [OperationContract]
        ListStringResponse VolumeDosExt2ContentType(DmsCredential credential, DmsVolume volume, string dosExtension);

        [OperationContract]
        StringResponse VolumeContentType2DosExt(DmsCredential credential, DmsVolume volume, string contentType);

        /// <summary>
        /// VolumeGetAttributeList returns attribute names as strings for a native document type.
        /// VolumeIsSubType answers whether docType falls under superType.
        /// </summary>
        [OperationContract]
        ListStringResponse VolumeGetAttributeList(DmsCredential credential, DmsVolume volume, string nativeDocType);

        [OperationContract]
        BoolResponse VolumeIsSubType(DmsCredential credential, DmsVolume volume, string docType, string superType);

        /// <summary>
        /// Takes a volume and objectID where VersionCreatePDFRendition takes a DmsVersion.
        /// </summary>
        [OperationContract]
        VoidResponse VolumeCreatePDFRendition(DmsCredential credential, DmsVolume volume, string objectID);

        /// <summary>
        /// Looks up a default document type for a dmsType string. VolumeCreateDocument creates a
        /// document from a full name and a DocumentType.
        /// </summary>
        [OperationContract]
        StringResponse VolumeGetDefaultDocTypeForDmsObject(DmsCredential credential, DmsVolume volume, string dmsType);

        [OperationContract]
        DmsDocumentResponse VolumeCreateDocument(DmsCredential credential, DmsVolume volume, string fullName, DocumentType documentType);

        /// <summary>
        /// Selection within a version list, with one ImplicitLabel or a list of Label, returning
        /// one version or many.
        /// </summary>
        [OperationContract]
        DmsVersionResponse VersionListSelectSingleVersion(DmsCredential credential, IList<DmsVersion> versionList, ImplicitLabel label);

        [OperationContract]
        DmsVersionResponse VersionListSelectSingleVersionWithLabels(DmsCredential credential, IList<DmsVersion> versionList, IList<Label> labels);

        [OperationContract]
        ListDmsVersionResponse VersionListSelectVersions(DmsCredential credential, IList<DmsVersion> versionList, ImplicitLabel label);

        [OperationContract]
        ListDmsVersionResponse VersionListSelectVersionsWithLabels(DmsCredential credential, IList<DmsVersion> versionList, IList<Label> labels);

        /// <summary>
        /// From versions back to their documents and files: a list form for many versions, single
        /// forms for one.
        /// </summary>
        [OperationContract]
        ListDmsDocumentResponse VersionListGetDocuments(DmsCredential credential, IList<DmsVersion> versionList);

        [OperationContract]
        DmsDocumentResponse VersionGetDocument(DmsCredential credential, DmsVersion version);

        [OperationContract]
        DmsFileResponse VersionGetFile(DmsCredential credential, DmsVersion version);

        /// <summary>
        /// Primary-rendition and all-rendition infos for a version list, each with or without a
        /// DmsDocumentInfoFields selection.
        /// </summary>
        [OperationContract]
        ListDmsDocumentInfoResponse VersionListGetPrimaryRenditionInfos(DmsCredential credential, IList<DmsVersion> versionList);

        [OperationContract]
        ListDmsDocumentInfoResponse VersionListGetPrimaryRenditionInfosWithFields(DmsCredential credential, IList<DmsVersion> versionList, DmsDocumentInfoFields fields);

        [OperationContract]
        ListDmsDocumentInfoResponse VersionListGetAllRenditionInfos(DmsCredential credential, IList<DmsVersion> versionList);

        [OperationContract]
        ListDmsDocumentInfoResponse VersionListGetAllRenditionInfosWithFields(DmsCredential credential, IList<DmsVersion> versionList, DmsDocumentInfoFields fields);

        /// <summary>
        /// Returns a volume relation as a StringResponse. VolumeGetDmsFolders lists folders under a
        /// path.
        /// </summary>
        [OperationContract]
        StringResponse VolumeGetRelation(DmsCredential credential, DmsVolume volume);

        [OperationContract]
        ListDmsFolderResponse VolumeGetDmsFolders(DmsCredential credential, DmsVolume volume, string path);

        /// <summary>
        /// Three deletes on a volume: a folder with a cascade flag, a file, and a file with an
        /// allVersion flag.
        /// </summary>
        [OperationContract]
        VoidResponse VolumeDeleteWithCascade(DmsCredential credential, DmsVolume volume, DmsFolder dmsFolder, bool cascade);

        [OperationContract]
        VoidResponse VolumeDelete(DmsCredential credential, DmsVolume volume, DmsFile dmsFile);

        [OperationContract]
        VoidResponse VolumeDeleteWithAllVersion(DmsCredential credential, DmsVolume volume, DmsFile dmsFile, bool allVersion);

        /// <summary>
        /// Three object lookups on a volume: two by objectID and one by initialID plus a version
        /// label.
        /// </summary>
        [OperationContract]
        DmsObjectResponse VolumeGetDmsObject(DmsCredential credential, DmsVolume volume, string objectID);

        [OperationContract]
        DmsObjectResponse VolumeGetDmsObjectFromID(DmsCredential credential, DmsVolume volume, string objectID);

        [OperationContract]
        DmsObjectResponse VolumeGetDmsObjectFromLabel(DmsCredential credential, DmsVolume volume, string initialID, string versionLabel);

        /// <summary>
        /// Resolves a path and content type to a DmsFile on the volume.
        /// </summary>
        [OperationContract]
        DmsFileResponse VolumeGetDmsFileFromPath(DmsCredential credential, DmsVolume volume, string path, string contentType);

        /// <summary>
        /// The three query operations take the query text as one string. Only ExecuteQuery names a
        /// volume, and the results come back as a DataTable, an object and an int respectively.
        /// </summary>
        [OperationContract]
        DataTableResponse ExecuteQuery(DmsCredential credential, DmsVolume volume, string queryString);

        [OperationContract]
        ObjectResponse ExecuteScalar(DmsCredential credential, string queryString);

        [OperationContract]
        IntResponse ExecuteNonQuery(DmsCredential credential, string queryString);

        /// <summary>
        /// Report the driver's instance name and its name, each as a StringResponse.
        /// </summary>
        [OperationContract]
        StringResponse GetInstanceName(DmsCredential credential);

        [OperationContract]
        StringResponse GetName(DmsCredential credential);

        /// <summary>
        /// Further capability getters, each a BoolResponse, alongside GetSearchCriteria, which
        /// returns strings.
        /// </summary>
        [OperationContract]
        BoolResponse GetCanSupportSearchFreeText(DmsCredential credential);

        [OperationContract]
        BoolResponse GetIsVolumeSearchCriteria(DmsCredential credential);

        [OperationContract]
        BoolResponse GetCanSupportRendition(DmsCredential credential);

        [OperationContract]
        BoolResponse GetCanSupportDirectCopy(DmsCredential credential);

        [OperationContract]
        ListStringResponse GetSearchCriteria(DmsCredential credential);

        /// <summary>
        /// Lists the driver's volumes and needs only the credential.
        /// </summary>
        [OperationContract]
        ListDmsVolumeResponse GetVolumes(DmsCredential credential);
    }
}
