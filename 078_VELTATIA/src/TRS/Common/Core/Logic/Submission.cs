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
    public class Submission : IdObject, ISubmission
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Submission));

        public virtual System.Configuration.Configuration RegionConfiguration { get; set; }
        public virtual System.Configuration.Configuration IchConfiguration { get; set; }
        public virtual System.Configuration.Configuration ElnerenConfiguration { get; set; }
        public virtual String PrimarySubmissionCompiledPath { get; set; }
        public virtual Int32 SequenceNumber { get; set; }
        public virtual Int64 PrimaryApplicationKey { get; set; }
        public virtual Int64 ApplicationKey { get; set; }
        public virtual String ProductName { get; set; }
        public virtual Int64 Status { get; set; }
        public virtual DateTime SubmissionDate { get; set; }
        public virtual Int32[] RelatedSequenceNumbers { get; protected set; }
        public virtual Int32[] RelatingSequenceNumbers { get; protected set; }
        public virtual String PrimaryAppTypeDescription { get; set; }
        public virtual String PrimaryApplicationNumber { get; set; }
        public virtual String PrimarySequenceNumber { get; set; }
        public virtual String ProductType { get; set; }
        public virtual String Destination { get; set; }
        public virtual IEctdApplication Application { get; set; }
        public virtual string SubmissionType { get; set; }
        public virtual String CompanyName { get; set; }
        public virtual CollectionBase Folders { get; set; }
        public virtual CollectionBase NodeExtensions { get; protected set; }
        public virtual DateTime CreationDate { get; set; }
        public virtual string LocatorID { get; set; }
        public virtual IEctdTemplate RegionalTemplate { get; set; }
        public virtual IEctdTemplate IchTemplate { get; set; }
        public virtual ITemplateNodeId IchTemplateNodeId { get; set; }
        public virtual IMetadataVariable IchMetadataVariable { get; set; }
        public virtual bool IsBelongToGroupSubmission { get; set; }
        public virtual IPrivileges Privileges { get; set; }
        public virtual String Region { get; protected set; }
        public virtual bool IsNonPrimarySubmission()
        {
            throw new NotImplementedException();
        }
        public virtual bool IsPrimarySubmission()
        {
            throw new NotImplementedException();
        }
        public virtual String Version { get; protected set; }
        public virtual ISubmission Previous { get; protected set; }
        public virtual ISubmission Next { get; protected set; }
        public virtual String DefaultCopyFolder { get; set; }
        public virtual bool EditSequenceNumber(Int32 newSequenceNumber)
        {
            throw new NotImplementedException();
        }
        public virtual IProductName[] ProductNames { get; protected set; }
        public virtual bool IsProduct( bool substance, bool dosageForm, bool dosageStrength, bool product, bool manufacturer)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList Leaves { get; protected set; }
        public virtual ILeaf SelectSingleLeaf(Int64 renditionKey)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup RegionalNodeGroup { get; protected set; }
        public virtual INodeGroup RootNodeGroup { get; set; }
        public virtual bool IsLogWarnLevelForPDFCompileFailed { get; protected set; }
        public virtual String RegionType { get; set; }
        public virtual void GetTemplateInfo(String category, out String type, out String version)
        {
            throw new NotImplementedException();
        }
        public virtual void GetTemplateInfo(String category, out String type, out String version,out String name)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetSubmissions(IEctdApplication app)
        {
            throw new NotImplementedException();
        }
        public virtual String RegionVersion { get; set; }
        public virtual String IchVersion { get; set; }
        public virtual String ElnerenVersion { get; set; }
        public virtual Int64 PrimarySubmissionKey { get; set; }
        public virtual Int64 GetLeafObjectIdFromLeafId(string leafId)
        {
            throw new NotImplementedException();
        }
        public virtual Int64 GetLeafObjectIdFromLeafIdPreserveLeafID(string leafId)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject SelectLeaf(String leafId)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject[] FindFolders(String templateNodeId)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup IchNodeGroup { get; protected set; }
        public virtual IAdminNodeGroup Admin { get; protected set; }
        public virtual IFolderObject[] FindFolders(String[] templateNodeIds)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject[] FindNodeExtensions(IFolderObject parent)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject[] FindNodeExtensions(IFolderObject parent, bool immediateLeafOnly)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateVLM(Int64 newDocKey, Int64 oldDocKey, Int32 newSeqNumber, Int32 oldSeqNumber)
        {
            throw new NotImplementedException();
        }
        public virtual IPrivileges GetPrivileges(ISecurityObject user)
        {
            throw new NotImplementedException();
        }
        public virtual DmsAttributeInfo[] FPAttributes { get; set; }
        public virtual IPrivileges GetPrivileges(ISecurityObject user, IRegionalObject regionalObject)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetSubmissions(Int64 appID)
        {
            throw new NotImplementedException();
        }
        public virtual DmsAttributeInfo[] FDAttributes { get; set; }
        public virtual String GetSubmissionType()
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetReadableSubmissions(IEctdApplication app)
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission GetSubmission(Int64 appID, Int32 sequenceNumber)
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission GetSubmission(string appName, Int32 sequenceNumber)
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission CreateSubmission()
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup CreateNodeGroup()
        {
            throw new NotImplementedException();
        }
        public virtual ILifeCycleFolder CreateLifeCycleFolderNoParam()
        {
            throw new NotImplementedException();
        }
        public virtual void SetAllLeavesFinal()
        {
            throw new NotImplementedException();
        }
        public virtual bool Exists(string application, Int32 sequence)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsLabel()
        {
            throw new NotImplementedException();
        }
        public virtual void InsertDb(IEctdTemplate ichTemplate, IEctdTemplate regionalTemplate)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateDocumentIdentifier(ISubmission submission)
        {
            throw new NotImplementedException();
        }
        public virtual int GetNumOfSubmission(Int64 appid)
        {
            throw new NotImplementedException();
        }
        public virtual void InheritRegionalMetadata(ISubmission[] inheritingSubmissions)
        {
            throw new NotImplementedException();
        }
        public virtual void InheritICHMetadata(ISubmission[] inheritingSubmissions)
        {
            throw new NotImplementedException();
        }
        public virtual void CreateSubmissionAdditions(ISubmission[] inheritingSubmissions)
        {
            throw new NotImplementedException();
        }
        public virtual void InheritFirstDocMetadata(ISubmission[] inheritingSubmissions)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateSubmissionInfo(Int32 sequenceNumber, String defaultCopyFolder)
        {
            throw new NotImplementedException();
        }
        public virtual bool ValidateCloneRegionVersion(ISubmission selectedSub)
        {
            throw new NotImplementedException();
        }
        public virtual bool HasPrivilege(Int64 applicationKey, Int64 submissionKey, Common.Data.Interface.Enums.AccessPrivileges privCode)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList Messages { get; set; }
        public virtual ILeafObject FindFirstLeaf(IDmsRendition rendition)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject FindFirstLeaf(IDmsRendition[] renditions)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject[] FindLeavesDirectly(IDmsRendition[] renditions)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup GetNodeGroup(string category)
        {
            throw new NotImplementedException();
        }
        public virtual IEnumerable<long> GetApplicationKeysbyTemplate(long templateKey, string applicationNumber)
        {
            throw new NotImplementedException();
        }
        public virtual String[] GetRelatedSequenceNumbers(String templateNodeId)
        {
            throw new NotImplementedException();
        }
        public virtual String[] GetRelatedSequenceNumbers(String templateNodeId, String metadataKey)
        {
            throw new NotImplementedException();
        }
        public virtual string GetRelatedSeqString()
        {
            throw new NotImplementedException();
        }
        public virtual string GetRelatedSeqMetadataKey()
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup[] GetNodeGroups(String templateNodeId)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject GetLeafFromHRef(String href)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject[] SelectLeaves(String leafId)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject[] SelectLeavesPreserveLeafID(String leafId)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject SelectLeaveByHref(String href)
        {
            throw new NotImplementedException();
        }
        public virtual String GetLeafIdPathFromHRef(String href)
        {
            throw new NotImplementedException();
        }
        public virtual String GetLeafIdPathFromHRefAndFolderNodeTemplateId(String href, String folderNodeTemplateId)
        {
            throw new NotImplementedException();
        }
        public virtual String GetLeafIdFromHRef(String href)
        {
            throw new NotImplementedException();
        }
        public virtual bool ContainsLeaf(String href, Boolean includePrevious)
        {
            throw new NotImplementedException();
        }
        public virtual void SetFolderCompiled()
        {
            throw new NotImplementedException();
        }
        public virtual void CreateRelatedSequenceNumber(String templateNodeId, String rsn, String metadataKey)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject[] FindLeaves(IDmsRendition rendition)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject[] FindLeaves(IDmsRendition[] renditions)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetSubmissions()
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission GetSubmission(Int64 submissionid)
        {
            throw new NotImplementedException();
        }
        public virtual DataSet GetDataSetSubmissions(IEctdApplication app)
        {
            throw new NotImplementedException();
        }
        public virtual void Create()
        {
            throw new NotImplementedException();
        }
        public virtual void CopyLinksTo(ISubmission targetSubmission, ICopyLinkInfos copyLinkInfos, VELTATIA.TRS.Common.Logging.Interface.ITrsLogger logger)
        {
            throw new NotImplementedException();
        }
        public virtual Boolean Lock()
        {
            throw new NotImplementedException();
        }
        public virtual string GetSubmissionDate()
        {
            throw new NotImplementedException();
        }
        public virtual void SaveMetadata(IMetaData md, INodeGroup ng, String dataName, String newValue, Int64 order)
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission GetSubmissionFromPrimaryApplicationNodeGroup(INodeGroup adminPrimaryNodeGroup)
        {
            throw new NotImplementedException();
        }
        public virtual void CreateRelatedSequenceNumber(String templateNodeId, String rsn)
        {
            throw new NotImplementedException();
        }
        public virtual bool Exists(string application, Int32 newSeqNum, Int32 oldSeqNum)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsProductNameExists(IProductName newProductName)
        {
            throw new NotImplementedException();
        }
        public virtual void CreateProductNames(IProductName[] productNames)
        {
            throw new NotImplementedException();
        }
        public virtual string GetFirstSequenceNumber(long applicationKey, string applicationType, string submissionType, out int submissionCount)
        {
            throw new NotImplementedException();
        }
        public virtual IEnumerable<String> GetApplicationNumbers()
        {
            throw new NotImplementedException();
        }
        public virtual DataSet GetReadableSubmissions(System.Threading.CancellationToken token)
        {
            throw new NotImplementedException();
        }
        public virtual int isValidEditedSubmission()
        {
            throw new NotImplementedException();
        }
        public virtual string HashAlgorithmName { get; protected set; }
        public virtual void AttachDetachSubmision(long submissionKey, long isDetached)
        {
            throw new NotImplementedException();
        }
        public virtual void RetoreDb(long submissionKey)
        {
            throw new NotImplementedException();
        }
        public virtual string SubtanceTemplate()
        {
            throw new NotImplementedException();
        }
        public virtual long IsDetached { get; set; }
        public virtual int IsDeleted { get; set; }
        public virtual DateTime DeletedDate { get; set; }
        public virtual HashSet<long> EditLockCollection { get; set; }
        public virtual EnumerableRowCollection<DataRow> GetSubmissionInformation(long submissionKey)
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission PreviousSubForImportELNEREN { get; protected set; }
        public virtual string GroupName { get; protected set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public override void Dispose()
        {
        }
        public virtual VELTATIA.TRS.Common.Data.Domain.EctdSubmission DataModel { get; set; }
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
        public virtual VELTATIA.TRS.Common.Data.Domain.EctdSubmission Data2Object(DataRow row)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateWith(ISubmission sibling)
        {
            throw new NotImplementedException();
        }
        public virtual int InternalGetHashCode()
        {
            throw new NotImplementedException();
        }
    }
}
