/*
 * Declares the full set of operations one DMS repository offers, on top of the properties,
 * getters, core, execute and registration contracts it inherits, and it is disposable. Members are
 * grouped by name prefix: Attribute, Credential, Document, File, Folder, Rendition, Version and
 * Volume. Each member takes the object or list it acts on as its first argument instead of being a
 * method on that object. CanSupport and Is properties expose capabilities. Content comes in as a
 * Stream, a FileInfo or a local path, and results come back as domain objects, lists or info
 * records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using FileInfo = VELTATIA.TRS.WCF.DMS.Domain.FileInfo;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsRepository : IDmsRepositoryProperties, IDmsRepositoryGetters, IDmsRepositoryCore, IDmsExecute, IDmsUnityRegistration, IDisposable
    {
        /// <summary>
        /// Like every ListAddRange member here, this takes the list being added to first and the
        /// source list second.
        /// </summary>
        void AttributeListAddRange(IList<DmsAttribute> attributeList, IList<DmsAttribute> list);
        /// <summary>
        /// Looks up one attribute in the list by AttributeType; AttributeListGetAttributeWithName
        /// does the same by name.
        /// </summary>
        DmsAttribute AttributeListGetAttribute(IList<DmsAttribute> attributeList, AttributeType attributeType);
        /// <summary>
        /// Produces DmsAttributeInfo records, the same type that ObjectSaveAttrChanges accepts.
        /// </summary>
        IList<DmsAttributeInfo> AttributeListGetAttributeInfos(IList<DmsAttribute> attributeList);
        DmsAttribute AttributeListGetAttributeWithName(IList<DmsAttribute> attributeList, string name);
        /// <summary>
        /// Takes only the list, with no owning object passed as a separate argument.
        /// </summary>
        void AttributeListSave(IList<DmsAttribute> attributeList);
        /// <summary>
        /// Checks a task name against a target folder; PerformBatchTask at the end of the interface
        /// takes the same kind of task string.
        /// </summary>
        bool CanSupportBatchTask(string task, string targetFolder);
        /// <summary>
        /// These read-only flags report features of the repository; CanSupportExecute sits beside
        /// the inherited IDmsExecute members that run query strings.
        /// </summary>
        bool CanSupportCache { get; }
        bool CanSupportCustomColumn { get; }
        bool CanSupportExecute { get; }
        bool CanSupportPageCount { get; }
        bool CanSupportVersion { get; }
        bool CanSupportViewVolumeProperties { get; }
        /// <summary>
        /// Combines driver, volume and path, returning a bool and writing the combined name to
        /// fullName.
        /// </summary>
        bool CombineFullName(string driver, string volume, string path, out string fullName);
        /// <summary>
        /// Copies the listed paths from a named source volume into desFolder; isDeleteSourceObject
        /// selects whether the sources are removed as well. A list of strings is returned.
        /// </summary>
        List<string> CopyToFolder( string sourceVolume, List<string> listPath, DmsFolder desFolder, bool isDeleteSourceObject );
        /// <summary>
        /// Every Credential member takes the credential list first; this one builds an entry from
        /// domain, user name, password and path.
        /// </summary>
        void CredentialListAdd( IList<DmsCredential> credentialList, string domain, string userName, string password, string path);
        void CredentialListAddRange(IList<DmsCredential> credentialList, IList<DmsCredential> credentials);
        void CredentialListAddWithCredential( IList<DmsCredential> credentialList, DmsCredential credential);
        /// <summary>
        /// Adds a credential and, when validate is set, checks it, returning a bool and handing
        /// back log entries through logs.
        /// </summary>
        bool CredentialListAddWithValidate( IList<DmsCredential> credentialList, DmsCredential credential, bool validate, out IList<ILogEntry> logs);
        /// <summary>
        /// The IsAllowed variants test a DmsRights value against the list, keyed either by path or
        /// by volume plus object ID, with or without an extra ISecureCredential.
        /// </summary>
        bool CredentialListIsAllowed(IList<DmsCredential> credentialList, string path, DmsRights right);
        bool CredentialListIsAllowedWithCredential(IList<DmsCredential> credentialList, ISecureCredential credential, string volume, string objectID, DmsRights right);
        bool CredentialListIsAllowedWithObjectId(IList<DmsCredential> credentialList, string volume, string objectID, DmsRights right);
        bool CredentialListIsAllowedWithPath(IList<DmsCredential> credentialList, ISecureCredential credential, string path, DmsRights right);
        /// <summary>
        /// Returns the credentials the list yields for one path, given a set of base directory
        /// names.
        /// </summary>
        IList<DmsCredential> CredentialListSelectCredentials(IList<DmsCredential> credentialList, IList<string> baseDirectoryNames, string path);
        bool CredentialListValidate(IList<DmsCredential> credentialList, ISecureCredential credential, out IList<ILogEntry> logs);
        /// <summary>
        /// Shared repository state: the crypto provider data and the repository's own credential
        /// list.
        /// </summary>
        ICryptoProviderData CryptoProviderData { get; }
        IList<DmsCredential> DmsCredentials { get; }
        /// <summary>
        /// Check-in takes the content as a Stream together with a NextVersion and returns a
        /// DmsVersion.
        /// </summary>
        DmsVersion DocumentCheckIn(DmsDocument document, Stream bw, NextVersion nextVersion);
        /// <summary>
        /// Same inputs as DocumentCheckIn plus an explicit ContentType, but it returns a
        /// DmsRendition instead of a DmsVersion.
        /// </summary>
        DmsRendition DocumentCheckInWithContentType(DmsDocument document, Stream bw, ContentType contentType, NextVersion nextVersion);
        void DocumentCheckOut(DmsDocument document);
        /// <summary>
        /// A rendition can be added from a FileInfo, from attributes plus a stream, or from a
        /// stream alone; each path takes NextVersion and ContentType.
        /// </summary>
        DmsRendition DocumentCreateRendition(DmsDocument document, DMS.Domain.FileInfo file, NextVersion nextVersion, DMS.Domain.ContentType contentType);
        DmsRendition DocumentCreateRenditionWithAttributes(DmsDocument document, IList<DmsAttribute> attributes, NextVersion nextVersion, Stream bw, DMS.Domain.ContentType contentType);
        DmsRendition DocumentCreateRenditionWithStream(DmsDocument document, Stream stream, NextVersion nextVersion, DMS.Domain.ContentType contentType);
        void DocumentDelete(DmsDocument document);
        /// <summary>
        /// All versions come back as a list, while the current and latest versions each come back
        /// as a single DmsVersion.
        /// </summary>
        IList<DmsVersion> DocumentGetAllVersions(DmsDocument document);
        DmsVersion DocumentGetCurrentVersion(DmsDocument document);
        Stream DocumentGetDmsBinaryWriter(DmsDocument document, string localPath);
        DmsFile DocumentGetFile(DmsDocument document);
        DmsVersion DocumentGetLatestVersion(DmsDocument document);
        /// <summary>
        /// These members read attributes, content type and labels from a DmsDocumentInfo record
        /// rather than from a DmsDocument.
        /// </summary>
        IList<DmsAttributeInfo> DocumentInfoGetAttributes(DmsDocumentInfo documentInfo);
        ContentType DocumentInfoGetContentType(DmsDocumentInfo documentInfo);
        IList<Label> DocumentInfoGetLabels(DmsDocumentInfo documentInfo);
        void DocumentListAddRange(IList<DmsDocument> dmsDocuments, IList<DmsDocument> list);
        void DocumentRefresh(DmsDocument document);
        /// <summary>
        /// Produces an ImplicitLabel from a document and a string value; FolderSelectSingleVersion
        /// and VersionListSelectSingleVersion each take one.
        /// </summary>
        ImplicitLabel DocumentToImplicitLabel(DmsDocument document, string value);
        void DocumentUndoCheckOut(DmsDocument document);
        /// <summary>
        /// File rendition and check-in calls can take a local path and a content type string
        /// instead of a Stream.
        /// </summary>
        void FileAddRendition(DmsFile file, string localPath, string contentType);
        void FileCheckIn(DmsFile file, NextVersion nextVersion);
        void FileCheckInWithPath(DmsFile file, string localPath, string contentType, NextVersion nextVersion);
        void FileCheckOut(DmsFile file);
        /// <summary>
        /// Unlike the manager's Copy overloads, this also takes a docType string alongside the
        /// object name and initial version.
        /// </summary>
        DmsFile FileCopyTo(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string docType, string initialVersion);
        DmsRendition FileCreateRendition(DmsFile dmsFilefile, Domain.FileInfo file, NextVersion nextVersion, ContentType contentType);
        DmsRendition FileCreateRenditionWithStream(Domain.DmsFile file, Stream stream, NextVersion nextVersion, ContentType contentType);
        IList<DmsFile> FileGetAllFilesVersion(DmsFile file);
        IList<DmsVersion> FileGetAllVersions(DmsFile file);
        IList<DmsAttribute> FileGetAttributes(DmsFile file);
        /// <summary>
        /// Checksums are strings, fetched with or without a content type; FileGetFile,
        /// FileGetFileEx and FileGetStreamWithContentType all take a checkSum argument.
        /// </summary>
        string FileGetChecksum(DmsFile file, string contentType);
        string FileGetChecksumNoContentype(DmsFile file);
        /// <summary>
        /// Compound lookups return DmsFile lists chosen by version scope (current or all) and
        /// rendition scope (primary, PDF or all), with custom columns passed in.
        /// </summary>
        IList<DmsFile> FileGetCompoundAllRenditionsAtCurrentVersion(DmsFile dmsFile, IList<DmsCustomColumn> customColumns);
        IList<DmsFile> FileGetCompoundAllRenditionsFromAllVersions(DmsFile dmsFile, IList<DmsCustomColumn> customColumns);
        IList<DmsFile> FileGetCompoundAllVersionsPrimaryRendition(DmsFile dmsFile, IList<DmsCustomColumn> customColumns);
        IList<DmsFile> FileGetCompoundChildren(DmsFile file);
        IList<DmsFile> FileGetCompoundCurrentVersionPrimaryRendition(DmsFile dmsFile, IList<DmsCustomColumn> customColumns);
        /// <summary>
        /// Returns folders for a compound file, whereas FileGetCompoundChildren returns files.
        /// </summary>
        IList<DmsFolder> FileGetCompoundFolders(DmsFile dmsFile);
        IList<DmsFile> FileGetCompoundPdfRenditionsAtCurrentVersion(DmsFile dmsFile, IList<DmsCustomColumn> customColumns);
        IList<DmsFile> FileGetCompoundPdfRenditionsFromAllVersions(DmsFile dmsFile, IList<DmsCustomColumn> customColumns);
        void FileGetFile(DmsFile file, string localPath, string checkSum);
        void FileGetFileEx(DmsFile file, string localPath, string checkSum);
        DmsFile FileGetFileVersionLabel(DmsFile file, string versionLabel);
        DateTime FileGetModifiedTime(DmsFile file, string contentType);
        /// <summary>
        /// Returns a StreamMessageResponse for one content type;
        /// SetCacheFileGetStreamWithContentType takes the same file, content type and checksum plus
        /// a local path.
        /// </summary>
        StreamMessageResponse FileGetStreamWithContentType(DmsFile file, string contentType, string checkSum);
        DmsVersion FileGetVersion(DmsFile file);
        DmsFile FileMoveTo(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion);
        /// <summary>
        /// Name duplication policies for files and folders are exposed as properties and are not
        /// passed per call.
        /// </summary>
        FileNameDuplicationCheck FileNameDuplicationChecks { get; }
        void FileRename(DmsFile file, string desPath);
        /// <summary>
        /// Searches a folder by pattern, optionally including subfolders, and returns
        /// DmsDocumentInfo records, with displayMode passed through.
        /// </summary>
        IList<DmsDocumentInfo> FileSearch(DmsFolder folder, string searchPattern, bool includeSubFolder, DisplayMode displayMode);
        void FileSetReadOnly(DmsFile file, bool isReadOnly);
        void FileUndoCheckOut(DmsFile file);
        /// <summary>
        /// Folder members take the parent DmsFolder first; Contains tests a path and a
        /// DocumentType, and the WithLabels form adds a label list.
        /// </summary>
        bool FolderContains(DmsFolder folder, string path, DocumentType documentType);
        bool FolderContainsWithLabels(DmsFolder folder, string path, DocumentType documentType, IList<Label> labels);
        /// <summary>
        /// Creation calls return the created object; FolderCreateFolders takes a list of paths and
        /// returns a list of folders.
        /// </summary>
        DmsDocument FolderCreateDocument(DmsFolder folder, string path, DocumentType documentType);
        DmsFile FolderCreateFile(DmsFolder folder, string name, string contentType, string nativeType, string initialVersion);
        DmsFolder FolderCreateFolder(DmsFolder folder, string path);
        DmsFolder FolderCreateFolderWithNativeType(DmsFolder folder, string name, string nativeType);
        IList<DmsFolder> FolderCreateFolders(DmsFolder folder, List<string> paths);
        /// <summary>
        /// Creating a rendition in a folder takes a path or object name and a DocumentType, with
        /// content from a FileInfo, a stream, or attributes plus a stream.
        /// </summary>
        DmsRendition FolderCreateRendition(DmsFolder folder, Domain.FileInfo file, string path, DocumentType documentType,NextVersion nextVersion);
        DmsRendition FolderCreateRenditionWithAttributes(DmsFolder folder, string path, DocumentType documentType, IList<DmsAttribute> attributes, NextVersion nextVersion, Stream stream, ContentType contentType);
        DmsRendition FolderCreateRenditionWithContentType(DmsFolder folder, FileInfo file, string objectName, DocumentType documentType, NextVersion nextVersion, ContentType contentType);
        DmsRendition FolderCreateRenditionWithStream(DmsFolder folder, Stream stream, string path, DocumentType documentType, NextVersion nextVersion);
        void FolderDelete(DmsFolder folder, bool recursive);
        string FolderDownloadFileCollection(DmsFolder folder, Dictionary<string, string> fileList);
        /// <summary>
        /// Info listings vary by version scope (all or current) and by rendition scope (all,
        /// primary, or those given in contentTypes). Each listing also takes fields, custom columns
        /// and versionsSameRow.
        /// </summary>
        IList<DmsDocumentInfo> FolderGetAllVersionAllRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow);
        IList<DmsDocumentInfo> FolderGetAllVersionPrimaryRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow);
        IList<DmsDocumentInfo> FolderGetAllVersionRenditionInfos(DmsFolder folder, IList<ContentType> contentTypes, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow);
        IList<DmsVersion> FolderGetAllVersions(DmsFolder folder);
        /// <summary>
        /// Children come back as DmsObject; FolderGetDocuments and FolderGetFolders return typed
        /// lists instead.
        /// </summary>
        IList<DmsObject> FolderGetChildren(DmsFolder folder);
        IList<DmsDocumentInfo> FolderGetCurrentVersionAllRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow);
        IList<DmsDocumentInfo> FolderGetCurrentVersionPrimaryRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow);
        IList<DmsDocumentInfo> FolderGetCurrentVersionRenditionInfos(DmsFolder folder, IList<ContentType> contentTypes, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow);
        IList<DmsVersion> FolderGetCurrentVersions(DmsFolder folder);
        DmsFile FolderGetDmsFileFromPath(DmsFolder folder, string path, string contentType);
        IList<DmsDocument> FolderGetDocuments(DmsFolder folder);
        IList<DmsFolder> FolderGetFolders(DmsFolder folder);
        IList<DmsVersion> FolderGetLatestVersions(DmsFolder folder);
        /// <summary>
        /// includeFiles and includeFolders select which kinds of child are counted.
        /// </summary>
        bool FolderHasChildren(DmsFolder folder, bool includeFiles, bool includeFolders);
        void FolderListAddRange(IList<DmsFolder> folderList, IList<DmsFolder> list);
        IList<DmsFolderInfo> FolderListGetFolderInfos(IList<DmsFolder> folderList);
        /// <summary>
        /// Folder info conversions come with or without a depth and with or without a
        /// DmsFolderInfoFields selection.
        /// </summary>
        IList<DmsFolderInfo> FolderListGetFolderInfosWithDepth(IList<DmsFolder> folderList, int depth);
        IList<DmsFolderInfo> FolderListGetFolderInfosWithDepthAndFields(IList<DmsFolder> folderList, int depth, DmsFolderInfoFields fields);
        IList<DmsFolderInfo> FolderListGetFolderInfosWithFields(IList<DmsFolder> folderList, DmsFolderInfoFields fields);
        FolderNameDuplicationCheck FolderNameDuplicationChecks { get; }
        DmsFolder FolderRename(DmsFolder folder, string newName);
        /// <summary>
        /// Select calls look up objects under the folder by path, with optional DocumentType,
        /// ContentType or label filters; the Single variants return one object instead of a list.
        /// </summary>
        IList<DmsVersion> FolderSelectCurrentVersions(DmsFolder folder, string path);
        IList<DmsVersion> FolderSelectCurrentVersionsWithDocumentType(DmsFolder folder, string path, DocumentType documentType);
        IList<DmsDocument> FolderSelectDocuments(DmsFolder folder, string path, DocumentType documentType);
        IList<DmsDocument> FolderSelectDocumentsWithContentType(DmsFolder folder, string objectName, DocumentType documentType, ContentType contentType);
        IList<DmsRendition> FolderSelectRenditions(DmsFolder folder, string path, DocumentType documentType, ContentType contentType);
        IList<DmsRendition> FolderSelectRenditionsNoDocumentType(DmsFolder folder, string path, ContentType contentType);
        DmsRendition FolderSelectSingleCurrentRendition(DmsFolder folder, string path);
        DmsRendition FolderSelectSingleCurrentRenditionWithDocumentType(DmsFolder folder, string path, DocumentType documentType);
        DmsVersion FolderSelectSingleCurrentVersion(DmsFolder folder, string path);
        DmsVersion FolderSelectSingleCurrentVersionWithDocumentType(DmsFolder folder, string path, DocumentType documentType);
        DmsDocument FolderSelectSingleDocument(DmsFolder folder, string path, DocumentType documentType);
        DmsDocument FolderSelectSingleDocumentWithContentType(DmsFolder folder, string objectName, DocumentType documentType, ContentType contentType);
        DmsFolder FolderSelectSingleFolder(DmsFolder folder, string path);
        /// <summary>
        /// This is the fullest single-rendition lookup, combining object name, DocumentType, labels
        /// and ContentType.
        /// </summary>
        DmsRendition FolderSelectSingleRendition(DmsFolder folder, string objectName, DocumentType documentType, IList<Label> labels, ContentType contentType);
        /// <summary>
        /// A version can be chosen either by one ImplicitLabel or by a list of Label values.
        /// </summary>
        DmsVersion FolderSelectSingleVersion(DmsFolder folder, string path, DocumentType documentType, ImplicitLabel label);
        DmsVersion FolderSelectSingleVersionLabelList(DmsFolder folder, string path, DocumentType documentType, IList<Label> labels);
        IList<DmsVersion> FolderSelectVersions(DmsFolder folder, string path, DocumentType documentType, ImplicitLabel label);
        IList<DmsVersion> FolderSelectVersionsWithLabels(DmsFolder folder, string path, DocumentType documentType, IList<Label> labels);
        string GetDmsTimeZone();
        string GetNativeUrlRepository(DmsCredential cachedCredential, DmsFile dmsFile);
        DmsVolume GetVolume(string name);
        /// <summary>
        /// Path rules exposed as properties: case sensitivity, name and path length limits, and
        /// whether a slash may appear in a single folder name; IsValidPath checks a full path.
        /// </summary>
        bool IsCaseSensitive { get; }
        bool IsRequiredLoginLocation { get; }
        bool IsVDMSupported { get; }
        bool IsValidPath(string fullPath);
        int MaxFileNameLength { get; }
        int MaxPathLength { get; }
        /// <summary>
        /// Object members work on any DmsObject; ObjectSaveAttrChanges takes DmsAttributeInfo
        /// records such as those from AttributeListGetAttributeInfos, while ObjectRevokeAttrChanges
        /// takes none.
        /// </summary>
        void ObjectDelete(DmsObject obj);
        IList<DmsAttribute> ObjectGetAttributes(DmsObjectInfo objInfo);
        DmsObject ObjectGetParent(DmsObject obj);
        void ObjectRefresh(DmsObject obj);
        void ObjectRevokeAttrChanges(DmsObject obj);
        void ObjectSaveAttrChanges(DmsObject obj, IList<DmsAttributeInfo> attributes);
        /// <summary>
        /// Converts a whole list of data objects into info records in one call.
        /// </summary>
        IList<DmsObjectInfo> ReadDataObjectInfos(IList<DmsDataObject> dataObjects);
        /// <summary>
        /// RenditionGetStream returns a StreamResponse, unlike the file-level call, which returns a
        /// StreamMessageResponse.
        /// </summary>
        void RenditionDelete(DmsRendition rendition);
        string RenditionGetChecksum(DmsRendition rendition);
        DmsFile RenditionGetFile(DmsRendition rendition);
        StreamResponse RenditionGetStream(DmsRendition dmsRendition);
        void RenditionListAddRange(IList<DmsRendition> renditionList, IList<DmsRendition> list);
        /// <summary>
        /// Rendition list lookups map renditions to their documents, versions or info records.
        /// </summary>
        IList<DmsDocument> RenditionListGetDocuments(IList<DmsRendition> renditionList);
        IList<DmsDocumentInfo> RenditionListGetRenditionInfos(IList<DmsRendition> renditionList);
        IList<DmsDocumentInfo> RenditionListGetRenditionInfosWithFields(IList<DmsRendition> renditionList, DmsDocumentInfoFields fields);
        IList<DmsVersion> RenditionListGetVersions(IList<DmsRendition> renditionList);
        void RenditionRefresh(DmsRendition rendition);
        /// <summary>
        /// Finds a folder by full name for a named login user, whereas VolumeSelectSingleFolder
        /// takes a volume and a path.
        /// </summary>
        DmsFolder SelectSingleFolder(string fullName, string loginUserName);
        void SetCacheFileGetStreamWithContentType(DmsFile file, string contentType, string checkSum, string localPath);
        /// <summary>
        /// Works on a folder path within a given volume and endpoint; FileSetReadOnly acts on a
        /// single file instead.
        /// </summary>
        void SetNTFSReadOnlyRecursive(string volume, string endPoint, string folderPath);
        bool SlashNotAllowedInSingleFolderName { get; }
        /// <summary>
        /// Erase and restore return a bool; TrashRetrieve lists objects under a folder for a type
        /// string.
        /// </summary>
        bool TrashErase(DmsFile file);
        bool TrashRestore(DmsFile file);
        IList<DmsObject> TrashRetrieve(DmsFolder folder, string type);
        /// <summary>
        /// Checks a username and password against a volume and returns a bool; VolumeTryLogin
        /// returns an int instead and takes an object ID.
        /// </summary>
        bool VerifyVolumeLogin(DmsCredential credential, DmsVolume volume, string username, string password);
        /// <summary>
        /// A PDF rendition is created from the version alone, while VersionCreateRendition needs a
        /// Stream and a ContentType.
        /// </summary>
        void VersionCreatePDFRendition(DmsVersion version);
        void VersionCreateRendition(DmsVersion version, Stream bw, ContentType contentType);
        IList<ContentType> VersionGetContentTypes(DmsVersion version);
        DmsDocument VersionGetDocument(DmsVersion version);
        DocumentType VersionGetDocumentType(DmsVersion version);
        DmsFile VersionGetFile(DmsVersion version);
        ImplicitLabel VersionGetImplicitLabel(DmsVersion version);
        /// <summary>
        /// The primary rendition and a rendition for a given ContentType are fetched by separate
        /// lookups.
        /// </summary>
        DmsRendition VersionGetPrimaryRendition(DmsVersion version);
        DmsRendition VersionGetRendition(DmsVersion version, ContentType contentType);
        void VersionListAddRange(IList<DmsVersion> versionList, IList<DmsVersion> list);
        /// <summary>
        /// Version list conversions follow the folder listings: all, primary, or listed content
        /// types, each with an optional fields selection.
        /// </summary>
        IList<DmsDocumentInfo> VersionListGetAllRenditionInfos( IList<DmsVersion> versionList);
        IList<DmsDocumentInfo> VersionListGetAllRenditionInfosWithFields(IList<DmsVersion> versionList, DmsDocumentInfoFields fields);
        IList<DmsDocument> VersionListGetDocuments(IList<DmsVersion> versionList);
        IList<DmsDocumentInfo> VersionListGetPrimaryRenditionInfos( IList<DmsVersion> versionList);
        IList<DmsDocumentInfo> VersionListGetPrimaryRenditionInfosWithFields(IList<DmsVersion> versionList, DmsDocumentInfoFields fields);
        IList<DmsDocumentInfo> VersionListGetRenditionInfos(IList<DmsVersion> versionList, IList<ContentType> contentTypes);
        IList<DmsDocumentInfo> VersionListGetRenditionInfosWithContentTypes(IList<DmsVersion> versionList, IList<ContentType> contentTypes, DmsDocumentInfoFields fields);
        /// <summary>
        /// Picks versions from an existing list, either by one ImplicitLabel or by a list of Label
        /// values.
        /// </summary>
        DmsVersion VersionListSelectSingleVersion(IList<DmsVersion> versionList, ImplicitLabel label);
        DmsVersion VersionListSelectSingleVersionWithLabels(IList<DmsVersion> versionList, IList<Label> labels);
        IList<DmsVersion> VersionListSelectVersions(IList<DmsVersion> versionList, ImplicitLabel label);
        IList<DmsVersion> VersionListSelectVersionsWithLabels(IList<DmsVersion> versionList, IList<Label> labels);
        IList<DmsRendition> VersionRenditions(DmsVersion version);
        bool VersioningControllable { get; }
        /// <summary>
        /// Volume members take the DmsVolume first; a document or rendition can be created directly
        /// from a full path.
        /// </summary>
        DmsDocument VolumeCreateDocument(DmsVolume volume, string fullName, DocumentType documentType);
        void VolumeCreatePDFRendition(DmsVolume volume, string objectID);
        DmsRendition VolumeCreateRendition(DmsVolume volume, string fullPath, DocumentType documentType, IList<DmsAttribute> attributes, NextVersion nextVersion, Stream bw, ContentType contentType);
        /// <summary>
        /// Maps a DOS extension to a list of content type strings, whereas VolumeGetContentType
        /// maps a file name to one ContentType.
        /// </summary>
        IList<string> VolumeDosExt2ContentType(DmsVolume volume, string dosExtension);
        /// <summary>
        /// Folder downloads return a string; the selected-children variant takes arrays naming the
        /// folders and files.
        /// </summary>
        string VolumeDownloadFolder(DmsVolume dmsVolume, string folderPath);
        string VolumeDownloadFolderSelectedChildren(DmsVolume dmsVolume, string folderPath, string[] folderList, string[] fileList);
        /// <summary>
        /// Attribute names come back as strings here, while VolumeGetAttributes returns
        /// AttributeType values for the same native doc type.
        /// </summary>
        IList<string> VolumeGetAttributeList(DmsVolume volume, string nativeDocType);
        IList<AttributeType> VolumeGetAttributes(DmsVolume volume, string nativeDocType);
        ContentType VolumeGetContentType(DmsVolume volume, string filename);
        string VolumeGetDefaultDocTypeForDmsObject(DmsVolume volume, string dmsType);
        /// <summary>
        /// Documents and versions are fetched by initial ID, with a label list passed for version
        /// lookups.
        /// </summary>
        DmsDocument VolumeGetDmsDocument(DmsVolume volume, string initialID);
        DmsVersion VolumeGetDmsVersion(DmsVolume volume, string initialID, IList<Label> labels);
        IList<DmsVersion> VolumeGetDmsVersions(DmsVolume volume, string initialID, IList<Label> labels);
        IList<DocumentType> VolumeGetDocumentTypes(DmsVolume volume);
        IList<FolderNameInfo> VolumeGetFolderNames(DmsVolume dmsVolume, string parentPath);
        string VolumeGetNameFromUrl(string txtUrl);
        List<string> VolumeGetNativeDocTypes(DmsVolume volume);
        DmsFolder VolumeGetRootFolder(DmsVolume volume);
        string VolumeGetVolumeBaseName(DmsVolume volume);
        bool VolumeIsSubType(DmsVolume volume, string docType, string superType);
        /// <summary>
        /// Volume list helpers find a volume either by object ID or by volume name.
        /// </summary>
        void VolumeListAddRangeOfVolumes(IList<DmsVolume> volumeList, IList<DmsVolume> list);
        DmsVolume VolumeListFindVolumeFromID(IList<DmsVolume> volumeList, string objectID);
        DmsVolume VolumeListGetVolume(IList<DmsVolume> volumeList, string volumeName);
        /// <summary>
        /// VolumeLogin and VolumeLogout take the volume directly, while VolumeTryLogin takes a
        /// DmsCredential and an object ID and returns an int.
        /// </summary>
        void VolumeLogin(DmsVolume volume, string username, string password);
        void VolumeLogout(DmsVolume volume);
        /// <summary>
        /// Searches by native doc type and a list of SearchCondition; VolumeSearchWithOperator
        /// instead compares one AttributeType against a value using a ComparisonOperator.
        /// </summary>
        IList<DmsDocumentInfo> VolumeSearch(DmsVolume volume, string nativeDocType, IList<SearchCondition> searchConditions, DisplayMode displayMode);
        IList<DmsVersion> VolumeSearchWithOperator(DmsVolume volume, string nativeDocType, AttributeType attributeType, ComparisonOperator comparisonOperator, string value);
        DmsFolder VolumeSelectSingleFolder(DmsVolume volume, string path);
        int VolumeTryLogin(DmsCredential credential, DmsVolume volume, string objectId);
        bool WindowsAuthEnabled { get; }
        /// <summary>
        /// Runs a named batch task with string parameters and returns results keyed by string;
        /// CanSupportBatchTask checks a task name against a target folder.
        /// </summary>
        IDictionary<string, object> PerformBatchTask(string task, IDictionary<string, string> parameters);
    }
}
