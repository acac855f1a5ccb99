using System;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// DMS look-ups of the publisher: the file of a node's rendition, the current version of a file,
    /// the output folder, each after logging in to the volume through the DMS manager (which uses
    /// the job user's DMS mapping).
    /// </summary>
    public class PubDmsHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string FileSystemDriver = "File System";
        private const string CurrentLabel = "CURRENT";

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IDmsRendition> GetDmsRendition { get; set; }

        private IServiceHelper _serviceHelper;
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// The DMS file of the rendition's version; null when the volume refuses the login or the
        /// file is not found (the failure is logged for the job's user).
        /// </summary>
        public DmsFile GetUserMappingDmsFile(IJob job, IDmsRendition rendition)
        {
            IDmsDocument document = rendition.Version.Document;
            try
            {
                return GetDmsObject(document.Dms, document.Volume, document.InitialID, rendition.VersionLabel) as DmsFile;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("GetUserMappingDmsFile: file {0} for user {1}", document.InitialID, job?.UserName), ex);
                return null;
            }
        }

        /// <summary>
        /// The DMS file of a document at the version the node binds (a label such as CURRENT);
        /// null when the volume refuses the login or the file is not found.
        /// </summary>
        public DmsFile GetUserMappingDmsFile(IJob job, string dms, string volume, string initialId, string versionLabel)
        {
            try
            {
                return GetDmsObject(dms, volume, initialId, versionLabel) as DmsFile;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("GetUserMappingDmsFile: file {0} for user {1}", initialId, job?.UserName), ex);
                return null;
            }
        }

        /// <summary>
        /// The rendition's own content type when it is a PDF; otherwise the file's pdf content type:
        /// its primary type when that mentions pdf, an exact "pdf", then the first type mentioning
        /// pdf, ignoring case. With none, defaultValue.
        /// </summary>
        public string GetPDFContentType(IDmsRendition rendition, DmsFile file, string defaultValue = "")
        {
            if (rendition != null && rendition.IsPdf)
                return rendition.ContentType;
            if (file == null)
                return defaultValue;

            if (file.ContentType != null && file.ContentType.IndexOf("pdf", StringComparison.OrdinalIgnoreCase) != -1)
                return file.ContentType;

            string first = null;
            if (file.ContentTypes != null)
            {
                foreach (string type in file.ContentTypes)
                {
                    if (type == null || type.IndexOf("pdf", StringComparison.OrdinalIgnoreCase) == -1)
                        continue;
                    if (type.Equals("pdf", StringComparison.OrdinalIgnoreCase))
                        return "pdf";
                    first = first ?? type;
                }
            }
            return first ?? defaultValue;
        }

        /// <summary>
        /// The current version of the file, or its latest when no version carries the CURRENT label;
        /// null when the file is gone.
        /// </summary>
        public DmsFile GetCurrentOrLatest(DmsFile file)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetCurrentOrLatest"))
            using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
            {
                DmsObject obj = repository.VolumeGetDmsObjectFromLabel(file.Volume, file.InitialID, CurrentLabel)
                                ?? repository.VolumeGetDmsObjectFromID(file.Volume, file.InitialID);
                return obj as DmsFile;
            }
        }

        /// <summary>
        /// The folder at the full path, created with its parents when missing; null when the path is
        /// in no known volume or the login is refused.
        /// </summary>
        public DmsFolder GetUserMappingDmsFolder(IJob job, string fullPath)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetUserMappingDmsFolder"))
            using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
            {
                DmsVolume volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(fullPath);
                if (volume == null)
                {
                    Log.WarnFormat("GetUserMappingDmsFolder: {0} is in no volume (user {1})", fullPath, job?.UserName);
                    return null;
                }

                string loginLocation = repository.IsRequiredLoginLocation(volume.DmsRepositoryName) ? fullPath : volume.Name;
                if (!ServiceHelper.DmsManager.LoginProcedure(volume, loginLocation))
                    return null;

                return repository.VolumeGetDmsFolder(volume, fullPath) ?? repository.VolumeCreateFolderCascade(volume, fullPath, true, null);
            }
        }

        /// <summary>
        /// The database rendition of a file in the DMS (stored with its document and version when
        /// new), with the page count given when there is one.
        /// </summary>
        public IDmsRendition GetDatabaseDmsRenditionFromDms(DmsFile inFile, int pages)
        {
            IDmsRendition rendition = GetDmsRendition().GetByDmsFile(inFile, inFile.VersionLabel);
            if (rendition != null && pages > 0 && rendition.PageCount != pages)
            {
                rendition.PageCount = pages;
                rendition.Save();
            }
            return rendition;
        }

        /// <summary>
        /// The object with the version label, or the object itself when the label is empty or not
        /// found; File System volumes log in against the volume joined with the file id.
        /// </summary>
        private DmsObject GetDmsObject(string dms, string volume, string fileId, string versionLabel)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetUserMappingDmsObject"))
            using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
            {
                DmsVolume dmsVolume = repository.GetVolume(ServiceHelper.DmsManager.GetDriverServiceEndpoint(dms), volume);
                string loginLocation = ServiceHelper.DmsManager.GetDriverName(dmsVolume.DmsRepositoryName).Equals(FileSystemDriver) ? volume + fileId : null;
                if (!ServiceHelper.DmsManager.LoginProcedure(dmsVolume, loginLocation))
                    return null;

                DmsObject obj = null;
                if (!StringHelper.IsNullOrEmpty(versionLabel, true))
                    obj = repository.VolumeGetDmsObjectFromLabel(dmsVolume, fileId, versionLabel);
                return obj ?? repository.VolumeGetDmsObjectFromID(dmsVolume, fileId);
            }
        }
    }
}
