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
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MetaData : IdObject, IMetaData
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MetaData));

        [InjectionConstructor]
        public MetaData()
        {
        }

        /// <summary>Metadata of the node group with the name, value and sort order.</summary>
        public MetaData(INodeGroup nodeGroup, string key, string value, long order)
            : this()
        {
            SetProperties(nodeGroup, key, value, order);
        }

        /// <summary>As above, from the metadata file (a regional XML file such as eu-regional.xml).</summary>
        public MetaData(INodeGroup nodeGroup, string key, string value, long order, string fileName)
            : this(nodeGroup, key, value, order)
        {
            MetaDataFile = fileName;
        }

        public override long ID
        {
            get { return DataModel.MetadataKey; }
            set { DataModel.MetadataKey = value; }
        }

        [Dependency]
        public Func<IDBEctdMetaDataRepository> GetDBEctdMetaDataRepository { get; set; }

        [Dependency]
        public Func<IMetaData> CreateMetaDataService { get; set; }

        [Dependency]
        public Func<IDBMetaDataMasterRepository> GetDBMetaDataMasterRepository { get; set; }

        protected IMetaData CreateMetaData()
        {
            return CreateMetaDataService();
        }

        /// <summary>Metadata variables of the region; set by the region's metadata class.</summary>
        public virtual Lazy<IMetadataVariable> MetadataVariableObj { get; set; }

        public virtual string Name
        {
            get { return DataModel.MetadataName; }
            set { DataModel.MetadataName = value; }
        }
        public virtual long Order
        {
            get { return (long)(DataModel.SortOrder ?? 0); }
            set { DataModel.SortOrder = value; }
        }
        public virtual INodeGroup NodeGroup { get; set; }
        public virtual bool IsHidden
        {
            get { return (DataModel.IsHidden ?? 0) != 0; }
            set { DataModel.IsHidden = value ? 1 : 0; }
        }
        public virtual string MetaDataFile
        {
            get { return DataModel.MetadataFile; }
            set { DataModel.MetadataFile = value; }
        }
        public virtual string UntrimmedEscapedValue
        {
            get { return Escape(Value, false); }
        }
        public virtual string AttributeName
        {
            get { return IsAttribute() ? Name.Substring(Name.IndexOf('@') + 1) : null; }
        }
        public virtual IMetaData CreateMetaData4Param(INodeGroup nodeGroup, string mdName, string mdValue, long sortOrder)
        {
            IMetaData metaData = CreateMetaData();
            metaData.SetProperties(nodeGroup, mdName, mdValue, sortOrder);
            return metaData;
        }
        public virtual CollectionBase GetMetadataCollection(string metaDataName)
        {
            // The values kept for the metadata name in the metadata master table.
            MetaDataCollection values = new MetaDataCollection();
            DataSet ds = GetDBMetaDataMasterRepository().RetrieveMetadatabyName(metaDataName);
            if (ds == null || ds.Tables.Count == 0)
                return values;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                MetadataMaster master = ObjectExtension.ConvertToModel<MetadataMaster>(row);
                IMetaData value = CreateMetaData();
                value.ID = master.MetaDataKey;
                value.Name = master.MetaDataName;
                value.Value = master.MetaDataValue;
                value.IsHidden = (master.IsHidden ?? 0) != 0;
                values.Add(value);
            }
            return values;
        }
        public virtual CollectionBase GetMetadataCollection(string metaDataName, string fileName)
        {
            throw new NotImplementedException();
        }
        public virtual List<object> GetEAEUXMLMetadata(string metaDataName, string fileName)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsAttribute()
        {
            return IsAttribute(Name);
        }
        public virtual bool IsAttribute(string value)
        {
            // An attribute of a node is named "element@attribute".
            return value != null && value.IndexOf('@') > 0;
        }
        public virtual bool ValueEquals(string value, bool ignoreCase)
        {
            return string.Equals(Value, value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
        public virtual bool ValueEquals(string value)
        {
            return ValueEquals(value, false);
        }
        public virtual bool ValueEquals(IEscaped escaped)
        {
            return escaped != null && ValueEquals(escaped.Value);
        }
        public virtual void SetProperties(INodeGroup nodeGroup, string key, string value, long order)
        {
            NodeGroup = nodeGroup;
            if (nodeGroup != null)
                DataModel.NodeGroupKey = nodeGroup.ID;
            Name = key;
            Value = value;
            Order = order;
        }
        public virtual XmlDocument GetMetaDataXmlDocument(string fileName)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName, string fileName)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName, string fileName, bool latestVersion)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName, string fileName, string attrVersion)
        {
            throw new NotImplementedException();
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName, string fileName, bool latestVersion, string[] parmeters)
        {
            throw new NotImplementedException();
        }
        public virtual List<Dictionary<string, object>> GetSequenceTypeForMatrix(string region, string version, bool latestVersion)
        {
            throw new NotImplementedException();
        }
        public virtual string GetMetaDataFile(string region, string version)
        {
            throw new NotImplementedException();
        }
        public virtual string GetEAEUMetaDataFile(string region, string version)
        {
            throw new NotImplementedException();
        }
        public virtual StringCollection GetMetaDataList(string metadataName)
        {
            StringCollection values = new StringCollection();
            foreach (string value in GetDBEctdMetaDataRepository().GetMetaDataList(metadataName) ?? new List<string>())
                values.Add(value);
            return values;
        }
        public virtual string GetMetaDataXml(string fileName)
        {
            throw new NotImplementedException();
        }
        public virtual string Escape(string value, bool trim)
        {
            if (value == null)
                return null;
            return System.Security.SecurityElement.Escape(trim ? value.Trim() : value);
        }
        public virtual string GetLastVersionOfMetaData(string metadataName, string metadataValue, string metadataFile)
        {
            throw new NotImplementedException();
        }
        public virtual bool IsCustomized(string value)
        {
            throw new NotImplementedException();
        }
        public virtual void InitialCustomizedMetadata()
        {
            throw new NotImplementedException();
        }
        public virtual void InitialMapsMetadata()
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateMetadataValueById(bool isHidden, string metadataValue, long metadataKey)
        {
            GetDBMetaDataMasterRepository().UpdateMetadataById(isHidden, metadataValue, metadataKey);
        }
        public virtual void DeleteMetadataValue(long metadataKey)
        {
            GetDBMetaDataMasterRepository().Delete(metadataKey);
        }
        public virtual long? AddNewMetadataValue(MetadataMaster newMetadataMaster)
        {
            return GetDBMetaDataMasterRepository().AddNew(newMetadataMaster);
        }
        public virtual MetadataMaster GetMetadataValueById(long id)
        {
            return GetDBMetaDataMasterRepository().Find(id);
        }
        public virtual string ExtractMetdataDataFromTitle(string title, string metadataConst)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateWith(IMetaData sibling)
        {
            // Takes over the sibling's stored state; applying the same sibling again changes nothing.
            if (sibling == null || ReferenceEquals(sibling, this))
                return;
            DataModel = sibling.DataModel;
        }
        public virtual int InternalGetHashCode()
        {
            return base.GetHashCode();
        }
        public virtual EctdMetadata DataModel { get; set; } = new EctdMetadata();
        public virtual void InsertDb()
        {
            ID = GetDBEctdMetaDataRepository().AddNew(DataModel).GetValueOrDefault();
        }
        public virtual void UpdateDb()
        {
            GetDBEctdMetaDataRepository().Update(DataModel);
        }
        public virtual void DeleteDb()
        {
            GetDBEctdMetaDataRepository().Delete(ID);
        }
        public virtual EctdMetadata Data2Object(DataRow row)
        {
            DataModel = ObjectExtension.ConvertToModel<EctdMetadata>(row);
            return DataModel;
        }
        public virtual string Value
        {
            get { return DataModel.MetadataValue; }
            set { DataModel.MetadataValue = value; }
        }
        public virtual string EscapedValue
        {
            get { return Escape(Value, true); }
        }
    }
}
