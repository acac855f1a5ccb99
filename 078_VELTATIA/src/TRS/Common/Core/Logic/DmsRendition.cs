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
    public class DmsRendition : IdObject, IDmsRendition
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DmsRendition));

        public virtual System.Data.DataRow DataRow { get; protected set; }
        public virtual long? DmsVersionKey { get; set; }
        public virtual string ContentType { get; set; }
        public virtual bool? IsPrimaryRendition { get; set; }
        public virtual long? PageCount { get; set; }
        public virtual string ReferencePath { get; protected set; }
        public virtual string Name { get; protected set; }
        public virtual bool IsPdf { get; protected set; }
        public virtual string Volume { get; protected set; }
        public virtual string Dms { get; protected set; }
        public virtual string VersionID { get; protected set; }
        public virtual string InitialID { get; protected set; }
        public virtual string VersionLabel { get; protected set; }
        public virtual string Status { get; set; }
        public virtual IDmsRendition PdfDmsRendition { get; protected set; }
        public virtual IDmsVersion Version { get; set; }
        public virtual string FullName { get; set; }
        public virtual IDmsRendition GetByVersionWithContentType(long dmsVersionKey, string contentType)
        {
            throw new NotImplementedException();
        }
        public virtual CollectionBase GetAllByVersion(long key)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsRendition GetByRenditionKey(long dmsRenditionKey)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsRendition GetByDmsFile(DmsFile dmsSrc, string versionLabel)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsRendition GetByDmsContent(DmsContent dmsContent, string versionLabel)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsRendition GetByDmsContent(DmsContent dmsContent)
        {
            throw new NotImplementedException();
        }
        public virtual XmlElement GetXml(XmlDocument xmlDoc, string elemName)
        {
            throw new NotImplementedException();
        }
        public virtual void Save()
        {
            throw new NotImplementedException();
        }
        public virtual System.Collections.Generic.IEnumerable<IHyperLink> GetHyperLinks(ISubmission submission, bool includeGeneric)
        {
            throw new NotImplementedException();
        }
        public virtual IBookmark[] GetBookmarks(ISubmission submission, bool includeGeneric)
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateWith(IDmsRendition sibling)
        {
            throw new NotImplementedException();
        }
        public virtual IDmsRendition CreateDmsRendition()
        {
            throw new NotImplementedException();
        }
        public virtual IDmsRendition CreateDmsRendition(IDmsVersion version)
        {
            throw new NotImplementedException();
        }
        public virtual void InitializeDmsRendition(string contentType, long versionKey, bool isPrimary, int pageCount)
        {
            throw new NotImplementedException();
        }
        public virtual void InitializeInverse()
        {
            throw new NotImplementedException();
        }
        public virtual IDmsRendition ShallowClone()
        {
            throw new NotImplementedException();
        }
        public virtual void UpdateStatusByRenditionKey(long dmsRenditionKey, string status)
        {
            throw new NotImplementedException();
        }
        public override void Dispose()
        {
        }
        public virtual VelvovoDmsrendition DataModel { get; set; }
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
        public virtual VelvovoDmsrendition Data2Object(DataRow row)
        {
            throw new NotImplementedException();
        }
    }
}
