/*
 * Changes the status of a submission's folders and their leaves to a target pair that is fixed at
 * construction, and resolves DMS versions along the way. RecSetStatus walks a folder and then its
 * subfolders depth-first. It applies a change only when IsValidFolderSet or IsValidLeafSet allows
 * the old-to-new transition and the section is not locked, then saves the change with UpdateDb and
 * writes an audit entry. When leaves move to Current, a CURRENT bind version is replaced with a
 * concrete number found by GetActualVersion and GetCurrentVersionNumber, which ask the DMS
 * repository for the version flagged current. UpdateLatestVersionAndPdfRendition separately
 * refreshes a leaf's latest version and PDF flag, and the service and lock-section helpers come
 * from Unity-injected factories created lazily on first use.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using log4net;
using System.Reflection;

#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    #region Class: Status Utility

    /// <summary>
    /// Status Utility
    /// </summary>
    public class StatusUtility : IDisposable
    {

        /// <summary>
        /// Parameterless constructor that Unity uses; it leaves both target statuses at their enum
        /// defaults, so the two-argument constructor is the one that sets the targets RecSetStatus
        /// and the transition checks compare against.
        /// </summary>
        [InjectionConstructor]
        public StatusUtility()
        {
        }

        #region Local Variables

        /// <summary>
        /// Target status written to each folder whose current status passes IsValidFolderSet; its
        /// name also forms the audit text key for both folders and leaves.
        /// </summary>
        private FolderStatus newFolderStatus;

        /// <summary>
        /// Target status written to leaves that pass IsValidLeafSet; a value of Current also
        /// triggers resolution of CURRENT bind versions.
        /// </summary>
        private LeafStatus newLeafStatus;

        #endregion

        public StatusUtility(FolderStatus newFolderStatus, LeafStatus newLeafStatus)
        {
            this.newFolderStatus = newFolderStatus;
            this.newLeafStatus = newLeafStatus;
        }
        
        #region recursive call
        /// <summary>
        /// Overload that collects no error or title lists, so a leaf whose CURRENT version can't be
        /// resolved is still given the new status instead of being skipped.
        /// </summary>
        public void RecSetStatus(IFolderObject folder, ISubmission sub, List<LockSection> lockSections = null, bool isUnlockStatus = false)
        {
            RecSetStatus(folder, null, null, sub, lockSections, isUnlockStatus);
        }

        /// <summary>
        /// errorList receives titles of leaves whose CURRENT version could not be resolved, and
        /// those leaves are left unchanged; fromCurrentList receives titles whose CURRENT bind
        /// version was replaced by a concrete number. A null lockSections means nothing is treated
        /// as locked.
        /// </summary>
        public void RecSetStatus(IFolderObject folder, ArrayList errorList, ArrayList fromCurrentList, ISubmission sub, List<LockSection> lockSections = null, bool isUnlockStatus = false)
        {
            // Works on the submission's version of the folder; a null result ends the call with
            // nothing changed, subfolders included.
            IFolderObject folderObj = folder.GetCurrentFolder(sub);

            bool isLocked = false;

            if (folderObj != null)
            {
                string newFolderStatusName = newFolderStatus.ToString();

                // A folder is locked when any lock section with its ID has IsLocked set; a locked
                // folder keeps its status, but its leaves and subfolders are still examined.
                isLocked = lockSections != null ? lockSections.Where(x => x.FolderNodeKey == folderObj.ID).Any(x => x.IsLocked) : false;

                if (IsValidFolderSet(folderObj.FolderNodeStatus) && !isLocked)
                {
                    // The status is saved before the asynchronous audit, which goes through the
                    // GetServiceHelper factory directly rather than the cached ServiceHelper
                    // property.
                    folderObj.FolderNodeStatus = newFolderStatus;
                    folderObj.UpdateDb();
                    GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(folderObj.DataModel.FolderNodeKey, AuditCategory.Folder, "AuditTrail.Folder." + newFolderStatusName, Array.Empty<string>()));
                }

                foreach (ILeafObject leaf in folderObj.GetLeafNodes())
                {
                    ILeafObject actualLeaf = leaf.ReferenceLeaf;

                    // Leaf locks are looked up by the folder ID that GetParentNormalFolderID
                    // returns for the leaf's parent, not by the leaf's own ID.
                    isLocked = lockSections != null ? lockSections.Where(x => x.FolderNodeKey == LockSectionBusiness.GetParentNormalFolderID(leaf.ParentFolder)).Any(x => x.IsLocked) : false;

                    // Because IsValidLeafSet lets only Replace reach Current, the
                    // version-resolution block below runs only for leaves moving from Replace to
                    // Current.
                    if (IsValidLeafSet(leaf.LeafNodeStatus) && !isLocked)
                    {
                        if (newLeafStatus == LeafStatus.Current)
                        {
                            if (leaf.LeafType == LeafType.Replacement)
                            {
                                // A replacement leaf takes the bind version of the leaf it
                                // references, so the CURRENT check below reflects the referenced
                                // leaf.
                                leaf.BindVersion = actualLeaf.BindVersion;
                            }

                            // Only a CURRENT bind version is resolved; any other label is kept as
                            // it stands.
                            if (StringHelper.Equals(leaf.BindVersion, "CURRENT", true, true, true))
                            {
                                string newVersionNumber = string.Empty;

                                if (leaf.LeafType == LeafType.Replacement)
                                {
                                    // For a replacement, the version is looked up on the
                                    // referenced leaf's document.
                                    newVersionNumber = GetActualVersion(leaf.ReferenceLeaf);
                                }
                                else
                                {
                                    newVersionNumber = GetActualVersion(leaf);
                                }

                                // Empty means the document or volume was unavailable, versioning
                                // was unsupported, login failed, or no DMS version was flagged
                                // current.
                                if (StringHelper.IsNullOrEmpty(newVersionNumber, true))
                                {
                                    // Leaves being deleted are not reported; with a null errorList
                                    // the leaf falls through and receives the new status while
                                    // keeping CURRENT as its bind version.
                                    if (errorList != null && leaf.Operation != Operation.Delete && leaf.LeafType != LeafType.Deleted)
                                    {
                                        errorList.Add(leaf.Title);
                                        // Skips the status change, database write and audit for
                                        // this leaf.
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Example: a CURRENT bind version whose DMS version 3 is
                                    // flagged current becomes "3", and the leaf title is recorded.
                                    leaf.BindVersion = newVersionNumber;

                                    if (fromCurrentList != null)
                                        fromCurrentList.Add(leaf.Title);
                                }
                            }
                        }

                        leaf.LeafNodeStatus = newLeafStatus;
                        // One UpdateDb call saves both the new status and any newly bound version
                        // number.
                        leaf.UpdateDb();

                        // Placeholder used in the audit when the leaf has no DMS document.
                        var leafName = "N/A";
                        if (leaf.FileObject != null)
                        {
                            leafName = leaf.FileObject.Name;
                        }

                        // Unlike the folder audit, this call is synchronous and uses the cached
                        // ServiceHelper; the message key is built from the folder status name with
                        // a .3 suffix and takes the leaf name, leaf ID and file name as arguments.
                        ServiceHelper.AuditTrailService.Audit(new TrsHistory(leaf.DataModel.LeafNodeKey, AuditCategory.Leaf, "AuditTrail.Leaf." + newFolderStatusName + ".3", new string[] { leaf.Name, leaf.LeafID, leafName }));
                    }
                }

                foreach (IFolderObject subFolder in folderObj.SubFolders)
                {
                    // The recursion shares errorList and fromCurrentList, so titles pile up across
                    // the whole tree; isUnlockStatus is not passed on and takes its default.
                    RecSetStatus(subFolder, errorList, fromCurrentList, sub, lockSections);
                }
            }
        }
        #endregion

        #region get Actual Version
        /// <summary>
        /// Gets the actual version.
        /// </summary>
        /// <param name="leafObj">The leaf obj.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public string GetActualVersion(ILeafObject leafObj)
        {
            IDmsDocument docObj = null;
            string currentVersion = string.Empty;

            if (leafObj != null)
            {
                docObj = leafObj.FileObject;

                // A leaf with no DMS document yields an empty string without any DMS call.
                if (docObj == null)
                {
                    return string.Empty;
                }

                try
                {
                    DmsVolume dmsVolume = null;
                    // The DMS manager maps the document's DMS name to a driver endpoint; the
                    // repository is opened only long enough to check version support and fetch the
                    // volume.
                    IDmsManager dmsMgr = ServiceHelper.DmsManager;

                    using (LogTimerFactory.DMSTimer(Log, "GetActualVersion"))
                    {
                        using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                        {
                            string driver = dmsMgr.GetDriverServiceEndpoint(docObj.Dms);

                            // When the driver doesn't support versioning, dmsVolume stays null and
                            // the method returns an empty string.
                            if (dmsRepository.CanSupportVersion(driver))
                            {
                                dmsVolume = dmsRepository.GetVolume(driver, docObj.Volume);
                            }
                        }
                    }

                    // Login on the volume must succeed before any object is read; a failed login
                    // also yields an empty string.
                    if (dmsVolume != null && dmsMgr.LoginProcedure(dmsVolume))
                    {
                        using (LogTimerFactory.DMSTimer(Log, "GetActualVersion"))
                        {
                            using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                            {
                                // Fetches the document using the leaf's bind version as its label,
                                // which is CURRENT when called from RecSetStatus, then hands the
                                // object on so GetCurrentVersionNumber can skip its own lookup.
                                var dmsObject = dmsRepository.VolumeGetDmsObjectFromLabel(dmsVolume, docObj.InitialID, leafObj.BindVersion);
                                currentVersion = GetCurrentVersionNumber(docObj, dmsObject, dmsVolume);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Failures are logged and rethrown, so a DMS error ends the whole RecSetStatus
                    // walk instead of landing in its error list, and changes already saved stay in
                    // place.
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetActualVersion threw exception: ", ex);
                    }

                    throw;
                }
            }

            return currentVersion;
        }


        /// <summary>
        /// Gets the current version number.
        /// </summary>
        /// <param name="fileObj">The file object.</param>
        /// <param name="dmsObject">The DMS object.</param>
        /// <param name="dmsVolume">The DMS volume.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public string GetCurrentVersionNumber(IDmsDocument fileObj, DmsObject dmsObject, DmsVolume dmsVolume)
        {
            string currentVersion = string.Empty;
            DmsFile targetFile = null;

            try
            {
                using (LogTimerFactory.DMSTimer(Log, "GetCurrentVersionNumber"))
                {
                    using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        // With no object supplied, the document is fetched by its initial ID
                        // instead of by label.
                        if (dmsObject == null)
                        {
                            targetFile = dmsRepository.VolumeGetDmsObjectFromID(dmsVolume, fileObj.InitialID) as DmsFile;
                        }
                        else
                        {
                            targetFile = dmsObject as DmsFile;
                        }

                        // Each listed version is fetched separately by its label, so the cost
                        // grows with the number of versions; the first one whose IsCurrent is set
                        // wins and ends the loop.
                        foreach (var versionNo in targetFile.Versions)
                        {
                            DmsFile dmsFileObj = dmsRepository.VolumeGetDmsObjectFromLabel(dmsVolume, fileObj.InitialID, versionNo.ToString()) as DmsFile;
                            if (dmsFileObj.IsCurrent)
                            {
                                currentVersion = versionNo.ToString();
                                break;
                            }
                        }

                        // Stays empty when no version is flagged current.
                        return currentVersion;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetCurrentVersionNumber threw exception: ", ex);
                }

                throw;
            }
        }

        #endregion

        #region IsValidFolderSet
        /// <summary>
        /// Determines whether [is valid folder set] [the specified current folder].
        /// </summary>
        /// <param name="oldFolderStatus">The current folder.</param>
        /// <returns></returns>
        private bool IsValidFolderSet(FolderStatus oldFolderStatus)
        {
            // Allowed folder moves are New to New or Review, Review to Review, New or Submit,
            // Validation to New or Submit, and Submit to Submit or New. Everything else is
            // refused, including any move into Validation and New straight to Submit.
            if (oldFolderStatus == FolderStatus.New)
            {
                if (newFolderStatus == FolderStatus.New || newFolderStatus == FolderStatus.Review)
                {
                    return true;
                }
            }
            if (oldFolderStatus == FolderStatus.Review)
            {
                if (newFolderStatus == FolderStatus.Review || newFolderStatus == FolderStatus.New)
                {
                    return true;
                }
            }
            if (oldFolderStatus == FolderStatus.Validation)
            {
                if (newFolderStatus == FolderStatus.New)
                {
                    return true;
                }
            }
            // Shared branch that lets both Review and Validation advance to Submit.
            if (oldFolderStatus == FolderStatus.Review || oldFolderStatus == FolderStatus.Validation)
            {
                if (newFolderStatus == FolderStatus.Submit)
                {
                    return true;
                }
            }
            if (oldFolderStatus == FolderStatus.Submit)
            {
                if (newFolderStatus == FolderStatus.Submit || newFolderStatus == FolderStatus.New)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region IsValidLeafSet
        /// <summary>
        /// Determines whether [is valid leaf set] [the specified current leaf].
        /// </summary>
        /// <param name="oldLeafStatus">The current leaf.</param>
        /// <returns></returns>
        private bool IsValidLeafSet(LeafStatus oldLeafStatus)
        {
            // Allowed leaf moves are New to Review, Review to New, Replace to New or Current, and
            // Current to New. Unlike folders, no status may be set to itself, so running again
            // with the same target changes no leaves and writes no leaf audit.
            if (oldLeafStatus == LeafStatus.New && newLeafStatus == LeafStatus.Review)
            {
                return true;
            }
            if (oldLeafStatus == LeafStatus.Review && newLeafStatus == LeafStatus.New)
            {
                return true;
            }
            if (oldLeafStatus == LeafStatus.Replace)
            {
                if (newLeafStatus == LeafStatus.New || newLeafStatus == LeafStatus.Current)
                {
                    return true;
                }
            }
            if (oldLeafStatus == LeafStatus.Current && newLeafStatus == LeafStatus.New)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region UpdateLatestVersionAndPdfRendition
        /// <summary>
        /// Refreshes a leaf's LatestVersion and HasPdfRendition from the DMS document its bind
        /// version points to, and returns true when a requested part was processed. Changes are
        /// made on the leaf object only; this method calls no UpdateDb, so the caller must save
        /// them.
        /// </summary>
        public bool UpdateLatestVersionAndPdfRendition(ILeafObject leaf, bool includeVersion, bool includePdfRendition)
        {
            if (!includeVersion && !includePdfRendition)
            {
                // Nothing to do.
                return false;
            }

            // A leaf without a DMS document cannot be checked.
            if (leaf == null || leaf.FileObject == null)
            {
                return false;
            }

            //if is file system, there is no version and rendition concept
            if (leaf.FileObject.Dms == "File System")
                return false;

            // Current bind version means the version will always be latest or newest one, so no need to update.
            if (StringHelper.Equals(leaf.BindVersion, "CURRENT", false, false, false))
            {
                return false;
            }

            try
            {
                IDmsManager dmsMgr = ServiceHelper.DmsManager;
                string driver = dmsMgr.GetDriverServiceEndpoint(leaf.FileObject.Dms);

                // Unlike GetActualVersion, the volume here comes from the DMS manager rather than
                // the meta repository, and no version-support check is made.
                DmsVolume dmsVolume = dmsMgr.GetVolume(driver, leaf.FileObject.Volume);

                if (dmsVolume == null)
                {
                    return false;
                }

                // A failed login returns false instead of throwing.
                if (!dmsMgr.LoginProcedure(dmsVolume))
                {
                    return false;
                }

                DmsFile dmsFileObj = null;

                using (LogTimerFactory.DMSTimer(Log, "UpdateLatestVersionAndPdfRendition - VolumeGetDmsObjectFromLabel"))
                {
                    using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        // The document is read at the leaf's own bind version label.
                        dmsFileObj = dmsRepository.VolumeGetDmsObjectFromLabel(dmsVolume, leaf.FileObject.InitialID, leaf.BindVersion) as DmsFile;
                    }
                }

                // No object at that label means nothing is updated.
                if (dmsFileObj == null)
                {
                    return false;
                }

                bool updated = false;

                if (includeVersion)
                {
                    // All version labels are copied into a list and sorted with
                    // NaturalStringComparer; the last entry after sorting is taken as the latest.
                    List<string> versionList = (from versionArray in dmsFileObj.Versions
                                                select versionArray).ToList();

                    versionList.Sort(new VELTATIA.TRS.API.eCTD.Plugin.Business.Comparers.NaturalStringComparer());

                    string currentLeafLatestVersion = versionList[versionList.Count - 1];

                    // LatestVersion is assigned only when it differs, but updated becomes true
                    // either way, so a true result does not mean the value changed.
                    if (!StringHelper.Equals(currentLeafLatestVersion, leaf.LatestVersion, false, false, false))
                    {
                        leaf.LatestVersion = currentLeafLatestVersion;
                    }

                    updated = true;
                }

                if (includePdfRendition)
                {
                    // HasPdfRendition is only ever set to true here; a document without a PDF
                    // content type leaves the existing flag as it is.
                    IList<string> contentTypes = dmsFileObj.ContentTypes;

                    if (contentTypes != null && contentTypes.Count > 0)
                    {
                        foreach (var currentContentType in dmsFileObj.ContentTypes)
                        {
                            // Matching is by substring on the lowercased content type text, so any
                            // type containing pdf counts, and the first match ends the loop.
                            if (currentContentType.ToString().ToLower().IndexOf("pdf") != -1)
                            {
                                leaf.HasPdfRendition = true;
                                updated = true;
                                break;
                            }
                        }
                    }
                }

                dmsMgr = null;
                driver = null;
                dmsVolume = null;

                // True when the version part was requested or when a PDF content type was found.
                return updated;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("UpdateLatestVersionAndPdfRendition threw exception: ", ex);
                }

                throw;
            }
        }
        #endregion

        #region Log
        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Creates the service helper from the injected factory on first access and caches it;
        /// returns null while no factory has been set.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (this._serviceHelper == null && this.GetServiceHelper != null)
                {
                    this._serviceHelper = GetServiceHelper();
                }
                return this._serviceHelper;
            }
        }
        IServiceHelper _serviceHelper;

        /// <summary>
        /// Unity fills this factory through property injection; RecSetStatus also calls it directly
        /// for folder audits.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper
        {
            get;
            set;
        }

        #region Implementation of IDisposable
        /// <summary>
        /// Dispose drops only the factory: a helper already cached in _serviceHelper stays
        /// available through ServiceHelper, while one not yet created can no longer be made.
        /// </summary>
        public void Dispose()
        {
            GetServiceHelper = null;
        }
        #endregion

        /// <summary>
        /// Factory for LockSectionBusiness, injected by Unity like GetServiceHelper and not cleared
        /// by Dispose.
        /// </summary>
        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness
        {
            get;
            set;
        }

        /// <summary>
        /// Same lazy create-and-cache pattern as ServiceHelper; null until a factory is injected.
        /// </summary>
        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                if (this._lockSectionBusiness == null && this.GetLockSectionBusiness != null)
                {
                    this._lockSectionBusiness = GetLockSectionBusiness();
                }
                return this._lockSectionBusiness;
            }
        }
        LockSectionBusiness _lockSectionBusiness;
    }
    #endregion
}
