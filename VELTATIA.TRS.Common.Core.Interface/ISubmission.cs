/*
 * Declares the contract for a submission. It is a node container with an id and a name, it is
 * disposable and updatable, and it maps to EctdSubmission. It holds separate Configuration objects
 * for region, Ich and ELNEREN settings, plus sequence numbers, application keys, templates, node
 * groups, leaves, folders and privileges. Its methods look submissions up by application and
 * sequence and find leaves by id, href or rendition. They also copy links, inherit metadata into
 * other submissions, and change submission info, lock and detach state.
 */
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ISubmission : INodeContainer, INamedObject, IIdObject, IDisposable, IWCFObject<VELTATIA.TRS.Common.Data.Domain.EctdSubmission>, IUpdatable<ISubmission>
	{
        /// <summary>
        /// Region, ICH and ELNEREN settings are kept as separate Configuration objects, one for each
        /// template kind.
        /// </summary>
        System.Configuration.Configuration RegionConfiguration { get; set; }

        System.Configuration.Configuration IchConfiguration { get; set; }

        System.Configuration.Configuration ElnerenConfiguration { get; set; }

        String PrimarySubmissionCompiledPath { get; set; }

        Int32 SequenceNumber { get; set; }

        Int64 PrimaryApplicationKey { get; set; }

        Int64 ApplicationKey { get; set; }

        String ProductName { get; set; }
        Int64 Status { get; set; }

        DateTime SubmissionDate { get; set; }

        /// <summary>
        /// RelatedSequenceNumbers and RelatingSequenceNumbers are read-only int arrays. The string
        /// forms come from GetRelatedSequenceNumbers.
        /// </summary>
        Int32[] RelatedSequenceNumbers { get; }

        Int32[] RelatingSequenceNumbers { get; }

        String PrimaryAppTypeDescription { get; set; }

        String PrimaryApplicationNumber { get; set; }

        String PrimarySequenceNumber { get; set; }


        String ProductType { get; set; }

        String Destination { get; set; }

        IEctdApplication Application { get; set; }

        string SubmissionType { get; set; }

        String CompanyName { get; set; }
        CollectionBase Folders { get; set; }

        CollectionBase NodeExtensions { get; }

        DateTime CreationDate { get; set; }
        string LocatorID { get; set; }

        IEctdTemplate RegionalTemplate { get; set; }
        IEctdTemplate IchTemplate { get; set; }
        ITemplateNodeId IchTemplateNodeId { get; set; }

        IMetadataVariable IchMetadataVariable { get; set; }

        bool IsBelongToGroupSubmission { get; set; }

        IPrivileges Privileges { get; set; }

        String Region { get; }

        bool IsNonPrimarySubmission();

        bool IsPrimarySubmission();

        String Version { get; }

        /// <summary>
        /// Previous and Next are read-only, so a submission cannot be relinked through them.
        /// </summary>
        ISubmission Previous { get; }

        ISubmission Next { get; }

        String DefaultCopyFolder { get; set; }

        String DefaultOutputFolder { get; set; }

        /// <summary>
        /// Returns a bool for the new sequence number.
        /// </summary>
        bool EditSequenceNumber(Int32 newSequenceNumber);

        IProductName[] ProductNames { get; }
        /// <summary>
        /// Takes five positional booleans in this order: substance, dosage form, dosage strength,
        /// product, manufacturer. Call sites must keep that order.
        /// </summary>
        bool IsProduct(
            bool substance,
            bool dosageForm,
            bool dosageStrength,
            bool product,
            bool manufacturer);

        /// <summary>
        /// Leaves is an untyped ArrayList, so its elements must be cast.
        /// </summary>
        ArrayList Leaves { get; }

        ILeaf SelectSingleLeaf(Int64 renditionKey);

        INodeGroup RegionalNodeGroup { get; }

        INodeGroup RootNodeGroup { get; set; }

        bool IsLogWarnLevelForPDFCompileFailed { get; }

        String RegionType { get; set; }
        /// <summary>
        /// Both overloads return type and version through out parameters; the second also returns a
        /// name.
        /// </summary>
        void GetTemplateInfo(String category, out String type, out String version);
        void GetTemplateInfo(String category, out String type, out String version,out String name);

        CollectionBase GetSubmissions(IEctdApplication app);

        String RegionVersion { get; set; }

        String IchVersion { get; set; }

        String IchRegion { get; }

        IEctdTemplate GetTemplate(string name, string category, string templateName);

        String ElnerenVersion { get; set; }

        Int64 PrimarySubmissionKey { get; set; }

        /// <summary>
        /// Both lookups map a string leaf id to an Int64 object id.
        /// </summary>
        Int64 GetLeafObjectIdFromLeafId(string leafId);
        Int64 GetLeafObjectIdFromLeafIdPreserveLeafID(string leafId);

        ILeafObject SelectLeaf(String leafId);

        /// <summary>
        /// FindFolders accepts either one template node id or an array of them.
        /// </summary>
        IFolderObject[] FindFolders(String templateNodeId);

        INodeGroup IchNodeGroup { get; }

        IAdminNodeGroup Admin { get; }

        IFolderObject[] FindFolders(String[] templateNodeIds);

        IFolderObject[] FindNodeExtensions(IFolderObject parent);

        /// <summary>
        /// This overload adds the immediateLeafOnly flag to the parent folder.
        /// </summary>
        IFolderObject[] FindNodeExtensions(IFolderObject parent, bool immediateLeafOnly);

        /// <summary>
        /// Takes the new and old document keys first, then the new and old sequence numbers.
        /// </summary>
        void UpdateVLM(Int64 newDocKey, Int64 oldDocKey, Int32 newSeqNumber, Int32 oldSeqNumber);

        IPrivileges GetPrivileges(ISecurityObject user);
        DmsAttributeInfo[] FPAttributes { get; set; }

        /// <summary>
        /// This GetPrivileges overload adds an IRegionalObject to the user.
        /// </summary>
        IPrivileges GetPrivileges(ISecurityObject user, IRegionalObject regionalObject);

        CollectionBase GetSubmissions(Int64 appID);

        DmsAttributeInfo[] FDAttributes { get; set; }

        String GetSubmissionType();

        CollectionBase GetReadableSubmissions(IEctdApplication app);

        /// <summary>
        /// A submission can be fetched by application key or name plus a sequence number, or by
        /// submission id alone.
        /// </summary>
        ISubmission GetSubmission(Int64 appID, Int32 sequenceNumber);
        ISubmission GetSubmission(string appName, Int32 sequenceNumber);

        ISubmission CreateSubmission();

        INodeGroup CreateNodeGroup();

        ILifeCycleFolder CreateLifeCycleFolderNoParam();

        void SetAllLeavesFinal();

        /// <summary>
        /// return true if there is a submission with the same specified
        /// application type and same sequence.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="sequence"></param>
        /// <returns></returns>
        bool Exists(string application, Int32 sequence);

        bool IsLabel();

        /// <summary>
        /// Takes the Ich template first and the regional template second.
        /// </summary>
        void InsertDb(IEctdTemplate ichTemplate, IEctdTemplate regionalTemplate);
        void UpdateDocumentIdentifier(ISubmission submission);

        int GetNumOfSubmission(Int64 appid);

        /// <summary>
        /// The inherit calls and CreateSubmissionAdditions each take their target submissions as an
        /// array.
        /// </summary>
        void InheritRegionalMetadata(ISubmission[] inheritingSubmissions);

        void InheritICHMetadata(ISubmission[] inheritingSubmissions);

        void CreateSubmissionAdditions(ISubmission[] inheritingSubmissions);

        void InheritFirstDocMetadata(ISubmission[] inheritingSubmissions);

        /// <summary>
        /// This overload takes only the sequence number and the copy folder.
        /// </summary>
        void UpdateSubmissionInfo(Int32 sequenceNumber, String defaultCopyFolder);

        /// <summary>
        /// Also sets the output folder; a status of 0 keeps the submission's status.
        /// </summary>
        void UpdateSubmissionInfo(Int32 sequenceNumber, String defaultCopyFolder, String defaultOutputFolder, Int64 status);

        bool ValidateCloneRegionVersion(ISubmission selectedSub);

        /// <summary>
        /// Needs both the application and the submission keys plus an AccessPrivileges code.
        /// </summary>
        bool HasPrivilege(Int64 applicationKey, Int64 submissionKey, Common.Data.Interface.Enums.AccessPrivileges privCode);

        ArrayList Messages { get; set; }

        /// <summary>
        /// FindFirstLeaf returns one ILeafObject, while FindLeaves and FindLeavesDirectly return
        /// arrays; each accepts one rendition or several.
        /// </summary>
        ILeafObject FindFirstLeaf(IDmsRendition rendition);
        ILeafObject FindFirstLeaf(IDmsRendition[] renditions);
        ILeafObject[] FindLeavesDirectly(IDmsRendition[] renditions);

        INodeGroup GetNodeGroup(string category);

        IEnumerable<long> GetApplicationKeysbyTemplate(long templateKey, string applicationNumber);

        String[] GetRelatedSequenceNumbers(String templateNodeId);

        String[] GetRelatedSequenceNumbers(String templateNodeId, String metadataKey);

        string GetRelatedSeqString();

        string GetRelatedSeqMetadataKey();

        INodeGroup[] GetNodeGroups(String templateNodeId);

        /// <summary>
        /// Leaves and leaf id paths can be resolved from an href, optionally with a folder template
        /// node id.
        /// </summary>
        ILeafObject GetLeafFromHRef(String href);
        ILeafObject[] SelectLeaves(String leafId);
        ILeafObject[] SelectLeavesPreserveLeafID(String leafId);
        ILeafObject SelectLeaveByHref(String href);

        String GetLeafIdPathFromHRef(String href);

        String GetLeafIdPathFromHRefAndFolderNodeTemplateId(String href, String folderNodeTemplateId);

        String GetLeafIdFromHRef(String href);

        /// <summary>
        /// Takes a Boolean includePrevious flag beside the href.
        /// </summary>
        bool ContainsLeaf(String href, Boolean includePrevious);

        void SetFolderCompiled();

        /// <summary>
        /// Overloads with and without a metadataKey, matching the two GetRelatedSequenceNumbers
        /// overloads.
        /// </summary>
        void CreateRelatedSequenceNumber(String templateNodeId, String rsn, String metadataKey);

        ILeafObject[] FindLeaves(IDmsRendition rendition);
        ILeafObject[] FindLeaves(IDmsRendition[] renditions);


        CollectionBase GetSubmissions();

        ISubmission GetSubmission(Int64 submissionid);

        DataSet GetDataSetSubmissions(IEctdApplication app);

        void Create();

        /// <summary>
        /// Needs the target submission, the link copy settings and a logger.
        /// </summary>
        void CopyLinksTo(ISubmission targetSubmission, ICopyLinkInfos copyLinkInfos, VELTATIA.TRS.Common.Logging.Interface.ITrsLogger logger);

        /// <summary>
        /// Lock returns a Boolean result.
        /// </summary>
        Boolean Lock();

        /// <summary>
        /// Grants every user read-only access to this submission.
        /// </summary>
        void SetAllUsersReadAccessForSubmission();

        string GetSubmissionDate();

        void SaveMetadata(IMetaData md, INodeGroup ng, String dataName, String newValue, Int64 order);

        ISubmission GetSubmissionFromPrimaryApplicationNodeGroup(INodeGroup adminPrimaryNodeGroup);

        void CreateRelatedSequenceNumber(String templateNodeId, String rsn);

        /// <summary>
        /// return true if there is a submission with the same specified
        /// application type and same sequence.
        /// </summary>
        /// <param name="application"></param>
        ///  <param name="newSeqNum"></param>
        /// <param name="oldSeqNum"></param>
        /// <returns></returns>
        bool Exists(string application, Int32 newSeqNum, Int32 oldSeqNum);

        bool IsProductNameExists(IProductName newProductName);

        void CreateProductNames(IProductName[] productNames);

        /// <summary>
        /// Returns the sequence number as a string and the submission count through an out int.
        /// </summary>
        string GetFirstSequenceNumber(long applicationKey, string applicationType, string submissionType, out int submissionCount);

        IEnumerable<String> GetApplicationNumbers();

        /// <summary>
        /// This overload takes a CancellationToken and returns a DataSet; the application overload
        /// returns a CollectionBase.
        /// </summary>
        DataSet GetReadableSubmissions(System.Threading.CancellationToken token);

        /// <summary>
        /// Returns an int, not a bool.
        /// </summary>
        int isValidEditedSubmission();

        string HashAlgorithmName { get; }

        /// <summary>
        /// isDetached is a long, matching the IsDetached property, while IsDeleted is an int.
        /// </summary>
        void AttachDetachSubmision(long submissionKey, long isDetached);

        void RetoreDb(long submissionKey);

        string SubtanceTemplate();

        long IsDetached { get; set; }

        int IsDeleted { get; set; }

        DateTime DeletedDate { get; set; }

        /// <summary>
        /// A HashSet of long keys, so adding a key that is already present has no effect.
        /// </summary>
        HashSet<long> EditLockCollection { get; set; }

        /// <summary>
        /// Returns an EnumerableRowCollection of DataRow, which can be queried with LINQ to
        /// DataSet.
        /// </summary>
        EnumerableRowCollection<DataRow> GetSubmissionInformation(long submissionKey);
        ISubmission PreviousSubForImportELNEREN { get;}
    }
}
