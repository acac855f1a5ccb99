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
    public class MetaData : IdObject, IMetaData
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MetaData));

        public virtual string Name { get; set; }
        public virtual long Order { get; set; }
        public virtual INodeGroup NodeGroup { get; set; }
        public virtual bool IsHidden { get; set; }
        public virtual string MetaDataFile { get; set; }
        public virtual string UntrimmedEscapedValue { get; protected set; }
        public virtual string AttributeName { get; protected set; }
        public virtual IMetaData CreateMetaData4Param(INodeGroup nodeGroup, string mdName, string mdValue, long sortOrder)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetMetadataCollection(string metaDataName)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }
        public virtual bool IsAttribute(string value)
        {
            throw new NotImplementedException();
        }
        public virtual bool ValueEquals(string value, bool ignoreCase)
        {
            throw new NotImplementedException();
        }
        public virtual bool ValueEquals(string value)
        {
            throw new NotImplementedException();
        }
        public virtual bool ValueEquals(IEscaped escaped)
        {
            throw new NotImplementedException();
        }
        public virtual void SetProperties(INodeGroup nodeGroup, string key, string value, long order)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }
        public virtual string GetMetaDataXml(string fileName)
        {
            throw new NotImplementedException();
        }
        public virtual string Escape(string value, bool trim)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }
        public virtual void DeleteMetadataValue(long metadataKey)
        {
            throw new NotImplementedException();
        }
        public virtual long? AddNewMetadataValue(MetadataMaster newMetadataMaster)
        {
            throw new NotImplementedException();
        }
        public virtual MetadataMaster GetMetadataValueById(long id)
        {
            throw new NotImplementedException();
        }
        public virtual string ExtractMetdataDataFromTitle(string title, string metadataConst)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateWith(IMetaData sibling)
        {
            throw new NotImplementedException();
        }
        public virtual int InternalGetHashCode()
        {
            throw new NotImplementedException();
        }
        public virtual EctdMetadata DataModel { get; set; }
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
        public virtual EctdMetadata Data2Object(DataRow row)
        {
            throw new NotImplementedException();
        }
        public virtual string Value { get; set; }
        public virtual string EscapedValue { get; protected set; }
    }
}
