using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository {
  public class DmsUtility : IDmsUtility, IDisposable {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    [Dependency]
    public System.Func<IServiceHelper> GetServiceHelper { get; set; }

    #region IDmsUtility

    /// <summary>
    /// Replaces every character the endpoint forbids in names with replaceWith. If replaceWith is
    /// itself forbidden, '-' is used in its place, so that the replacement does not bring forbidden
    /// characters back. For example, invalid {'/', ':'} with replaceWith ':' turns "a/b:c" into
    /// "a-b-c". An unknown endpointName makes the EndPointToDriver indexer throw; that is logged
    /// and rethrown.
    /// </summary>
    public string GetValidObjectName(string endpointName, string orgName, bool isFile, char replaceWith) {
      try {
        using (LogTimerFactory.DMSTimer(Log, "GetValidObjectName")) {
          using (IDmsMetaRepository dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository()) {
            string driverClassName = dmsMetaRepository.EndPointToDriver[endpointName];
            string result = orgName;
            IList<char> invalidChars = dmsMetaRepository.InvalidNameChars(endpointName);
            if (invalidChars.Contains(replaceWith)) {
              replaceWith = '-';
            }
            foreach (char ch in invalidChars) {
              result = result.Replace(ch, replaceWith);
            }
            return result;
          }
        }
      }
      catch (Exception ex) {
        if (Log.IsErrorEnabled) Log.Error("GetValidObjectName threw exception: ", ex);
        throw;
      }
    }

    /// <summary>
    /// Returns Invalid for a null folder or name, and Yes unless a sibling clashes under the
    /// backend's duplicate rules. An unknown repository name throws through the dictionary indexer.
    /// </summary>
    public CreatableStatus IsCreatableInFolder(DmsFolder dmsFolder, string objName, bool isFile, string dosExtension) {
      if (dmsFolder == null || objName == null) {
        return CreatableStatus.Invalid;
      }
      CreatableStatus result = CreatableStatus.Yes;
      try {
        string dmsRepositoryName = dmsFolder.DmsRepositoryName;
        using (LogTimerFactory.DMSTimer(Log, "IsCreatableInFolder")) {
          using (IDmsMetaRepository dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository()) {
            string driverClassName = dmsMetaRepository.EndPointToDriver[dmsRepositoryName];
            if (isFile) {
              FileNameDuplicationCheck actions = dmsMetaRepository.FileNameDuplicationChecks(dmsRepositoryName);
              bool fileNameCasesensitive = (actions & FileNameDuplicationCheck.CaseInsensitive) == 0;
              // SameName is tested before SameNameSameType, so when both flags are set only the
              // name-only check runs.
              if ((actions & FileNameDuplicationCheck.Name) != 0) {
                // If the backend returns anything other than a List<DmsObject>, the cast gives
                // null and the scan is skipped, so the result stays Yes.
                List<DmsObject> fileChildren = dmsMetaRepository.FolderGetChildren(dmsFolder) as List<DmsObject>;
                if (fileChildren != null) {
                  foreach (DmsObject dmsObject in fileChildren) {
                    if (((actions & FileNameDuplicationCheck.IncludeFolder) == 0) && (dmsObject is DmsFolder))
                      continue;
                    string dmsObjName = dmsObject.Name;
                    if (StringHelper.Equals(objName, dmsObjName, fileNameCasesensitive, true, false)) {
                      result = CreatableStatus.No;
                      break;
                    }
                  } //foreach
                }
              }
              else if ((actions & FileNameDuplicationCheck.NameAndContentType) != 0) {
                // Only the first content type mapped to dosExtension is used. If there is none,
                // contentType is null and the comparisons below get null.
                string contentType = dmsMetaRepository.VolumeDosExt2ContentType(dmsFolder.Volume, dosExtension).FirstOrDefault();
                List<DmsObject> fileChildren = dmsMetaRepository.FolderGetChildren(dmsFolder) as List<DmsObject>;
                if (fileChildren != null) {
                  foreach (DmsObject dmsObject in fileChildren) {
                    if (((actions & FileNameDuplicationCheck.IncludeFolder) == 0) && (dmsObject is DmsFolder))
                      continue;
                    string dmsObjName = dmsObject.Name;
                    if (dmsObject is DmsFolder) {
                      // A folder clashes when its name equals objName plus "." plus contentType.
                      // For example, "report" with type "pdf" clashes with a folder named
                      // "report.pdf".
                      if (StringHelper.Equals(objName + "." + contentType, dmsObjName, fileNameCasesensitive, true, false)) {
                        result = CreatableStatus.No;
                        break;
                      }
                    }
                    else if (dmsObject is DmsFile) {
                      string dmsContentType = (dmsObject as DmsFile).ContentType;
                      if (StringHelper.Equals(objName, dmsObjName, fileNameCasesensitive, true, false) && StringHelper.Equals(contentType, dmsContentType, fileNameCasesensitive, true, false)) {
                        result = CreatableStatus.No;
                        break;
                      }
                    }
                    else {
                      if (Log.IsErrorEnabled) Log.Error("Unexpected type in IsCreatableInFolder: " + dmsObject.GetType().ToString());
                    }
                  } //foreach
                }
              }
            }
            else {
              FolderNameDuplicationCheck actions = dmsMetaRepository.FolderNameDuplicationChecks(dmsRepositoryName);
              bool folderNameCasesensitive = (actions & FolderNameDuplicationCheck.CaseInsensitive) == 0;
              if ((actions & FolderNameDuplicationCheck.Name) != 0) {
                // Only folders are fetched here, so the IncludeFile skip and the DmsFile branch
                // below have nothing to act on unless FolderGetFolders returns files.
                List<DmsFolder> fileChildren = dmsMetaRepository.FolderGetFolders(dmsFolder) as List<DmsFolder>;
                if (fileChildren != null) {
                  foreach (DmsObject dmsObject in fileChildren) {
                    if (((actions & FolderNameDuplicationCheck.IncludeFile) == 0) && (dmsObject is DmsFile))
                      continue;
                    string dmsObjName = dmsObject.Name;
                    if (StringHelper.Equals(objName, dmsObjName, folderNameCasesensitive, true, false)) {
                      result = CreatableStatus.No;
                      break;
                    }
                  } //foreach
                }
              }
              else if ((actions & FolderNameDuplicationCheck.NameAndContentType) != 0) {
                List<DmsFolder> fileChildren = dmsMetaRepository.FolderGetFolders(dmsFolder) as List<DmsFolder>;
                if (fileChildren != null) {
                  foreach (DmsObject dmsObject in fileChildren) {
                    if (((actions & FolderNameDuplicationCheck.IncludeFile) == 0) && (dmsObject is DmsFile))
                      continue;
                    string dmsObjName = dmsObject.Name;
                    if (dmsObject is DmsFolder) {
                      if (StringHelper.Equals(objName, dmsObjName, folderNameCasesensitive, true, false)) {
                        result = CreatableStatus.No;
                        break;
                      }
                    }
                    else if (dmsObject is DmsFile) {
                      string dmsContentType = (dmsObject as DmsFile).ContentType;
                      // A file clashes when its name plus "." plus its content type equals the
                      // folder name. For example, file "a" of type "pdf" blocks a folder named
                      // "a.pdf".
                      if (StringHelper.Equals(objName, dmsObjName + "." + dmsContentType, folderNameCasesensitive, true, false)) {
                        result = CreatableStatus.No;
                        break;
                      }
                    }
                  } //foreach
                }
              }
            }
          }
        }
      }
      catch (Exception ex) {
        if (Log.IsErrorEnabled) Log.Error("IsCreatableInFolder threw exception: ", ex);
        throw;
      }
      return result;
    }

    #endregion + IDmsUtility +

    public void Dispose() {
    }
  }
}
