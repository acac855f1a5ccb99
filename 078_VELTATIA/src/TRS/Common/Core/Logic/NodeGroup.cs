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
    public class NodeGroup : IdObject, INodeGroup
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NodeGroup));

        public virtual bool IsVirtual { get; set; }
        public virtual double FirstChildSortOrder { get; protected set; }
        public virtual bool IsNodeExtension { get; protected set; }
        public event EventHandler ChildNodeUpdated;
        public virtual IMetaData[] RecursiveProperties { get; set; }
        public virtual CollectionBase NodeGroups { get; set; }
        public virtual IEctdTemplate Template { get; set; }
        public virtual CollectionBase Properties { get; set; }
        public virtual INodeGroup ParentGroup { get; set; }
        public virtual ArrayList Leaves { get; protected set; }
        public virtual IFolderObject RootFolder { get; set; }
        public virtual long PrimarySubmissionKey { get; set; }
        public virtual ISubmission OwnerSubmission { get; set; }
        public virtual double SortOrder { get; set; }
        public virtual double LastChildSortOrder { get; protected set; }
        public virtual string ParentTemplateNodeID { get; set; }
        public virtual IEnumerable<INodeGroup> SortedByTemplateTitleSortOrder { get; protected set; }
        public virtual int IndexCount { get; protected set; }
        public virtual bool IsPrimaryNodeGroup { get; set; }
        public virtual INodeGroup[] Children { get; protected set; }
        public virtual int ManuCount { get; protected set; }
        public virtual INodeGroup[] GetChildren(INodeGroup finding)
        {
            throw new NotImplementedException();
        }
        public virtual void RefreshRelation()
        {
            throw new NotImplementedException();
        }
        public virtual string ReplaceMetadata(string s)
        {
            throw new NotImplementedException();
        }
        public virtual string ReplaceMetadata(string s, bool escape)
        {
            throw new NotImplementedException();
        }
        public virtual string ReplaceMetadataDetail(string s, bool escape, bool trim)
        {
            throw new NotImplementedException();
        }
        public virtual string ReplaceMetadata(string s, bool escape, bool trim)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList SplitTitle(string text)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup[] GetNodeGroups(string[] templateNodeIds)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup[] GetNodeGroups(string templateNodeId)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup GetNodeGroup(long nodegroupid)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase FindChildrenByTemplateNodeID( params string [] parentTemplateNodeIDs )
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject[] FindFolders(string[] templateNodeIds)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup[] GetRelatedSequenceNodeGroups(string templateNodeId)
        {
            throw new NotImplementedException();
        }
        public virtual void SetFolderCompiled()
        {
            throw new NotImplementedException();
        }
        public virtual void SetFolderFinalized()
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject [] FindLeaves( IDmsRendition rendition )
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject FindFirstLeaf(IDmsRendition rendition)
        {
            throw new NotImplementedException();
        }
        public virtual void AddProperty(string name, string value)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup AddNewChildNode(string templateNodeId, double? sortOrder)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup AddNewNode( INodeGroup parentNodeGroup, string templateNodeId, double? sortOrder)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup SelectSingleNodeGroup(string templateName)
        {
            throw new NotImplementedException();
        }
        public virtual string SelectSinglePropertyValue(string propertyName)
        {
            throw new NotImplementedException();
        }
        public virtual void BuildFolderTree()
        {
            throw new NotImplementedException();
        }
        public virtual void SaveMetadataValue(string dataName, string newValue, long order)
        {
            throw new NotImplementedException();
        }
        public virtual ILeafObject SelectLeaf(string leafId)
        {
            throw new NotImplementedException();
        }
        public virtual void CopyPropertiesFrom(INodeGroup sourceNodeGroup)
        {
            throw new NotImplementedException();
        }
        public virtual INodeGroup CreateNodeGroup( )
        {
            throw new NotImplementedException();
        }
        public virtual IMetaData CreateMetaData( )
        {
            throw new NotImplementedException();
        }
        public virtual IMetaData CreateMetaDataWith4Params( INodeGroup nodeGroup, string mdName, string mdValue, long sortOrder )
        {
            throw new NotImplementedException();
        }
        public virtual IFolderObject FolderObjectInstance()
        {
            throw new NotImplementedException();
        }
        public virtual IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory(string category, string type, string version)
        {
            throw new NotImplementedException();
        }
        public virtual IEctdTemplate CreateEctdTemplate()
        {
            throw new NotImplementedException();
        }
        public virtual void Refresh()
        {
            throw new NotImplementedException();
        }
        public virtual EctdNodegroup DataModel { get; set; }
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
        public virtual EctdNodegroup Data2Object(DataRow row)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateWith(INodeGroup sibling)
        {
            throw new NotImplementedException();
        }
        public virtual int InternalGetHashCode()
        {
            throw new NotImplementedException();
        }
    }
}
