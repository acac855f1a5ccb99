using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Interface;
using System.Data;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// An application with its submissions, leaves and the privileges attached to it.
    /// </summary>
    public interface IEctdApplication : IDisposable, IUpdatable<IEctdApplication>, IApplication, INamedObject, IIdObject, IWCFObject<EctdApplication>
    {
        DataTable AllLeafs { get; set; }
        Hashtable Leafs { get; }
        IPrivileges Privileges { get; set; }
        CollectionBase AllSubmissions { get; set; }
        CollectionBase ListSubmissionForImportELNEREN { get; set; }
        DataTable ProcessList { get; set; }

        bool IsOpen();
        /// <summary>
        /// Sequence numbers are ints while submission keys are longs; keep the two lookups apart.
        /// </summary>
        ISubmission GetSubmission(int sequence);
        ISubmission GetSubmissionBySubmissionKey(long submissionKey);
        ILifeCycleFolder GetRootLifeCycle();
        ILifeCycleFolder GetRootLifeCycle(ISubmission submission);
        void BuildLifeCycleFolder(ILifeCycleFolder lifeCycleFolder, IFolderObject parent);
        IEctdApplication Create();
        /// <summary>
        /// openedFromPrimaryApplication defaults to false, so ordinary callers omit it.
        /// </summary>
        IEctdApplication Open(long appid, bool openedFromPrimaryApplication = false);
        /// <summary>
        /// submissionList limits which submissions are opened; isIncludeDeleted defaults to false,
        /// so deleted ones stay out unless asked for.
        /// </summary>
        IEctdApplication Open(long appid, long[] submissionList, bool openedFromPrimaryApplication = false, bool isIncludeDeleted = false);
        /// <summary>
        /// useOptimized asks for the submissions without their folder trees (the trees load by node group on use).
        /// </summary>
        IEctdApplication Open(long appid, bool openedFromPrimaryApplication, bool useOptimized);
        /// <summary>
        /// bypassCheckPrivileges opens every listed submission whatever the user's privileges (admin use).
        /// </summary>
        IEctdApplication Open(long appid, long[] submissionList, bool openedFromPrimaryApplication, bool isIncludeDeleted, bool bypassCheckPrivileges);
        IEctdApplication Open(IEctdApplication app);
        CollectionBase GetApplications();
        IEctdApplication GetApplication(long appid);
        IEctdApplication GetApplication(string applicationName);
        List<IEctdApplication> GetApplication(List<string> array);
        /// <summary>
        /// The predicate receives the submission collection and decides whether the new sequence is
        /// valid.
        /// </summary>
        bool IsNewSequenceValid(string appName, Func<CollectionBase, bool> predicate);
        bool Exists(string applicationName);
        IEctdApplication Open(string applicationName);
        /// <summary>
        /// The name is spelled as shown; implementations must match it exactly.
        /// </summary>
        IEnumerable<ISubmission> GetSubmisisons(string applicationName);
        CollectionBase GetSubmissionsbyKey(long applicationKey);
        IFolderObject GetFolderObject(ISubmission sub, long folderNodeKey);
        IFolderObject GetFolderObject(IEctdApplication application, long folderNodeKey);
        IPrivileges GetPrivileges(IUser user);
        IPrivileges GetPrivileges(IUser user, IRegionalObject regionalObject);
        IPrivileges GetCombinedApplicationUserPrivilege(IRegionalObject regional, DataSet dsPriv, long appid, ISecurityObject user);
        IPrivileges IsNonePrivilegeUser(DataSet dsPriv, ISecurityObject user);
        IPrivileges IsNonePrivilege(DataSet dsPriv, long secu);
        DataSet GetEctdApplicationTree(bool bAllColumn);
        DataSet GetEctdApplicationTree(bool bAllColumn, bool includeDeletedApp);
        /// <summary>
        /// regionNames is params, so any number of regions, including none, may be passed.
        /// </summary>
        DataSet GetEctdApplicationTree(bool bAllColumn, params string[] regionNames);
        /// <summary>
        /// regionalObjectService is optional and defaults to null.
        /// </summary>
        DataSet GetGrantedApplicationDataSet(ISecurityObject user, bool combined, bool bAllColumn, IRegionalObject regionalObjectService = null);
        DataSet GetGrantedAndDeletedApplicationDataSet(ISecurityObject user, bool combined, bool bAllColumn, IRegionalObject regionalObjectService = null, bool includeDeletedApp = false);
        IPrivileges GetApplicationUserPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long secu);
        int GetLeafNodeStatus(long leafNodeKey);
        bool IsSequenceExist(string applicationName, int sequence);
        /// <summary>
        /// Takes both the new and the old sequence number, for checks made while renumbering.
        /// </summary>
        bool IsSequenceExist(string applicationName, int newSequenceNumber, int oldSequenceNumber);
        bool HasPrivilege(long applicationKey, long submissionKey, AccessPrivileges privCode);
        bool Exists(string application, int sequence);
        /// <summary>
        /// The name is spelled as shown; implementations must match it exactly.
        /// </summary>
        string GetStringSubbmissionID();

        /// <summary>
        /// Force clear data that was checkout or detached
        /// </summary>
        void SetFilterDetach(bool isFilterDetach);

        /// <summary>
        /// The flag decides whether a deleted application can still be loaded.
        /// </summary>
        IEctdApplication LoadSimpleAppIncludeDeletedApp(long appID, bool isIncludeDeleted);

        /// <summary>
        /// Sections of the application locked by users, as the lock section rows read when it was opened.
        /// </summary>
        DataTable LockSectionList { get; set; }

        /// <summary>
        /// The folder and leaf keys hidden from the security object by extended access. aclEntries are ACL bitmap
        /// rows (user and group rows); null reuses the rows last given, or reads the user's own rows.
        /// With isCombined a node hidden by every one of the numberOfGroups groups is hidden too.
        /// </summary>
        (List<long>, List<long>) GetExtendedAccess(long securityKey, bool isCombined, int numberOfGroups, DataTable aclEntries = null);

        /// <summary>
        /// Stores the extended access of the security object on the submission: denied nodes are hidden, allowed ones
        /// shown again. The two dictionaries give the titles of the listed leaves and folders by key, for the log.
        /// </summary>
        bool SaveExtendedAccessPrivileges(ISecurityObject security, IEctdApplication ectdApp, ISubmission submission, string[] allowAddedNode, string[] denyAddedNode, string[] allowAddedFolder, string[] denyAddedFolder, Dictionary<string, string> addedParentNodeIdDictionary, Dictionary<string, string> nodeParentIdDictionary);
    }
}
