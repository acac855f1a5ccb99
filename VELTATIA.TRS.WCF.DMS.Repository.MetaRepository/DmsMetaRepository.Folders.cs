/*
 * Passes object and folder operations on to the repository backend that each argument names, so
 * callers in this partial class never choose a backend themselves. Every public method follows the
 * same path. It checks the argument, requires a non-empty DmsRepositoryName that is a key of
 * EndPointToDriver, gets an IDmsRepository from EndPointToRepository for that name, and calls the
 * method of the same name on it inside a using block. Nothing is cached between calls; the only
 * shared state read here is the EndPointToDriver map and the Log instance. Methods taking a folder
 * list route the whole list by the first element's repository name alone.
 */
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.WCF.DMS.Repository.MetaRepository
{
    public partial class DmsMetaRepository : IDmsMetaRepository, IDmsRepositoryCore, IDmsMetaExecute, IDisposable
    {
        #region object

        /// <summary>
        /// Hands the object to its backend's ObjectRefresh and returns nothing, so any refreshed
        /// values reach the caller only through changes the backend makes to obj itself.
        /// </summary>
        public void ObjectRefresh(DmsObject obj)
        {
            // A null object is reported as ArgumentException rather than ArgumentNullException, so
            // callers catching by type must catch ArgumentException for this case and for the two
            // checks after it.
            if (obj == null)
            {
                // The IsErrorEnabled guard only skips the Log.Error call when error logging is
                // off. The exception below is thrown either way, so logging settings never change
                // control flow.
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in ObjectRefresh obj is null");
                throw new ArgumentException(
                    "Argument exception in ObjectRefresh obj is null");
            }
            // Both null and "" fail here. A name of only spaces passes this check and is rejected
            // by the key lookup below unless such a key is registered.
            if (String.IsNullOrEmpty(obj.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in ObjectRefresh obj.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in ObjectRefresh obj.DmsRepositoryName is null");
            }
            // The name must be a key of EndPointToDriver even though the repository itself comes
            // from EndPointToRepository. An unregistered name is therefore reported here as an
            // ArgumentException carrying that name, before any repository is requested.
            if (!EndPointToDriver.ContainsKey(obj.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in ObjectRefresh obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in ObjectRefresh obj.DmsRepositoryName is unknown: " + obj.DmsRepositoryName);
            }
            // The repository is obtained for this one call and disposed when the block ends, even
            // if ObjectRefresh throws. No instance is kept on this class between calls.
            using (IDmsRepository dmsRepository = EndPointToRepository(obj.DmsRepositoryName))
            {
                dmsRepository.ObjectRefresh(obj);
            }
        }
        #endregion

        #region folder

        /// <summary>
        /// Returns the backend's list of children for the folder, after the same three checks on
        /// the folder and its repository name.
        /// </summary>
        public IList<DmsObject> FolderGetChildren(DmsFolder folder)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetChildren folder is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetChildren folder is null");
            }
            if (String.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetChildren folder.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetChildren folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetChildren folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderGetChildren folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // Returning from inside using evaluates the backend call first and then runs
                // Dispose before the caller receives the list. Any list that reads lazily from its
                // repository would therefore be read after that repository is disposed.
                return dmsRepository.FolderGetChildren(folder);
            }
        }

        /// <summary>
        /// Sends the whole list to the single backend named by its first folder; the other folders'
        /// DmsRepositoryName values are never read. For example, a list [A from "r1", B from "r2"]
        /// is handled entirely by the "r1" repository.
        /// </summary>
        public IList<DmsFolderInfo> FolderListGetFolderInfos(IList<DmsFolder> folderList)
        {
            // An empty list is rejected the same as a null one and with the same "is null"
            // message, because First() below needs at least one element.
            if (folderList == null || !folderList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfos folderList is null");
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfos folderList is null");
            }
            // Only the first element's repository name is checked for being non-empty; later
            // elements go through with whatever names they carry.
            if (String.IsNullOrEmpty(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfos folderList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfos folderList.First().DmsRepositoryName is null");
            }
            // Key lookup uses the first element's name again, the same value that is checked above
            // and used for routing below.
            if (!EndPointToDriver.ContainsKey(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfos folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfos folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folderList.First().DmsRepositoryName))
            {
                // The list is forwarded as given, so order, duplicates and the shape of the
                // returned DmsFolderInfo list are decided by the backend.
                return dmsRepository.FolderListGetFolderInfos(folderList);
            }
        }

        /// <summary>
        /// Like FolderListGetFolderInfos, but passes depth through. No range check is made here, so
        /// zero or negative depths reach the backend unchanged.
        /// </summary>
        public IList<DmsFolderInfo> FolderListGetFolderInfosWithDepth(IList<DmsFolder> folderList, int depth)
        {
            // Null and empty lists both stop here; routing below needs a first element.
            if (folderList == null || !folderList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfosWithDepth folderList is null");
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfosWithDepth folderList is null");
            }
            if (String.IsNullOrEmpty(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfosWithDepth folderList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfosWithDepth folderList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfosWithDepth folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfosWithDepth folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folderList.First().DmsRepositoryName))
            {
                // depth is forwarded exactly as received; this layer neither clamps it nor reads
                // it.
                return dmsRepository.FolderListGetFolderInfosWithDepth(folderList, depth);
            }
        }

        /// <summary>
        /// Like FolderListGetFolderInfos, but passes the fields selector through unchanged. Which
        /// fields are filled in is left entirely to the backend.
        /// </summary>
        public IList<DmsFolderInfo> FolderListGetFolderInfosWithFields(IList<DmsFolder> folderList,
            DmsFolderInfoFields fields)
        {
            // Validation concerns only the list and its first element; fields is not inspected.
            if (folderList == null || !folderList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfosWithFields folderList is null");
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfosWithFields folderList is null");
            }
            if (String.IsNullOrEmpty(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfosWithFields folderList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfosWithFields folderList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfosWithFields folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfosWithFields folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folderList.First().DmsRepositoryName))
            {
                return dmsRepository.FolderListGetFolderInfosWithFields(folderList, fields);
            }
        }

        /// <summary>
        /// Combines the depth and fields variants. Both values are forwarded unchecked to the
        /// backend chosen by the first folder's repository name.
        /// </summary>
        public IList<DmsFolderInfo> FolderListGetFolderInfosWithDepthAndFields(
            IList<DmsFolder> folderList,
            int depth,
            DmsFolderInfoFields fields)
        {
            if (folderList == null || !folderList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfosWithDepthAndFields folderList is null");
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfosWithDepthAndFields folderList is null");
            }
            // As in the other list methods, only folderList.First() is checked, so a
            // mixed-repository list is not detected.
            if (String.IsNullOrEmpty(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfosWithDepthAndFields folderList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfosWithDepthAndFields folderList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListGetFolderInfosWithDepthAndFields folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderListGetFolderInfosWithDepthAndFields folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folderList.First().DmsRepositoryName))
            {
                return dmsRepository.FolderListGetFolderInfosWithDepthAndFields(folderList, depth, fields);
            }
        }

        /// <summary>
        /// Only folderList is validated and used for routing. The second list, list, is passed to
        /// the backend as given, whether null, empty or holding folders from another repository.
        /// </summary>
        public void FolderListAddRange(IList<DmsFolder> folderList, IList<DmsFolder> list)
        {
            // An empty folderList is rejected even when list has items, because the target backend
            // comes from folderList's first element.
            if (folderList == null || !folderList.Any())
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListAddRange folderList is null");
                throw new ArgumentException(
                    "Argument exception in FolderListAddRange folderList is null");
            }
            if (String.IsNullOrEmpty(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListAddRange folderList.First().DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderListAddRange folderList.First().DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folderList.First().DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderListAddRange folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderListAddRange folderList.First().DmsRepositoryName is unknown: " + folderList.First().DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folderList.First().DmsRepositoryName))
            {
                // Returns nothing; any effect of the add is whatever the backend does with the two
                // lists.
                dmsRepository.FolderListAddRange(folderList,list);
            }
        }

        /// <summary>
        /// Creates a file through the folder's backend and returns what the backend returns. Only
        /// the folder is checked; name, contentType, nativeType and initialVersion are forwarded
        /// unchecked, including null or empty values.
        /// </summary>
        public DmsFile FolderCreateFile(DmsFolder folder, string name, string contentType, string nativeType,
            string initialVersion)
        {
            // A null folder fails before any of the string arguments are looked at.
            if (folder == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderCreateFile folder is null");
                throw new ArgumentException(
                    "Argument exception in FolderCreateFile folder is null");
            }
            if (String.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderCreateFile folder.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderCreateFile folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderCreateFile folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderCreateFile folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The five arguments are forwarded in their received order, so the backend
                // receives exactly the caller's values.
                return dmsRepository.FolderCreateFile(folder, name, contentType, nativeType, initialVersion);
            }
        }

        /// <summary>
        /// Resolves a file below the folder through the folder's backend. Neither path nor
        /// contentType is checked here, so empty or null values are the backend's to handle.
        /// </summary>
        public DmsFile FolderGetDmsFileFromPath(DmsFolder folder, string path, string contentType)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetDmsFileFromPath folder is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetDmsFileFromPath folder is null");
            }
            if (String.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetDmsFileFromPath folder.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetDmsFileFromPath folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetDmsFileFromPath folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderGetDmsFileFromPath folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The DmsFile returned is the backend's result, passed back without change after
                // the repository has been disposed.
                return dmsRepository.FolderGetDmsFileFromPath(folder, path, contentType);
            }
        }

        #region version

        /// <summary>
        /// Returns the backend's full version list for the folder. The current and latest variants
        /// below use the same checks and routing and differ only in the backend method called.
        /// </summary>
        public IList<DmsVersion> FolderGetAllVersions(DmsFolder folder)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetAllVersions folder is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetAllVersions folder is null");
            }
            if (String.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetAllVersions folder.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetAllVersions folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetAllVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderGetAllVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // Whatever the backend returns for a folder without versions, whether an empty
                // list or null, reaches the caller unchanged.
                return dmsRepository.FolderGetAllVersions(folder);
            }
        }

        /// <summary>
        /// Same checks and routing as FolderGetAllVersions; only the backend's
        /// FolderGetCurrentVersions decides which versions count as current.
        /// </summary>
        public IList<DmsVersion> FolderGetCurrentVersions(DmsFolder folder)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetCurrentVersions folder is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetCurrentVersions folder is null");
            }
            if (String.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetCurrentVersions folder.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetCurrentVersions folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetCurrentVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderGetCurrentVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderGetCurrentVersions(folder);
            }
        }

        /// <summary>
        /// Same checks and routing as FolderGetAllVersions; the choice of which versions count as
        /// latest is left to the backend's FolderGetLatestVersions.
        /// </summary>
        public IList<DmsVersion> FolderGetLatestVersions(DmsFolder folder)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetLatestVersions folder is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetLatestVersions folder is null");
            }
            if (String.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetLatestVersions folder.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetLatestVersions folder.DmsRepositoryName is null");
            }
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetLatestVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderGetLatestVersions folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                return dmsRepository.FolderGetLatestVersions(folder);
            }
        }

        #endregion
        #region folderlist

        /// <summary>
        /// Returns the backend's list of subfolders for the folder. Unlike FolderGetChildren, the
        /// result is typed as DmsFolder rather than DmsObject.
        /// </summary>
        public IList<DmsFolder> FolderGetFolders(DmsFolder folder)
        {
            if (folder == null)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetFolders folder is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetFolders folder is null");
            }
            if (String.IsNullOrEmpty(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetFolders folder.DmsRepositoryName is null");
                throw new ArgumentException(
                    "Argument exception in FolderGetFolders folder.DmsRepositoryName is null");
            }
            // An unknown repository name is logged and thrown with the name appended, so the
            // message shows which key was missing from EndPointToDriver.
            if (!EndPointToDriver.ContainsKey(folder.DmsRepositoryName))
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Argument exception in FolderGetFolders folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
                throw new ArgumentException(
                    "Argument exception in FolderGetFolders folder.DmsRepositoryName is unknown: " + folder.DmsRepositoryName);
            }
            using (IDmsRepository dmsRepository = EndPointToRepository(folder.DmsRepositoryName))
            {
                // The subfolder list comes straight from the backend. This layer adds no
                // filtering, sorting or duplicate removal.
                return dmsRepository.FolderGetFolders(folder);
            }
        }

        #endregion

        #endregion
    }
}
