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
    public class DmsVersion : IdObject, IDmsVersion
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DmsVersion));

        public virtual System.Data.DataRow DataRow { get; protected set; }
        public virtual long? DmsDocumentKey { get; set; }
        public virtual string VersionId { get; set; }
        public virtual string VersionLabel { get; set; }
        public virtual Label[] Labels { get; protected set; }
        public virtual DateTime? UpdatedDate { get; set; }
        public virtual CollectionBase DmsRenditions { get; set; }
        public virtual IDmsRendition PrimaryDmsRendition { get; protected set; }
        public virtual IDmsRendition PdfDmsRendition { get; protected set; }
        public virtual IDmsDocument Document { get; set; }
        public virtual IDmsRendition AddRendition(IDmsRendition dmsRnd)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsRendition AddRendition(string contentType)
        {
            throw new NotImplementedException();
        }
        public virtual DmsFile RetrieveDmsFile()
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetAllByDocument(long key)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsVersion GetByDocumentWithID(long dmsDocKey, string versionID)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsVersion GetByDocumentWithLabel(long dmsDocKey, string label)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsVersion GetByVersionKey(long dmsVersionKey)
        {
            throw new NotImplementedException();
        }
        public virtual XmlElement GetXml(XmlDocument xmlDoc, string elemName)
        {
            throw new NotImplementedException();
        }
        public virtual bool Save()
        {
            throw new NotImplementedException();
        }
        public virtual void LoadRenditions()
        {
            throw new NotImplementedException();
        }
        public virtual IDmsDocument DmsDocument { get; set; }
        public virtual Func<IDmsVersion> CreateDmsVersion { get; set; }
        public virtual Func<DmsFile, long, bool, IDmsVersion> CreateDmsVersionWithDmsFile { get; set; }
        public virtual void InitializeInverse()
        {
            throw new NotImplementedException();
        }
        public override void Dispose()
        {
        }
        public virtual void UpdateWith(IDmsVersion sibling)
        {
            throw new NotImplementedException();
        }
        public virtual int InternalGetHashCode()
        {
            throw new NotImplementedException();
        }
        public virtual VelvovoDmsversion DataModel { get; set; }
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
        public virtual VelvovoDmsversion Data2Object(DataRow row)
        {
            throw new NotImplementedException();
        }
    }
}
