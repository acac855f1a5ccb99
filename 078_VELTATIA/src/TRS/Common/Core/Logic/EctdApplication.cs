using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class EctdApplication : IdObject, IEctdApplication
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EctdApplication));

        public virtual DataTable AllLeafs { get; set; }
        public virtual Hashtable Leafs { get; protected set; }
        public virtual IPrivileges Privileges { get; set; }
        public virtual CollectionBase AllSubmissions { get; set; }
        public virtual CollectionBase ListSubmissionForImportELNEREN { get; set; }
        public virtual DataTable ProcessList { get; set; }
        public virtual bool IsOpen()
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission GetSubmission(int sequence)
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission GetSubmissionBySubmissionKey(long submissionKey)
        {
            throw new NotImplementedException();
        }
        public virtual ILifeCycleFolder GetRootLifeCycle()
        {
            throw new NotImplementedException();
        }
        public virtual ILifeCycleFolder GetRootLifeCycle(ISubmission submission)
        {
            throw new NotImplementedException();
        }
        public virtual void BuildLifeCycleFolder(ILifeCycleFolder lifeCycleFolder, IFolderObject parent)
        {
            throw new NotImplementedException();
        }
        public virtual IEctdApplication Create()
        {
            throw new NotImplementedException();
        }
        public virtual IEctdApplication Open(long appid, bool openedFromPrimaryApplication = false)
        {
            throw new NotImplementedException();
        }
        public virtual IEctdApplication Open(long appid, long[] submissionList, bool openedFromPrimaryApplication = false, bool isIncludeDeleted = false)
        {
            throw new NotImplementedException();
        }
        public virtual IEctdApplication Open(IEctdApplication app)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetApplications()
        {
            throw new NotImplementedException();
        }
        public virtual IEctdApplication GetApplication(long appid)
        {
            throw new NotImplementedException();
        }
        public virtual IEctdApplication GetApplication(string applicationName)
        {
            throw new NotImplementedException();
        }
        public virtual List<IEctdApplication> GetApplication(List<string> array)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsNewSequenceValid(string appName, Func<CollectionBase, bool> predicate)
        {
            throw new NotImplementedException();
        }
        public virtual bool Exists(string applicationName)
        {
            throw new NotImplementedException();
        }
        public virtual IEctdApplication Open(string applicationName)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetSubmisisons(string applicationName)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetSubmissionsbyKey(long applicationKey)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject GetFolderObject(ISubmission sub, long folderNodeKey)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject GetFolderObject(IEctdApplication application, long folderNodeKey)
        {
            throw new NotImplementedException();
        }
        public virtual IPrivileges GetPrivileges(IUser user)
        {
            throw new NotImplementedException();
        }
        public virtual IPrivileges GetPrivileges(IUser user, IRegionalObject regionalObject)
        {
            throw new NotImplementedException();
        }
        public virtual IPrivileges GetCombinedApplicationUserPrivilege(IRegionalObject regional, DataSet dsPriv, long appid, ISecurityObject user)
        {
            throw new NotImplementedException();
        }
        public virtual IPrivileges IsNonePrivilegeUser(DataSet dsPriv, ISecurityObject user)
        {
            throw new NotImplementedException();
        }
        public virtual IPrivileges IsNonePrivilege(DataSet dsPriv, long secu)
        {
            throw new NotImplementedException();
        }
        public virtual DataSet GetEctdApplicationTree(bool bAllColumn)
        {
            throw new NotImplementedException();
        }
        public virtual DataSet GetEctdApplicationTree(bool bAllColumn, bool includeDeletedApp)
        {
            throw new NotImplementedException();
        }
        public virtual DataSet GetEctdApplicationTree(bool bAllColumn, params string[] regionNames)
        {
            throw new NotImplementedException();
        }
        public virtual DataSet GetGrantedApplicationDataSet(ISecurityObject user, bool combined, bool bAllColumn, IRegionalObject regionalObjectService = null)
        {
            throw new NotImplementedException();
        }
        public virtual DataSet GetGrantedAndDeletedApplicationDataSet(ISecurityObject user, bool combined, bool bAllColumn, IRegionalObject regionalObjectService = null, bool includeDeletedApp = false)
        {
            throw new NotImplementedException();
        }
        public virtual IPrivileges GetApplicationUserPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long secu)
        {
            throw new NotImplementedException();
        }
        public virtual int GetLeafNodeStatus(long leafNodeKey)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsSequenceExist(string applicationName, int sequence)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsSequenceExist(string applicationName, int newSequenceNumber, int oldSequenceNumber)
        {
            throw new NotImplementedException();
        }
        public virtual bool HasPrivilege(long applicationKey, long submissionKey, AccessPrivileges privCode)
        {
            throw new NotImplementedException();
        }
        public virtual bool Exists(string application, int sequence)
        {
            throw new NotImplementedException();
        }
        public virtual string GetStringSubbmissionID()
        {
            throw new NotImplementedException();
        }
        public virtual void SetFilterDetach(bool isFilterDetach)
        {
            throw new NotImplementedException();
        }
        public virtual IEctdApplication LoadSimpleAppIncludeDeletedApp(long appID, bool isIncludeDeleted)
        {
            throw new NotImplementedException();
        }
        public override void Dispose()
        {
        }
        public virtual void UpdateWith(IEctdApplication sibling)
        {
            throw new NotImplementedException();
        }
        public virtual int InternalGetHashCode()
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateApplicationInfo(string name, string description)
        {
            throw new NotImplementedException();
        }
        public virtual System.Collections.CollectionBase Submissions { get; set; }
        public virtual ILeafObject GetModifiedLeaf(ILeafObject leaf, bool isPreserveLeafID = true)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject GetModifiedLeafByHref(ILeafObject leaf)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject GetLeaf(long leafNodeKey, ILeafObject refLeaf)
        {
            throw new NotImplementedException();
        }
        public virtual IList<ILeafObject> GetLeaves(Dictionary<long, string> leaves, ILeafObject refLeaf)
        {
            throw new NotImplementedException();
        }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual Data.Domain.EctdApplication DataModel { get; set; }
        public virtual void InsertDb()
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateDb()
        {
            throw new NotImplementedException();
        }
        public virtual void DeleteDb()
        {
            throw new NotImplementedException();
        }
        public virtual Data.Domain.EctdApplication Data2Object(DataRow row)
        {
            throw new NotImplementedException();
        }
    }
}
