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
    public class LeafObject : NameObject, ILeafObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LeafObject));

        public event EventHandler Updated;
        public virtual IEnumerable Links { get; protected set; }
        public virtual IEnumerable<ILeafHyperLink> HyperLinks { get; protected set; }
        public virtual long LifeCycleOrigin { get; set; }
        public virtual string ModifiedFile { get; set; }
        public virtual string ModifiedFileID { get; set; }
        public virtual LeafStatus LeafNodeStatus { get; set; }
        public virtual IDmsDocument FileObject { get; protected set; }
        public virtual IDmsRendition DmsRendition { get; set; }
        public virtual Operation Operation { get; set; }
        public virtual string Checksum { get; set; }
        public virtual LeafType LeafType { get; set; }
        public virtual FileLocator FileLocator { get; set; }
        public virtual bool IgnoreUnderscores { get; set; }
        public virtual bool AutoRenameFiles { get; set; }
        public virtual bool HasOpenComments { get; set; }
        public virtual bool HasComments { get; set; }
        public virtual bool IsModifiedFileInPathFormat { get; protected set; }
        public virtual string BindVersion { get; set; }
        public virtual string xlinkHref { get; set; }
        public virtual bool IsPrimaryLeaf { get; set; }
        public virtual bool ReplacedByALC { get; set; }
        public virtual ILeafObject ReferenceLeaf { get; protected set; }
        public virtual IFolderObject ParentFolder { get; set; }
        public virtual long NodeGroupKey { get; set; }
        public virtual string LeafID { get; set; }
        public virtual string FileTag { get; set; }
        public virtual bool EnableIchNamingCheck { get; set; }
        public virtual string SiteId { get; set; }
        public virtual Modules Module { get; protected set; }
        public virtual double SortOrder { get; set; }
        public virtual long DmsRenditionKey { get; set; }
        public virtual string LeafPrefix { get; protected set; }
        public virtual long ReferenceLeafNodeKey { get; set; }
        public virtual string Title { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual long FolderNodeKey { get; set; }
        public virtual ILeafObject ModifiedLeaf { get; protected set; }
        public virtual ILeafObject ModifiedLeafPreserveLeafID { get; protected set; }
        public virtual string LeafIdPath { get; protected set; }
        public virtual ArrayList ReferencedLeafs { get; protected set; }
        public virtual CollectionBase EctdConfigs { get; set; }
        public virtual string ApplicationVersion { get; set; }
        public virtual string CompiledPdfVersion { get; set; }
        public virtual ISubmission ModifiedSubmission { get; set; }
        public virtual ILeafBookmark[] Bookmarks { get; protected set; }
        public virtual string ModifiedSequence { get; protected set; }
        public virtual SqlInt64 PropertyKey { get; set; }
        public virtual string GetOriginalLeafID()
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateDmsRenditionOfReferenceLeafs()
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateHrefOfReferenceLeafs()
        {
            throw new NotImplementedException();
        }
        public virtual string GetNewHrefForReferenceLeafs(ILeafObject mainLeaf, ILeafObject referencedLeaf)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetReferencedLeafs(long leafid)
        {
            throw new NotImplementedException();
        }
        public virtual void PrepareHref(string fileName, bool isByPassNamingConvention = false)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateReferenceLeafName(string contentTitle)
        {
            throw new NotImplementedException();
        }
        public virtual bool HasDependentLeaf()
        {
            throw new NotImplementedException();
        }
        public virtual string ReplaceInvalidCharacters(string href, string replacement)
        {
            throw new NotImplementedException();
        }
        public virtual string ReplaceInvalidCharacters(string href)
        {
            throw new NotImplementedException();
        }
        public virtual string GetNewHref(string href)
        {
            throw new NotImplementedException();
        }
        public virtual string GetNewHref(string href, bool enableNamingCheck)
        {
            throw new NotImplementedException();
        }
        public virtual DataSet GetReferenceLeafNodes(long leafId, long submisionId = 0)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject GetLeafObject(long leafid)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetLeafObjects(long folderId)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetLeafObjects(long submissionKey, LeafStatus[] leafStatus)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetLeafObjects(long submissionKey, LeafStatus[] leafStatus, string fileName)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsRendition GetDmsRenditionWithReference()
        {
            throw new NotImplementedException();
        }
        public virtual bool IsDraftDocument(string InitialID)
        {
            throw new NotImplementedException();
        }
        public virtual string DefaultDeletedLeafTitle { get; protected set; }
        public virtual bool AllowPDFVersionChange { get; protected set; }
        public virtual long LifeCycleOriginValue { get; protected set; }
        public virtual String InfoType { get; protected set; }
        public virtual IComment[] Comments { get; protected set; }
        public virtual bool CanFireLifeCycleModifiedEvent { get; protected set; }
        public virtual bool? HasPdfRendition { get; set; }
        public virtual bool IsCompiled { get; protected set; }
        public virtual bool IsNewVersionAvailable { get; protected set; }
        public virtual bool IsPdfRenditionAvailable { get; protected set; }
        public virtual bool IsPlaceholder { get; protected set; }
        public virtual bool IsElneren { get; protected set; }
        public virtual string LatestVersion { get; set; }
        public virtual void CopyLinksTo(ILeaf targetSourceLeaf, ICopyLinkInfos copyLinkInfos, ITrsLogger logger)
        {
            throw new NotImplementedException();
        }
        public virtual void FireLifeCycleModifiedEvent(ILeafObject leaf)
        {
            throw new NotImplementedException();
        }
        public virtual int GetBaseHashCode()
        {
            throw new NotImplementedException();
        }
        public virtual StringCollection GetExistingSourceDocuments(string volume, string initialId, string versionLabel, string contentType, long id, bool application)
        {
            throw new NotImplementedException();
        }
        public virtual string GetFileNameFromHref(string href)
        {
            throw new NotImplementedException();
        }
        public virtual string GetHRef()
        {
            throw new NotImplementedException();
        }
        public virtual string GetModifiedFile(ILifeCycleFolder parentLCFolder)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsValidHref(string href)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsValidHref(string href, bool enableNamingCheck)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsValidHref(string href, int maxLength)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsValidHref(string href, int maxLength, bool enableNamingCheck)
        {
            throw new NotImplementedException();
        }
        public virtual bool Parse(string leafId, out long submissionKey, out long leafKey)
        {
            throw new NotImplementedException();
        }
        public virtual IProperty Property { get; set; }
        public virtual ILeafObject CreateLeafObject()
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject CreateFolderObject()
        {
            throw new NotImplementedException();
        }
        public virtual void RemoveLifeCycleModifiedWatcher(ILeafObject leaf, LeafLifeCycleModifiedDelegate handler)
        {
            throw new NotImplementedException();
        }
        public virtual void AddLifeCycleModifiedWatcher(ILeafObject leaf, LeafLifeCycleModifiedDelegate handler)
        {
            throw new NotImplementedException();
        }
        public virtual string XlinkType { get; set; }
        public virtual IFolderObject GetExtentionParentFolder()
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission Submission { get; protected set; }
        public virtual string HRef { get; set; }
        public virtual string GetRelativePath(ILeaf baseLeaf)
        {
            throw new NotImplementedException();
        }
        public virtual string GetRelativePath(ILeaf baseLeaf, string applicationPrefix)
        {
            throw new NotImplementedException();
        }
        public virtual ILeaf ShallowClone()
        {
            throw new NotImplementedException();
        }
        public virtual INodeContainer NodeContainer { get; protected set; }
        public virtual EctdLeafnode DataModel { get; set; }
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
        public virtual EctdLeafnode Data2Object(DataRow row)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateWith(ILeafObject sibling)
        {
            throw new NotImplementedException();
        }
        public virtual int InternalGetHashCode()
        {
            throw new NotImplementedException();
        }
    }
}
