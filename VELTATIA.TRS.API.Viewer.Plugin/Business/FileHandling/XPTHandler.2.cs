/*
 * Copies a DMS document into a per-session temporary directory under a random file name ending in
 * .xpt and reports success by checking that the file exists. Copy errors are only logged, so a
 * failed save surfaces later as a false result from ResponseContext.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling.ProcessList;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.DmsUtility;
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.WCF.DMS.Utilities;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling
{
    public class XPTHandler : AbstractCopyFile
    {
        public override string RegistrationName
        {
            get { return "XPTHandler"; }
        }

        public XPTHandler() : base()
        { }

        protected override void ProceedCopyFile(ProcessFile processFile)
        {
            try
            {
                string extractDirectory = Path.GetDirectoryName(processFile.DestinationFile);
                if (!Directory.Exists(extractDirectory))
                {
                    Directory.CreateDirectory(extractDirectory);
                }

                // Any exception here, including one from directory creation, is logged and
                // swallowed.
                DmsAccessUtil.SaveDmsFileToLocal(processFile.DestinationFile, processFile.SourceFile, processFile.ObjectId, DmsCredential);

            }
            catch (Exception e)
            {
                _log.Error("Proceed copy file for xpt extension failed.", e);
            }
        }
        
        protected override string GetTargetFilePath()
        {
            // Needs a current HTTP context whose Items hold SessionId; a missing entry makes
            // ToString throw.
            var sessionId = DIContainerAccess.Instance.Resolve<IHttpContextAccessor>().HttpContext.Items["SessionId"].ToString();
            using (var tempFile = new TempFile())
            {

                string cacheDirectoryPath = tempFile.GetTempFileName(sessionId);
                if (!Directory.Exists(cacheDirectoryPath))
                {
                    Directory.CreateDirectory(cacheDirectoryPath);
                }
                // A fresh GUID per call keeps separate requests in the same session from writing
                // to one file.
                return Path.Combine(cacheDirectoryPath, $"{Guid.NewGuid().ToString()}.xpt");
            }
        }

        protected override bool ResponseContext()
        {
            var result = false;
            // A false result means the copy ran but no file is at the cached path; an unsuccessful
            // copy instead throws with a user-facing permission message.
            if (IsSuccess)
            {
                var filePath = FileInfo.DestinationCachedPath.Replace("/", "\\");
                var responseFileExists = File.Exists(filePath);
                result = responseFileExists;
            }
            else
            {
                throw new Exception("The current user’s mapping does not have the permission to access the document and its feature 'Launch Document' or source document no longer exists. Please contact the Administrator.");
            }
            return result;
        }

    }
}
