/*
 * Handles drag-and-drop work that links eCTD leaves to files held in a DMS. It turns dropped items
 * or leaf IDs into DmsContent entries. It moves or deletes a leaf's stored file when the leaf's
 * HRef changes or the leaf is removed, and it repeats those moves and deletes in the submission's
 * compiled destination. Collaborators arrive through Unity property injection as factories or Lazy
 * wrappers and are resolved on first use, so they must be injected before any method runs. Each
 * DMS operation opens a metadata repository in a using block, logs in to the target volume first
 * and runs inside a DMS log timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Unity;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Configuration.Interface;
using log4net;
using System.Reflection;
using System.Configuration;
using LogManager = log4net.LogManager;
using PathHelper = VELTATIA.TRS.Common.PDF.Vlm.Helpers.PathHelper;


namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Class that contains Drag Drop actions for eCTD leaves and DMS objects
    /// </summary>
    public class EctdDragDrop : IDisposable
    {
        /// <summary>
        /// One logger shared by all instances and named after this class; every method reports its
        /// failures through it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Framework Common

        /// <summary>
        /// Cached result of CreateFrameworkCommon; it stays null until FrameworkCommon is first
        /// read, and becomes null again after Dispose.
        /// </summary>
        private FrameworkCommon _frameworkCommon;

        [Dependency]
        public Func<FrameworkCommon> CreateFrameworkCommon { get; set; }

        /// <summary>
        /// Runs the factory once, on first access, and reuses the result afterwards. It returns
        /// null if the factory was never injected or was cleared by Dispose. MoveCompiledFileToHref
        /// relies on it for folder cleanup.
        /// </summary>
        public FrameworkCommon FrameworkCommon
        {
            get
            {
                if (_frameworkCommon == null && CreateFrameworkCommon != null)
                    _frameworkCommon = CreateFrameworkCommon();
                return _frameworkCommon;
            }
        }

        [Dependency]
        public Lazy<IPublication> CreatePublication { get; set; }

        #endregion Framework Common

        #region Service Helper

        /// <summary>
        /// Cached result of GetServiceHelper; every repository and DmsManager call in this class
        /// goes through it.
        /// </summary>
        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Uses the same lazy pattern as FrameworkCommon. A missing factory yields null, so the DMS
        /// methods here need the factory injected before they are called.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                    _serviceHelper = GetServiceHelper();
                return _serviceHelper;
            }
        }

        #endregion Service Helper

        /// <summary>
        /// Function to determine if we can show the moveandreplacetab
        /// Returns false, if condition not met.
        /// </summary>
        /// <param name="sourceObj"></param>
        /// <returns></returns>
        public bool IsAvailable(object sourceObj)
        {
            // Only arrays with more than one element are checked; a single object, a one-element
            // array or any non-array source is reported as available.
            if (sourceObj is Array)
            {
                Array arraySource = sourceObj as Array;
                if (arraySource.Length > 1)
                {
                    //Do not display the function when there is selection of multiple compound outbox
                    int compoundCount = 0;
                    foreach (object obj in arraySource)
                    {
                        if (obj is DmsCompound)
                        {
                            compoundCount++;
                        }
                    }

                    // Any DmsCompound in a multi-selection hides the function. For example, a
                    // selection of two files and one compound gives compoundCount 1 and returns
                    // false.
                    if (compoundCount > 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Configuration source that GetCopyFolder reads for its "Copy Folder" entries.
        /// </summary>
        [Dependency()]
        public Lazy<IConfig> GetConfig { get; set; } // ICH Config

        /// <summary>
        /// Retrieves List of DMS objects from source file.
        /// </summary>
        /// <param name="sourceArray">source array</param>
        /// <returns>array of DMS contents</returns>
        /// <exception cref="Exception">Throws exception - Failed to add file to the submission</exception>
        public DmsContent[] GetDmsObjects(Array sourceArray)
        {
            try
            {
                // count only sizes the volume cache below. sourceArray must hold at least one
                // element, because element 0 is read unconditionally on the next line.
                int count = sourceArray.Length;
                var dmsContents = new ArrayList();
                // When the first element is a DmsFolder, the whole drop is treated as that folder:
                // its direct DmsFile children become the result and the array's other elements are
                // ignored.
                var folder = sourceArray.GetValue(0) as DmsFolder;
                using (LogTimerFactory.DMSTimer(Log, "GetDmsObjects"))
                {
                    if (folder != null)
                    {
                        using (var dms = ServiceHelper.GetDmsMetaRepository())
                        {
                            // Only direct children that are DmsFile are taken; subfolders and
                            // other objects are skipped and not recursed into.
                            foreach (var obj in dms.FolderGetChildren(folder))
                            {
                                if (obj is DmsFile)
                                {
                                    var file = obj as DmsFile;
                                    dmsContents.Add(new DmsContent(file, file.ContentType));
                                }
                            }
                        }
                    }
                    else
                    {

                        // Otherwise each element is resolved on its own, in parallel. Results are
                        // written to files by index, so the output keeps the input order whichever
                        // thread finishes first.
                        var cachedDmsVolume = new List<DmsVolume>(count);
                        var sourceObj = sourceArray.Cast<object>().ToArray();
                        var files = new object[sourceObj.Length];
                        Parallel.For(0, sourceArray.Length, index =>
                        {
                            var obj = sourceObj[index];
                            // A string is a path. Paths that are not already DMS paths are
                            // converted to network paths before being split.
                            if (obj is string)
                            {
                                var driver = "";
                                var volumeName = "";
                                var fullpath = "";
                                var strFullPath = obj as string;
                                if (!PathHelper.IsDmsPath(obj as string))
                                {
                                    strFullPath = new FileSystemUtil().ConvertToNetworkPath(obj as string);
                                }

                                DmsVolume volume = null;


                                // The lock makes volume lookup and login run one thread at a time.
                                // Each volume is therefore logged in to once per call, and the
                                // shared cache list is never changed concurrently.
                                lock (cachedDmsVolume)
                                {
                                    using (IDmsMetaRepository dms = ServiceHelper.GetDmsMetaRepository())
                                    {
                                        // Endpoints are tried in order until one can split the
                                        // path into driver, volume name and volume-relative path;
                                        // the first endpoint that succeeds wins.
                                        foreach (var endpoint in ServiceHelper.DmsManager.GetEndpointNames())
                                        {
                                            if (dms.SplitFullName(endpoint, strFullPath, out driver,
                                                    out volumeName, out fullpath))
                                            {
                                                // A cached volume must match both the volume name
                                                // and the service endpoint of the split driver; a
                                                // hit skips the login.
                                                volume = cachedDmsVolume.FirstOrDefault(x => x.Name == volumeName && x.DmsRepositoryName == ServiceHelper.DmsManager.GetDriverServiceEndpoint(driver));
                                                if (volume != null)
                                                    break;

                                                // A newly found volume is logged in to before it is
                                                // cached. A negative login result throws
                                                // DmsUnauthenticatedException; Parallel.For surfaces
                                                // it wrapped in an AggregateException, which the
                                                // outer catch logs and rethrows.
                                                volume = dms.GetVolume(endpoint,volumeName);
                                                //Login
                                                if (dms.VolumeTryLogin(dms.LoggedOnUser, volume, null) < 0)
                                                    throw new DmsUnauthenticatedException(
                                                        dms.EndPointToDriver[volume.DmsRepositoryName], volume.Name);

                                                cachedDmsVolume.Add(volume);
                                                break;
                                            }
                                        }
                                    }
                                }

                                try
                                {
                                    using (var dms = ServiceHelper.GetDmsMetaRepository())
                                    {
                                        var exten = "";
                                        // Only the DocumentumService repository is given a content
                                        // type, taken as the first entry mapped from the text
                                        // after the last dot. For example, "m1/cover.pdf" passes
                                        // "pdf". Other repositories receive an empty string.
                                        if (volume.DmsRepositoryName == "DocumentumService")
                                        {
                                            exten = dms.VolumeDosExt2ContentType(volume,
                                                fullpath.Substring(fullpath.LastIndexOf(".") + 1))[0];
                                        }

                                        var file = dms.VolumeGetDmsFileFromPath(volume, fullpath, exten);
                                        // A path that resolves to no file fails the whole drop
                                        // with this message after being logged.
                                        if (file == null)
                                            throw new Exception("Failed to add file to the submission");
                                        lock (files)
                                        {
                                            files[index] = new DmsContent(file, file.ContentType);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Error(e);
                                    throw e;
                                }

                            }
                            else if (obj is DmsFile)
                            {
                                // A DmsFile is wrapped with its own content type and a DmsContent
                                // passes through unchanged. Elements of any other type leave their
                                // slot null in the result.
                                var file = obj as DmsFile;
                                lock (files)
                                {
                                    files[index] = new DmsContent(file, file.ContentType);
                                }
                            }
                            else if (obj is DmsContent)
                            {
                                lock (files)
                                {
                                    files[index] = obj;
                                }
                            }

                        });

                        // The index-ordered results are appended in one step, including any null
                        // slots.
                        dmsContents.AddRange(files);
                    }
                }
                // The ArrayList is converted to a typed array; every non-null entry is a
                // DmsContent by construction.
                return dmsContents.ToArray(typeof(DmsContent)) as DmsContent[];
            }
            catch (Exception ex)
            {
                // Failures are logged at error level before being thrown on to the caller.
                if (Log.IsErrorEnabled)
                    Log.Error("GetDmsObjects threw exception: ", ex);
                throw ex;
            }

        }

        /// <summary>
        /// Function that takes the ILeafObject HRef and moves the leaf to HRef Dms location
        /// </summary>
        public void MoveFileToHref(ILeafObject leaf, string oldHref)
        {
            // Only leaves whose file is a DMS object are moved; leaves without a file object or
            // with another locator are left untouched.
            if (leaf.FileObject == null || leaf.FileLocator != VELTATIA.TRS.Common.Data.Interface.Enums.FileLocator.DmsObject)
                return;

            var oldExt = Path.GetExtension(oldHref);
            var newExt = Path.GetExtension(leaf.HRef);
            // A change of extension is refused: the HRef is rolled back to oldHref and nothing
            // moves. The comparison is case-sensitive, so renaming "a.PDF" to "b.pdf" is also
            // rolled back.
            if (oldExt != newExt)
            {
                leaf.HRef = oldHref;
                return;
            }

            if (leaf.HRef == oldHref)
                return;

            // The new name is passed to Move without its extension; the target folders come from
            // the HRef segments further down.
            var newFileName = Path.GetFileNameWithoutExtension(leaf.HRef);

            try
            {
                // The volume is found from the file object's driver through its service endpoint,
                // and it is logged in to before any lookup.
                var driver = leaf.FileObject.Dms;
                var endpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driver);
                var volume = ServiceHelper.DmsManager.GetVolume(endpoint, leaf.FileObject.Volume);

                using (LogTimerFactory.DMSTimer(Log, "MoveFileToHref"))
                {
                    using (var dms = ServiceHelper.GetDmsMetaRepository())
                    {
                        if (dms.VolumeTryLogin(dms.LoggedOnUser, volume, null) < 0)
                            throw new DmsUnauthenticatedException(
                                dms.EndPointToDriver[volume.DmsRepositoryName], volume.Name);
                        // The stored file is looked up by its initial ID and the leaf's bound
                        // version. Its parent folder is the starting point for finding the
                        // submission root.
                        var oldDmsfile =
                            dms.VolumeGetDmsObjectFromLabel(volume, leaf.FileObject.InitialID, leaf.BindVersion) as
                                DmsFile;
                        var oldDmsFolder = dms.ObjectGetParent(oldDmsfile) as DmsFolder;
                        // GetCopyFolder returns the longest configured copy folder that prefixes
                        // the file's reference path, or an empty string.
                        var copyDestination = GetCopyFolder(leaf);
                        // With a copy folder, the submission root is
                        // copyFolder\ApplicationName\SubmissionName\ plus a trailing separator.
                        // Ancestors are walked upward, comparing full paths case-insensitively,
                        // until one matches or no parent remains.
                        if (copyDestination != "")
                        {
                            copyDestination = Path.Combine(copyDestination, leaf.Submission.Application.Name);
                            copyDestination = Path.Combine(copyDestination, leaf.Submission.Name);
                            copyDestination = copyDestination + Path.DirectorySeparatorChar;
                            while (oldDmsFolder != null)
                            {
                                if (oldDmsFolder.FullPath.ToLower() == copyDestination.ToLower())
                                {
                                    break;
                                }
                                else
                                {
                                    oldDmsFolder = dms.ObjectGetParent(oldDmsFolder) as DmsFolder;
                                }
                            }
                        }
                        else
                        {
                            // Without a copy folder, the root is found by depth: one parent step
                            // per "/" in oldHref. For example, "m1/us/cover.pdf" splits into 3
                            // parts, so the loop climbs 2 levels from the file's folder (us) to
                            // the submission root.
                            int count = oldHref.Split('/') .Length;
                            while (count != 1)
                            {
                                oldDmsFolder = dms.ObjectGetParent(oldDmsFolder) as DmsFolder;
                                count--;
                            }

                        }
                        // Each HRef segment except the last, which is the file name, is passed in
                        // order to FolderCreateFolderWithNativeType, each under the previous
                        // result. For example, "m1/eu/letter.pdf" goes through "m1" and then "eu".
                        string[] newFolder = leaf.HRef.Split('/');
                        for (int i = 0; i < newFolder.Length - 1; i++)
                        {
                            oldDmsFolder = dms.FolderCreateFolderWithNativeType(oldDmsFolder, newFolder[i]);
                        }
                        // The file is moved into the final folder under its new base name with
                        // version label 1.0. The returned DmsFile is what the rendition and new
                        // initial ID are built from.
                        var file = ServiceHelper.DmsManager.Move(oldDmsfile, oldDmsFolder, newFileName,
                            "1.0");

                        var content = new DmsContent(file, file.ContentType);
                        // A new rendition is created for the moved file and bound to the leaf. The
                        // leaf row is saved before the file object's fields are changed.
                        var rendition = GetApplicationExplorer.Value.CreateDmsRendition(content, leaf.BindVersion,
                            leaf.FileObject.ContentType, leaf.Submission.Region, leaf.Submission.Version);

                        leaf.DmsRendition = rendition;
                        leaf.DmsRenditionKey = rendition.ID;
                        leaf.UpdateDb();

                        // The reference path is the volume name followed by the new initial ID.
                        // For AmazonS3 files it is rebuilt as Dms\Volume\InitialID instead, with a
                        // backslash inserted before the ID when it lacks one, unless the path
                        // already begins with AmazonS3.
                        leaf.FileObject.InitialID = file.InitialID;
                        string newReferencePath = leaf.FileObject.Volume +  leaf.FileObject.InitialID;

                        if (leaf.FileObject.Dms != null && leaf.FileObject.Dms.Equals("AmazonS3") && !newReferencePath.StartsWith("AmazonS3"))
                        {

                            string filePath = leaf.FileObject.InitialID;
                            if(!filePath.StartsWith("\\"))
                            {
                                filePath = "\\" + filePath;
                            }
                            newReferencePath = leaf.FileObject.Dms + "\\" + leaf.FileObject.Volume + filePath;
                        }

                        // The reference path is stored only when it has a directory part. In that
                        // case, the folder that ObjectGetParent reports for the old file object is
                        // deleted with cascade once it has no children.
                        if (!string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(newReferencePath)))
                        {
                            leaf.FileObject.ReferencePath = newReferencePath;
                            if (oldDmsfile != null)
                            {
                                DmsFolder parentOldFolder = dms.ObjectGetParent(oldDmsfile) as DmsFolder;
                                if (dms.FolderGetChildren(parentOldFolder).Count == 0)
                                {
                                    dms.VolumeDeleteWithCascade(parentOldFolder.Volume, parentOldFolder,false);
                                }
                            }
                        }

                        // The file object is saved whether or not the reference path was replaced,
                        // so the new InitialID is persisted either way.
                        leaf.FileObject.UpdateDb();

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and the method returns normally; the caller gets no
                // exception.
                if (Log.IsErrorEnabled)
                    Log.Error("MoveFileToHref threw exception: ", e);
                e.ToString();
                return;
            }
        }

        /// <summary>
        /// Repeats an HRef rename inside the submission's compiled destination. The file at
        /// Destination\Application\Submission\oldHref is moved under the folders and name given by
        /// the new HRef.
        /// </summary>
        public void MoveCompiledFileToHref(ILeafObject leaf, string oldHref)
        {
            ConvertHelper helper = new ConvertHelper();
            // Does nothing unless the MoveCompiledFileToHref app setting converts to true.
            if (!helper.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["MoveCompiledFileToHref"]))
                return;

            // Continues for any leaf with a file object, and for CompiledFile leaves even when
            // they have none.
            if (leaf == null || (leaf.LeafType != VELTATIA.TRS.Common.Data.Interface.Enums.LeafType.CompiledFile && leaf.FileObject == null))
                return;

            // A submission without a destination has nothing to mirror.
            if (StringHelper.IsNullOrEmpty(leaf.Submission.Destination, true))
                return;

            var oldExt = Path.GetExtension(oldHref);
            var newExt = Path.GetExtension(leaf.HRef);
            // Uses the same rollback rule as MoveFileToHref, but the extension and HRef
            // comparisons go through StringHelper.Equals with its flags set.
            if (!StringHelper.Equals(oldExt, newExt, true, true, true))
            {
                leaf.HRef = oldHref;
                return;
            }

            if (StringHelper.Equals(leaf.HRef, oldHref, true, true, true))
                return;

            var newFileName = Path.GetFileNameWithoutExtension(leaf.HRef);

            try
            {
                // link is the submission's folder in the destination. path is the old file's
                // location inside that folder; it is canonicalised and then resolved to a volume
                // and a volume-relative path.
                var link = leaf.Submission.Destination;
                link = VELTATIA.TRS.Common.Win.IO.Path.Combine(link, leaf.Submission.Application.Name);
                link = VELTATIA.TRS.Common.Win.IO.Path.Combine(link, leaf.Submission.Name);
                var path = VELTATIA.TRS.Common.Win.IO.Path.Combine(link, oldHref);
                path = VELTATIA.TRS.Common.Win.IO.Path.Canonicalize(path, false);
                string fullpath = string.Empty;
                var volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(path, out fullpath);

                using (LogTimerFactory.DMSTimer(Log, "MoveFileToHref"))
                {
                    using (var dms = ServiceHelper.GetDmsMetaRepository())
                    {
                        if (dms.VolumeTryLogin(dms.LoggedOnUser, volume, null) < 0)
                            throw new DmsUnauthenticatedException(
                                dms.EndPointToDriver[volume.DmsRepositoryName], volume.Name);

                        string ctype = string.Empty;
                        // The file is looked up by the rendition's content type. Without a
                        // rendition, the old path's extension minus the dot is used; for example,
                        // ".../cover.pdf" gives "pdf".
                        if (leaf.DmsRendition == null)
                        {
                            ctype = VELTATIA.TRS.Common.Win.IO.Path.GetExtension(path).Replace(".", "");
                        }
                        else
                        {
                            ctype = leaf.DmsRendition.ContentType;
                        }
                        var dmsFile = dms.VolumeGetDmsFileFromPath(volume, fullpath, ctype);

                        // If the compiled copy is not present, nothing is moved and no error is
                        // raised.
                        if (dmsFile == null)
                            return;

                        // The volume-relative submission path is the part of link after the first
                        // case-insensitive occurrence of the volume name. For example, a link
                        // ending "\Vol1\App\Seq" on volume Vol1 yields "\App\Seq". That path is
                        // created together with any missing ancestors.
                        var index = link.IndexOf(volume.Name, StringComparison.OrdinalIgnoreCase);
                        var newfolder = dms.VolumeCreateFolderCascade(volume, link.Substring(index + volume.Name.Length), true, String.Empty);
                        // Each "/"-separated part of the new HRef's directory name is then passed
                        // in order to FolderCreateFolderWithNativeType below the submission
                        // folder.
                        foreach (var foldername in VELTATIA.TRS.Common.Win.IO.Path.GetDirectoryName(leaf.HRef).Split('/'))
                        {
                            newfolder = dms.FolderCreateFolderWithNativeType(newfolder, foldername,
                                String.Empty);
                        }
                        ServiceHelper.DmsManager.Move(dmsFile, newfolder, newFileName,
                            "1.0");

                        // The parent is read from the same dmsFile object after the move, and
                        // CascadeFolderDelete also receives the old path.
                        var oldfolder = dms.ObjectGetParent(dmsFile) as DmsFolder;
                        if (oldfolder != null) //remove empty folders
                        {
                            FrameworkCommon.CascadeFolderDelete(oldfolder, path);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown.
                Log.Error(e);
            }
        }

        /// <summary>
        /// Picks the longest configured "Copy Folder" value that the leaf's reference path starts
        /// with, ignoring case, and returns it in its configured casing. It returns an empty string
        /// when no value matches. For example, with entries "X:\a" and "X:\a\b" and the path
        /// "x:\a\b\c.pdf", the result is "X:\a\b".
        /// </summary>
        private string GetCopyFolder(ILeafObject leaf)
        {
            ConfigCollection confcoll = (ConfigCollection)GetConfig.Value.GetConfigList("Copy Folder");
            string path = leaf.FileObject.ReferencePath.ToLower();
            string selectfolder = string.Empty;
            foreach (Config conf in confcoll)
            {
                if (path.StartsWith(conf.StringValue.ToLower()) && selectfolder.Length < conf.StringValue.Length)
                {
                    selectfolder = conf.StringValue;
                }
            }
            return selectfolder;
        }

        /// <summary>
        /// Function that Deletes an existing file in ectd
        /// </summary>
        public void DeleteFile(ILeafObject leaf)
        {
            // Leaves without a DMS file object, and Reference leaves, are skipped.
            if (leaf == null || leaf.FileObject == null || leaf.FileLocator != VELTATIA.TRS.Common.Data.Interface.Enums.FileLocator.DmsObject ||
                (leaf.LeafType == VELTATIA.TRS.Common.Data.Interface.Enums.LeafType.Reference))
                return;

            try
            {
                // The volume is resolved from the file object's driver through its service
                // endpoint and logged in to before the delete.
                var driver = ServiceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                var volume = ServiceHelper.DmsManager.GetVolume(driver, leaf.FileObject.Volume);

                using (LogTimerFactory.DMSTimer(Log, "DeleteFile"))
                {
                    using (var dms = ServiceHelper.GetDmsMetaRepository())
                    {
                        if (dms.VolumeTryLogin(dms.LoggedOnUser, volume, null) < 0)
                            throw new DmsUnauthenticatedException(
                                dms.EndPointToDriver[volume.DmsRepositoryName], volume.Name);

                        // Deletes the version bound to the leaf, found by the file object's
                        // initial ID.
                        var file =
                            dms.VolumeGetDmsObjectFromLabel(volume, leaf.FileObject.InitialID, leaf.BindVersion) as
                                DmsFile;
                        dms.VolumeDelete(volume, file);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and the method returns without rethrowing.
                if (Log.IsErrorEnabled)
                    Log.Error("DeleteFile threw exception: ", e);
                e.ToString();
                return;
            }
        }

        /// <summary>
        /// Function that Deletes an existing file in Link in Compiled Location
        /// </summary>
        public void DeleteFileFromCompiledLocation(ILeafObject leaf)
        {
            // Requires a file object and a submission destination; otherwise nothing happens.
            if (leaf == null || leaf.FileObject == null)
                return;

            string link = leaf.Submission.Destination;
            if (StringHelper.IsNullOrEmpty(link, true))
                return;

            try
            {
                string fullpath = string.Empty;
                // The destination resolves to a volume and a path inside it, to which application,
                // submission and HRef are appended. For example, fullpath "/out", application
                // "App", submission "0001" and HRef "m1/a.pdf" give "/out/App/0001/m1/a.pdf"
                // before canonicalisation.
                var volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(link, out fullpath);

                using (LogTimerFactory.DMSTimer(Log, "MoveFileToHref"))
                {
                    using (var dms = ServiceHelper.GetDmsMetaRepository())
                    {
                        if (dms.VolumeTryLogin(dms.LoggedOnUser, volume, null) < 0)
                            throw new DmsUnauthenticatedException(
                                dms.EndPointToDriver[volume.DmsRepositoryName], volume.Name);

                        var dosPath = string.Format("{0}/{1}/{2}", fullpath, leaf.Submission.Application.Name,
                            leaf.Submission.Name);
                        dosPath = VELTATIA.TRS.Common.Win.IO.Path.Combine(dosPath, leaf.HRef);
                        dosPath = VELTATIA.TRS.Common.Win.IO.Path.Canonicalize(dosPath, false);
                        // The content type is chosen the same way as in MoveCompiledFileToHref:
                        // the rendition's type, or else the path's extension without the dot.
                        var dmsFile = dms.VolumeGetDmsFileFromPath(volume, dosPath,
                            leaf.DmsRendition != null
                                ? leaf.DmsRendition.ContentType
                                : VELTATIA.TRS.Common.Win.IO.Path.GetExtension(dosPath).Replace(".", ""));

                        // A missing compiled file is not treated as an error.
                        if (dmsFile != null)
                        {
                            dms.VolumeDelete(volume, dmsFile);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures here are neither logged nor rethrown.
                e.ToString();
                return;
            }
        }

        /// <summary>
        /// Gets Dms object from LeafID
        /// </summary>
        public DmsContent[] GetDmsObjects(long[] leafIDs)
        {
            if (leafIDs == null)
                return null; //older client doesn't send the leaf IDs

            var count = leafIDs.Length;
            // An empty array also yields null rather than an empty result.
            if (count == 0)
                return null;

            var files = new ArrayList();
            try
            {
                // Volumes logged in to during this call are cached by name and repository name, so
                // each is logged in to once. The cache lasts only for this call.
                var cachedDmsVolume = new List<DmsVolume>(count);
                for (var i = 0; i < count; i++)
                {
                    // Leaves that are not found, have no file object, or whose full name maps to
                    // no volume are skipped without error.
                    var leaf = ObjectGeneratorService.Value.GetLeafInfo(leafIDs[i]);
                    if (leaf == null || leaf.FileObject == null) continue;
                    string fullpath = leaf.FileObject.FullName;

                    var volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(fullpath);
                    if (volume == null) continue;

                    var found = false;
                    var existingVolume =
                        cachedDmsVolume.FirstOrDefault(x => x.Name == volume.Name && x.DmsRepositoryName == volume.DmsRepositoryName);
                    if (existingVolume == null)
                    {
                        using (var dms = ServiceHelper.GetDmsMetaRepository())
                        {
                            // A failed login does not throw here. The leaf is skipped and the
                            // volume is not cached, so a later leaf on the same volume tries the
                            // login again.
                            found = dms.VolumeTryLogin(dms.LoggedOnUser, volume, null) >= 0;
                            if (found)
                                cachedDmsVolume.Add(volume);
                        }
                    }
                    else
                    {
                        volume = existingVolume;
                        found = true;
                    }

                    if (found)
                    {
                        using (LogTimerFactory.DMSTimer(Log, "GetDmsObjects"))
                        {
                            using (var dms = ServiceHelper.GetDmsMetaRepository())
                            {
                                // Each leaf's bound version is looked up by initial ID. The
                                // results follow the order of leafIDs, minus any skipped leaves or
                                // missing files.
                                var file =
                                    dms.VolumeGetDmsObjectFromLabel(volume, leaf.FileObject.InitialID, leaf.BindVersion) as
                                        DmsFile;
                                if (file != null)
                                {
                                    files.Add(new DmsContent(file, file.ContentType));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetDmsObjects threw exception: ", e);
                // Errors are logged and then rethrown with their original stack.
                throw;
            }

            return files.ToArray(typeof(DmsContent)) as DmsContent[];
        }


        #region CoreData

        /// <summary>
        /// Resolved by Unity
        /// </summary>
        [Dependency()] public Lazy<ApplicationExplorer> GetApplicationExplorer { get; set; }

        /// <summary>
        /// Resolved by Unity (don't delete or change) .RegisterType<IObjectGenerator, ObjectGenerator>();
        /// </summary>
        [Dependency()] public Lazy<IObjectGenerator> ObjectGeneratorService { get; set; } //to Resolved by Unity

        #endregion CoreData

        #region Dispose

        /// <summary>
        /// Dispose Function to dispose all of the fields of this class
        /// </summary>
        public void Dispose()
        {
            // Clears every injected factory and cached instance, so later property reads return
            // null. The cached service helper is disposed, while the framework helper is only
            // dropped.
            _frameworkCommon = null;
            CreateFrameworkCommon = null;
            ((IDisposable)_serviceHelper)?.Dispose();
            GetServiceHelper = null;
            GetConfig = null;
            CreatePublication = null;
            GetApplicationExplorer = null;
            ObjectGeneratorService = null;
        }

        #endregion Dispose

    }
}
