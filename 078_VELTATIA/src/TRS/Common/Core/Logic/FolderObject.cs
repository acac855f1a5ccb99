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
    public class FolderObject : IdObject, IFolderObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FolderObject));

        public virtual IFolderObject CreateFolderObject()
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject CreateLeafObject()
        {
            throw new NotImplementedException();
        }
        public virtual ISubmission CreateSubmission()
        {
            throw new NotImplementedException();
        }
        public virtual bool LeafNodeInitialized { get; set; }
        /// <summary>True when a newer copy of this folder exists.</summary>
        public virtual bool OutDated { get; set; }
        public virtual string ElementName { get; protected set; }
        public virtual bool Visible { get; set; }
        public virtual bool IsTemplateHolder { get; protected set; }
        public virtual string Name { get; set; }
        public virtual bool CanHaveLeaf { get; set; }
        public virtual bool CanHaveElneren { get; set; }
        public virtual bool CanHaveNodeExtension { get; set; }
        public virtual bool CanHaveCustomFolder { get; set; }
        public virtual bool CanHaveLabel { get; set; }
        public virtual bool CustomDraw { get; set; }
        public virtual string AutoRename { get; set; }
        public virtual bool IsZA32RNodeExtensionFolder { get; set; }
        public virtual string LeafPath { get; set; }
        public virtual ArrayList Leaves { get; protected set; }
        public virtual IList SubFolders { get; protected set; }
        public virtual string Title { get; set; }
        public virtual string ExtendedTitle { get; set; }
        public virtual string SectionNumber { get; protected set; }
        public virtual string AutoTitle { get; set; }
        public virtual long NodeGroupKey { get; set; }
        public virtual string FullTitle { get; protected set; }
        public virtual string TemplateNodeID { get; set; }
        public virtual INodeGroup NodeGroup { get; set; }
        public virtual ISubmission Submission { get; protected set; }
        public virtual Modules Module { get; set; }
        public virtual IFolderObject ParentFolder { get; protected set; }
        public virtual FolderType FolderType { get; set; }
        public virtual FolderStatus FolderNodeStatus { get; set; }
        public virtual string OriginalTitle { get; set; }
        public virtual bool IsPrimaryFolderNode { get; set; }
        public virtual long? PrimaryFolderNodeKey { get; set; }
        public virtual bool EditLocked { get; set; }
        public virtual ArrayList GetLeafNodes()
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetLeafNodes(bool immediateLeafOnly)
        {
            throw new NotImplementedException();
        }
        public virtual void RemoveLeaf(ILeafObject leaf)
        {
            throw new NotImplementedException();
        }
        public virtual void SetCompiled()
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject SelectLeaf(string leafId)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject[] FindLeaves(IDmsRendition rendition)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject FindFirstLeaf(IDmsRendition rendition)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject[] FindFolders(string templateNodeId)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject[] FindFolders(string[] templateNodeIds)
        {
            throw new NotImplementedException();
        }
        public virtual void SetFinalized()
        {
            throw new NotImplementedException();
        }
        public event EventHandler Updated;
        public event EventHandler ChildFolderUpdated;
        public virtual string GetMetadataFolderName(string metadataTitle)
        {
            throw new NotImplementedException();
        }
        public virtual void InsertLeaf(ILeafObject leaf)
        {
            throw new NotImplementedException();
        }
        public virtual ICollection GetSortedChildren(bool immediateLeafOnly, ISubmission current)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject GetCurrentFolder(ISubmission submission)
        {
            throw new NotImplementedException();
        }
        public virtual bool HasMetadataFolderName(string region, string regionDTDVersion)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject[] FindFolders(string templateNodeId, bool forNodeExtensions)
        {
            throw new NotImplementedException();
        }
        public virtual string AlternateTitle { get; set; }
        public virtual bool SubFolderInitialized { get; set; }
        public virtual void RetsetProperties(XmlNode propertyNode)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetLeafNodesOfElnerenFromRootFolder(ILeafObject leaf)
        {
            throw new NotImplementedException();
        }
        public virtual void ClearLeafNodes()
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject GetFolderObject(long folderid)
        {
            throw new NotImplementedException();
        }
        public virtual bool DosageFormEquals(string dosageForm)
        {
            throw new NotImplementedException();
        }
        public virtual bool DosageFormEquals(string dosageForm, string dosageStrength)
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject GetFolderObjectFromNodeGroup(long nodegroupId, string templateNodeId)
        {
            throw new NotImplementedException();
        }
        public virtual DataSet GetFolders(long submissionKey)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetFolderObjects(long submissionKey)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetLeafNodesInLifeCycleOrder()
        {
            throw new NotImplementedException();
        }
        public virtual bool HaveInvisibleChild()
        {
            throw new NotImplementedException();
        }
        public virtual bool KeepOldFileName()
        {
            throw new NotImplementedException();
        }
        public virtual bool ShowNameInFolder()
        {
            throw new NotImplementedException();
        }
        public virtual string GetSpecialParam()
        {
            throw new NotImplementedException();
        }
        public virtual bool IsSpecialParam()
        {
            throw new NotImplementedException();
        }
        public virtual string GetLeafPathOrigin()
        {
            throw new NotImplementedException();
        }
        public virtual ISchemaInfo SchemaInfo { get; protected set; }
        public virtual FolderType Type { get; protected set; }
        public virtual IFolderNode Parent { get; protected set; }
        public virtual bool HasAttribute(string name)
        {
            throw new NotImplementedException();
        }
        public virtual string Description { get; set; }
        public override void Dispose()
        {
        }
        public virtual void UpdateWith(IFolderObject sibling)
        {
            throw new NotImplementedException();
        }
        public virtual int InternalGetHashCode()
        {
            throw new NotImplementedException();
        }
        public virtual EctdFoldernode DataModel { get; set; }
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
        public virtual EctdFoldernode Data2Object(DataRow row)
        {
            throw new NotImplementedException();
        }
    }
}
