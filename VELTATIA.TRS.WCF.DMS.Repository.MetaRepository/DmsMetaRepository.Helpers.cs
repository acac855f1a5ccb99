using VELTATIA.TRS.WCF.DMS.Domain;

using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository {
  public partial class DmsMetaRepository : IDmsMetaRepository, IDmsRepositoryCore, IDmsMetaExecute, IDisposable {
    /// <summary>
    /// Routes a download of chosen subfolders and files to the backend named by
    /// volume.DmsRepositoryName. The three checks run in order: null volume, then empty name, then
    /// a name missing from EndPointToDriver, so each failure is logged and raised as
    /// ArgumentException before any repository is opened.
    /// </summary>
    public string VolumeDownloadFolderSelectedChildren(DmsVolume volume, string folderPath, string[] folderList, string[] fileList) {
      if (volume == null) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDownloadFolderSelectedChildren volume is null");
        throw new ArgumentException("Argument exception in VolumeDownloadFolderSelectedChildren volume is null");
      } else if (string.IsNullOrEmpty(volume.DmsRepositoryName)) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDownloadFolderSelectedChildren volume.DmsRepositoryName is null");
        throw new ArgumentException("Argument exception in VolumeDownloadFolderSelectedChildren volume.DmsRepositoryName is null");
      } else if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName)) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDownloadFolderSelectedChildren volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
        throw new ArgumentException("Argument exception in VolumeDownloadFolderSelectedChildren volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
      }
      // The repository is disposed when the call returns, so the returned string must not depend
      // on it staying open.
      using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName)) {
        return dmsRepository.VolumeDownloadFolderSelectedChildren(volume, folderPath, folderList, fileList);
      }
    }


    /// <summary>
    /// Reads attributes from the backend of the document; ValidateError throws first if the
    /// document or its repository name is missing or unknown.
    /// </summary>
    public IList<DmsAttributeInfo> DocumentInfoGetAttributes(DmsDocumentInfo documentInfo) {
      ValidateError(documentInfo, "DocumentInfoGetAttributes");
      using (IDmsRepository dmsRepository = EndPointToRepository(documentInfo.DmsRepositoryName)) {
        return dmsRepository.DocumentInfoGetAttributes(documentInfo);
      }
    }

    public IList<Label> DocumentInfoGetLabels(DmsDocumentInfo documentInfo) {
      ValidateError(documentInfo, "DocumentInfoGetLabels");
      using (IDmsRepository dmsRepository = EndPointToRepository(documentInfo.DmsRepositoryName)) {
        return dmsRepository.DocumentInfoGetLabels(documentInfo);
      }
    }

    public ContentType DocumentInfoGetContentType(DmsDocumentInfo documentInfo) {
      ValidateError(documentInfo, "DocumentInfoGetContentType");
      using (IDmsRepository dmsRepository = EndPointToRepository(documentInfo.DmsRepositoryName)) {
        return dmsRepository.DocumentInfoGetContentType(documentInfo);
      }
    }

    /// <summary>
    /// Shared guard for DmsBase arguments. It throws ArgumentException when obj is null, when
    /// DmsRepositoryName is null or empty, or when EndPointToDriver has no such key. The messages
    /// say "volume" whatever type was passed in.
    /// </summary>
    private void ValidateError(DmsBase obj, string function) {
      if (obj == null) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in " + function + " volume is null");
        throw new ArgumentException("Argument exception in " + function + " volume is null");
      } else if (string.IsNullOrEmpty(obj.DmsRepositoryName)) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in " + function + " volume.DmsRepositoryName is null");
        throw new ArgumentException("Argument exception in " + function + " volume.DmsRepositoryName is null");
      } else if (!EndPointToDriver.ContainsKey(obj.DmsRepositoryName)) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in " + function + " volume.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
        throw new ArgumentException("Argument exception in " + function + " volume.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
      }
    }

    /// <summary>
    /// Only a null volume is rejected here. An empty or unknown DmsRepositoryName goes straight to
    /// EndPointToRepository, and what happens then depends on that method.
    /// </summary>
    public bool VerifyVolumeLogin(DmsCredential credential, DmsVolume volume, string username, string password) {
      if (volume == null) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VerifyVolumeLogin volume is null");
        throw new ArgumentException("Argument exception in VerifyVolumeLogin  volume is null");
      }
      using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName)) {
        return dmsRepository.VerifyVolumeLogin(credential, volume, username, password);
      }
    }

    /// <summary>
    /// Same three guards as VolumeDownloadFolderSelectedChildren, in the same order, then a single
    /// call to the backend.
    /// </summary>
    public string VolumeDownloadFolder(DmsVolume volume, string folderPath) {
      if (volume == null) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDownloadFolder volume is null");
        throw new ArgumentException("Argument exception in VolumeDownloadFolder volume is null");
      } else if (string.IsNullOrEmpty(volume.DmsRepositoryName)) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDownloadFolder volume.DmsRepositoryName is null");
        throw new ArgumentException("Argument exception in VolumeDownloadFolder volume.DmsRepositoryName is null");
      } else if (!EndPointToDriver.ContainsKey(volume.DmsRepositoryName)) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeDownloadFolder volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
        throw new ArgumentException("Argument exception in VolumeDownloadFolder volume.DmsRepositoryName is unknown: " + volume.DmsRepositoryName);
      }

      using (IDmsRepository dmsRepository = EndPointToRepository(volume.DmsRepositoryName)) {
        return dmsRepository.VolumeDownloadFolder(volume, folderPath);
      }
    }

        /// <summary>
        /// Holds no resources, so there is nothing to release; each call opens and disposes its own
        /// repository.
        /// </summary>
        public void Dispose() {
        }

        /// <summary>
        /// endPoint is used as given, with no check against EndPointToDriver before the repository
        /// is resolved.
        /// </summary>
        public string GetVolumeName(string txtUrl, string endPoint) {
            using (IDmsRepository dmsRepository = EndPointToRepository(endPoint)) {
                return dmsRepository.VolumeGetNameFromUrl(txtUrl);
            }
        }

        /// <summary>
        /// Asks the backend of endPoint for its time zone; endPoint is not validated here.
        /// </summary>
        public string GetDmsTimeZone(string endPoint)
        {
            using (IDmsRepository dmsRepository = EndPointToRepository(endPoint))
            {
                return dmsRepository.GetDmsTimeZone();
            }
        }

    /// <param name="dmsFile">DmsObject.Volume must have correct DmsRepositoryName</param>
    public string GetNativeUrlRepository(DmsCredential cachedCredential, DmsFile dmsFile) {
      // dmsFile itself is not null-checked, so a null dmsFile fails with NullReferenceException,
      // not ArgumentException. The log text names VolumeGetDmsObjectFromID, so search for that
      // name when reading these errors.
      if (dmsFile.Volume == null) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObjectFromID volume is null");
        throw new ArgumentException("Argument exception in VolumeGetDmsObjectFromID volume is null");
      } else if (string.IsNullOrEmpty(dmsFile.Volume.DmsRepositoryName)) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObjectFromID volume.DmsRepositoryName is null");
        throw new ArgumentException("Argument exception in VolumeGetDmsObjectFromID volume.DmsRepositoryName is null");
      } else if (!EndPointToDriver.ContainsKey(dmsFile.Volume.DmsRepositoryName)) {
        if (Log.IsErrorEnabled) Log.Error("Argument exception in VolumeGetDmsObjectFromID volume.DmsRepositoryName is unknown: " + dmsFile.Volume.DmsRepositoryName);
        throw new ArgumentException("Argument exception in VolumeGetDmsObjectFromID volume.DmsRepositoryName is unknown: " + dmsFile.Volume.DmsRepositoryName);
      }
      using (IDmsRepository dmsRepository = EndPointToRepository(dmsFile.Volume.DmsRepositoryName)) {
        return dmsRepository.GetNativeUrlRepository(cachedCredential, dmsFile);
      }
    }

    /// <summary>
    /// volume and endPoint are both passed on to the backend, and endPoint also picks which backend
    /// receives them.
    /// </summary>
    public void SetNTFSReadOnlyRecursive(string volume, string endPoint, string folderPath) {
      using (IDmsRepository dmsRepository = EndPointToRepository(endPoint)) {
        dmsRepository.SetNTFSReadOnlyRecursive(volume, endPoint, folderPath);
      }
    }

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }
}
