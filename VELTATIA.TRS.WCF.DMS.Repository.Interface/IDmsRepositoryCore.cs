/*
 * Declares the core storage operations of a document-management driver: finding, creating and
 * deleting folders and files on a volume, resolving objects by ID or version label, searching by
 * key and value, and importing an object with its attributes. Nearly every member takes a
 * DmsVolume first, so a caller must already hold the volume it acts on. LoggedOnUser is the only
 * state the contract exposes.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsRepositoryCore
    {
        /// <summary>
        /// checkSum is optional and defaults to null, so callers may fetch a file without supplying
        /// one.
        /// </summary>
        void FileGetFileWithContentType(DmsFile file, string contentType, string localPath, string checkSum = null);
        DmsCredential LoggedOnUser { get; set; }
        IList<ILogEntry> ObjectImport(DmsObject obj, IList<DmsAttributeInfo> attributes);
        DmsVersion RenditionGetVersion(DmsRendition rendition);
        /// <summary>
        /// Success comes back as the return value, and an implementation must still assign all
        /// three out parameters even when it returns false.
        /// </summary>
        bool SplitFullName(string fullName, out string driver, out string volume, out string path);
        string VolumeContentType2DosExt(DmsVolume volume, string contentType);
        DmsFolder VolumeCreateFolder(DmsVolume volume, string fullName, string nativeType);
        DmsFolder VolumeCreateFolderCascade(DmsVolume volume, string fullPath, bool cascade, string nativeType);
        void VolumeDelete(DmsVolume volume, DmsFile dmsFile);
        void VolumeDeleteWithAllVersion(DmsVolume volume, DmsFile dmsFile, bool allVersion);
        void VolumeDeleteWithCascade(DmsVolume volume, DmsFolder dmsFolder, bool cascade);
        DmsFile VolumeGetDmsFileFromPath(DmsVolume volume, string path, string contentType);
        DmsFolder VolumeGetDmsFolder(DmsVolume volume, string path);
        IList<DmsFolder> VolumeGetDmsFolders(DmsVolume volume, string path);
        DmsObject VolumeGetDmsObject(DmsVolume volume, string objectID);
        DmsObject VolumeGetDmsObjectFromID(DmsVolume volume, string objectID);
        DmsObject VolumeGetDmsObjectFromLabel(DmsVolume volume, string initialID, string versionLabel);
        string VolumeGetLoginTicket(DmsVolume volume);
        string VolumeGetRelation(DmsVolume volume);
        IList<AttributeType> VolumeGetSearchCriteria(DmsVolume volume);
        bool VolumeHasAccess(DmsVolume volume, string objectID);
        IList<DmsVersion> VolumeSearchByKeyValue(DmsVolume volume, object searchKey, object searchValue, DmsFolder searchFolder);
    }
}
