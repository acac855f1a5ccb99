/*
 * Finds files and folders in a document management store from full paths by working out which
 * volume a path belongs to and what remains of the path inside that volume. Each lookup opens its
 * own metadata repository from the lazily cached service helper and disposes it when the call
 * ends. The path-based lookups log errors and return null. The index-file lookups read fixed file
 * names in a given folder and let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;

using log4net;

using Unity;

using Path = System.IO.Path;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using VELTATIA.TRS.Common.Core.Interface;
using System.IO;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class DmsBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Created from the injected factory on first use and then reused. It stays null if no
        /// factory was injected.
        /// </summary>
        public IServiceHelper ServiceHelper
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
        /// Get a DmsFolder based on its path.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public DmsFolder GetFolder(string fullPath)
        {
            try
            {
                // A null volume means the path matches no known volume, and the result is null.
                DmsVolume volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(fullPath);
                if (volume == null)
                {
                    return null;
                }

                // Both strings are lowercased with separators normalized so that the volume name
                // is matched regardless of case or slash style. The first occurrence in the path
                // is used.
                string volumeName = volume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).ToLower();
                int volumeIndex = fullPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)
                    .ToLower().IndexOf(volumeName, StringComparison.Ordinal);

                using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                {
                    // Example: "C:/Store/Vol1/a/b" with volume "Vol1" finds the name at index 9,
                    // so the folder path within the volume is "/a/b", cut from the original
                    // string.
                    return dmsMetaRepository.VolumeGetDmsFolder(volume, fullPath.Substring(volumeIndex + volume.Name.Length));
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetFolder eating exception: ", e);
                }
            }
            return null;
        }

        public DmsFile GetIndexFile(DmsObject dmsObject)
        {
            // The as cast passes null to the repository when the object is not a folder.
            DmsFolder dmsFolder = dmsObject as DmsFolder;
            using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
            {
                // Looks for the fixed name "index.xml" with type "xml" directly in the folder.
                return dmsMetaRepository.FolderGetDmsFileFromPath(dmsFolder, "index.xml", "xml");
            }
        }

        public DmsFile GetIndexR022File(DmsObject dmsObject)
        {
            DmsFolder dmsFolder = dmsObject as DmsFolder;
            using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
            {
                // Same lookup as GetIndexFile, but for the fixed name "index-r-022.xml".
                return dmsMetaRepository.FolderGetDmsFileFromPath(dmsFolder, "index-r-022.xml", "xml");
            }
        }

        /// <summary>
        /// Returns a DmsFile from the original DMS given its path
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public DmsFile GetFile(string fullPath)
        {
            //There are created vars on purpose to increase code clarity
            try
            {
                DmsVolume volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(fullPath);
                if (volume == null)
                {
                    return null;
                }

                string volumeName = volume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).ToLower();
                int volumeIndex = fullPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).ToLower().IndexOf(volumeName, StringComparison.Ordinal);
                // Same volume-relative split as GetFolder.
                string filepath = fullPath.Substring(volumeIndex + volume.Name.Length);
                // The extension is passed without its dot and keeps its case, for example
                // "doc.PDF" gives "PDF".
                string ext = Path.GetExtension(fullPath).Replace(".", "");

                using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                {
                    return dmsMetaRepository.VolumeGetDmsFileFromPath(volume, filepath, ext);
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetFile throw an error", e);
                }
            }

            return null;
        }

        public IList<DmsObject> GetChildrenFolder(DmsObject dmsObject)
        {
            try
            {
                DmsFolder dmsFolder = dmsObject as DmsFolder;
                using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                {
                    return dmsMetaRepository.FolderGetChildren(dmsFolder);
                }
            }
            catch
            {
                // Any failure, including a non-folder argument, gives null without logging.
                return null;
            }
        }
    }   //end of class DmsBusiness
}   //end of namespace
