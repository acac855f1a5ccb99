/*
 * Finds a document in the DMS and returns a location string for it, chosen by the file's driver. A
 * Documentum file gets the configured webtop address followed by its object id, and any other
 * driver gets the native repository URL from DmsAccessUtil. Errors are logged and thrown again to
 * the caller.
 */
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using log4net;
using System;
using System.Reflection;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class LeafFolderPath : ViewerBaseBusiness
    {
        private ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public string GetFolderPath(string filePath, string dmsObjId = "")
        {
            string folderPath = string.Empty;
            try
            {
                // With no dmsObjId the file is looked up by full path, and otherwise by id. The
                // `as` cast turns a non-file object into null, which leaves the result as an empty
                // string.
                DmsFile dmsFile = string.IsNullOrEmpty(dmsObjId) ? DmsAccessUtil.GetFileFromFullPath(filePath, DmsCredential) : DmsAccessUtil.GetDmsObjectFromID(filePath, dmsObjId, DmsCredential) as DmsFile;
                if (dmsFile != null)
                {
                    if (dmsFile.Driver == "Documentum")
                    {
                        folderPath = GetDocumentumFolderPath(dmsFile);
                    }
                    else
                    {
                        folderPath = DmsAccessUtil.GetNativeUrlRepository(dmsFile.Driver, DmsCredential, dmsFile._dmsFile);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error at GetFolderPath.", ex);
                throw ex;
            }
            return folderPath;
        }

        /// <summary>
        /// The webtop address is looked up by the file's volume name, and the object id is appended
        /// to it with no separator.
        /// </summary>
        private string GetDocumentumFolderPath(DmsFile file)
        {
            string webtopInformation = DIContainerAccess.Instance.ResolveFunc((IAdministrationService e) => e.GetWebtopInformation(file.VolumeName));
            if (string.IsNullOrEmpty(webtopInformation))
            {
                throw new Exception("Documentum Webtop server, port or url are missing. Please contact your Administrator to configure the same.");
            }
            return webtopInformation + file.DmsFileObjectId;
        }
    }
}
