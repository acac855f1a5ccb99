/*
 * Wraps one stored rendition row (the VelvovoDmsrendition in DataModel) and exposes its columns as
 * nullable properties, while document-level values such as Name, Volume and FullName are read
 * through the attached Version and its Document. Lookups go through the injected repository
 * factory and wrap each returned model in a new rendition from the injected service factory.
 * GetByDmsContent goes further: it creates a missing version and has the version add the
 * rendition. Save inserts when ID is zero and updates otherwise, and InsertDb writes the new key
 * back into the model. Version is set only by its setter, CreateDmsRendition(version) or
 * InitializeInverse, and the derived properties return null until it is set.
 */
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
    public class DmsRendition : IdObject, IDmsRendition
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DmsRendition));

        [InjectionConstructor]
        public DmsRendition()
        {
        }

        /// <summary>
        /// The identity lives in the model, so assigning a different DataModel also changes ID.
        /// </summary>
        public override long ID
        {
            get { return DataModel.DmsRenditionKey; }
            set { DataModel.DmsRenditionKey = value; }
        }

        [Dependency]
        public Func<IDBDmsRenditionRepository> GetDBDmsRenditionRepository { get; set; }

        /// <summary>
        /// Holds the last row passed to Data2Object; it stays null for renditions built from a
        /// model.
        /// </summary>
        private DataRow _dataRow;
        /// <summary>
        /// An explicit name set through FullName; while it is null, FullName is derived from the
        /// document.
        /// </summary>
        private string _fullName;

        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        [Dependency]
        public Func<IDmsVersion> GetDmsVersion { get; set; }

        [Dependency]
        public Func<IDmsDocument> GetDmsDocument { get; set; }

        /// <summary>
        /// A null model gives null rather than an empty rendition; the new rendition holds the
        /// given model object and has no Version.
        /// </summary>
        private IDmsRendition FromModel(VelvovoDmsrendition model)
        {
            if (model == null)
                return null;
            IDmsRendition rendition = CreateDmsRendition();
            rendition.DataModel = model;
            return rendition;
        }

        public virtual System.Data.DataRow DataRow
        {
            get { return _dataRow; }
        }
        public virtual long? DmsVersionKey
        {
            get { return DataModel.DmsVersionKey; }
            // A null key is stored as 0, the value InitializeInverse treats as having no version.
            set { DataModel.DmsVersionKey = value ?? 0; }
        }
        public virtual string ContentType
        {
            get { return DataModel.ContentType; }
            set { DataModel.ContentType = value; }
        }
        public virtual bool? IsPrimaryRendition
        {
            // Any nonzero flag reads as true, so the getter never yields null; the setter stores 0
            // for both null and false.
            get { return DataModel.IsPrimaryRendition != 0; }
            set { DataModel.IsPrimaryRendition = value == true ? 1 : 0; }
        }
        public virtual long? PageCount
        {
            get { return DataModel.PageCount; }
            set { DataModel.PageCount = value; }
        }
        public virtual string ReferencePath
        {
            get { return Version?.Document?.ReferencePath; }
        }
        public virtual string Name
        {
            get { return Version?.Document?.Name; }
        }
        public virtual bool IsPdf
        {
            // Accepts either the short "pdf" or the MIME form, ignoring case: "PDF" matches,
            // "application/x-pdf" does not.
            get { return string.Equals(ContentType, "pdf", StringComparison.OrdinalIgnoreCase) || string.Equals(ContentType, "application/pdf", StringComparison.OrdinalIgnoreCase); }
        }
        public virtual string Volume
        {
            get { return Version?.Document?.Volume; }
        }
        public virtual string Dms
        {
            get { return Version?.Document?.Dms; }
        }
        public virtual string VersionID
        {
            get { return Version?.VersionId; }
        }
        public virtual string InitialID
        {
            get { return Version?.Document?.InitialID; }
        }
        public virtual string VersionLabel
        {
            get { return Version?.VersionLabel; }
        }
        public virtual string Status
        {
            get { return DataModel.Status; }
            set { DataModel.Status = value; }
        }
        public virtual IDmsRendition PdfDmsRendition
        {
            // A PDF rendition is its own PDF; otherwise the version is asked, and the result is
            // null when there is no version.
            get { return IsPdf ? this : Version?.PdfDmsRendition; }
        }
        public virtual IDmsVersion Version { get; set; }
        public virtual string FullName
        {
            // Example: a document FullName of "a/b" with ContentType "pdf" gives "a/b/pdf".
            get { return _fullName ?? (Version?.Document == null ? null : Version.Document.FullName + "/" + ContentType); }
            set { _fullName = value; }
        }
        public virtual IDmsRendition GetByVersionWithContentType(long dmsVersionKey, string contentType)
        {
            return FromModel(GetDBDmsRenditionRepository().GetDmsRenditionByVersionWithContentType(dmsVersionKey, contentType));
        }
        public virtual CollectionBase GetAllByVersion(long key)
        {
            DmsRenditionCollection renditions = new DmsRenditionCollection();
            DataSet ds = GetDBDmsRenditionRepository().GetAllDmsRenditionByDmsVersionkey(key);
            // An empty collection, not null, comes back when there is no dataset or no table.
            if (ds == null || ds.Tables.Count == 0)
                return renditions;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IDmsRendition rendition = CreateDmsRendition();
                // Data2Object also keeps the row, so each item's DataRow points at its source row.
                rendition.Data2Object(row);
                renditions.Add(rendition);
            }
            return renditions;
        }
        public virtual IDmsRendition GetByRenditionKey(long dmsRenditionKey)
        {
            return FromModel(GetDBDmsRenditionRepository().Find(dmsRenditionKey));
        }
        public virtual IDmsRendition GetByDmsFile(DmsFile dmsSrc, string versionLabel)
        {
            if (dmsSrc == null)
                return null;
            // Only the file-system driver is searched, by volume name and initial ID; a missing
            // volume passes a null name.
            IDmsDocument document = GetDmsDocument().GetDmsDocumentByContent(DmsdriverNames.FileSystem, dmsSrc.Volume?.Name, dmsSrc.InitialID, false);
            if (document == null)
                return null;
            // A given label overrides the file's own label; null falls back to it.
            IDmsVersion version = GetDmsVersion().GetByDocumentWithLabel(document.ID, versionLabel ?? dmsSrc.VersionLabel);
            return version == null ? null : GetByVersionWithContentType(version.ID, dmsSrc.ContentType);
        }
        /// <summary>The rendition of the DMS content, with its version and document; what is not yet known is registered.</summary>
        public virtual IDmsRendition GetByDmsContent(DmsContent dmsContent, string versionLabel)
        {
            if (dmsContent?.DmsFile == null)
                return null;
            IDmsDocument document = GetDmsDocument().GetByDmsContent(dmsContent);
            if (document == null)
                return null;
            // Unlike GetByDmsFile, a missing version is created from the file instead of ending
            // the lookup with null.
            IDmsVersion version = GetDmsVersion().GetByDocumentWithLabel(document.ID, versionLabel) ?? GetDmsVersion().CreateDmsVersionWithDmsFile(dmsContent.DmsFile, document.ID, false);
            // Attaching the document lets the version and its renditions read document values
            // without another lookup.
            version.Document = document;
            // The content's own type takes precedence, and the file's type is used only when it is
            // null.
            return version.AddRendition(dmsContent.ContentType ?? dmsContent.DmsFile.ContentType);
        }
        public virtual IDmsRendition GetByDmsContent(DmsContent dmsContent)
        {
            return GetByDmsContent(dmsContent, dmsContent?.DmsFile?.VersionLabel);
        }
        public virtual XmlElement GetXml(XmlDocument xmlDoc, string elemName)
        {
            XmlElement element = xmlDoc.CreateElement(elemName);
            // Nulls are written as defaults: an empty content type, "False" for the primary flag
            // and "0" for the page count.
            element.SetAttribute("id", ID.ToString());
            element.SetAttribute("contentType", ContentType ?? string.Empty);
            element.SetAttribute("isPrimary", (IsPrimaryRendition == true).ToString());
            element.SetAttribute("pageCount", (PageCount ?? 0).ToString());
            return element;
        }
        public virtual void Save()
        {
            // A zero ID means the row has not been stored yet.
            if (ID == 0)
                InsertDb();
            else
                UpdateDb();
        }
        [Dependency]
        public Func<LinkFactory> GetLinkFactory { get; set; }

        /// <summary>The link factory in use: the link manager's when one is set up, else the plain one (no links).</summary>
        protected virtual LinkFactory LinkFactory
        {
            // A new default factory is built on each access when no factory was injected or the
            // injected one returns null.
            get { return GetLinkFactory?.Invoke() ?? new LinkFactory(); }
        }
        public virtual System.Collections.Generic.IEnumerable<IHyperLink> GetHyperLinks(ISubmission submission, bool includeGeneric)
        {
            return LinkFactory.GetHyperLinks(this, submission, includeGeneric);
        }
        public virtual IBookmark[] GetBookmarks(ISubmission submission, bool includeGeneric)
        {
            return LinkFactory.GetBookmarks(this, submission, includeGeneric);
        }
        public virtual void UpdateWith(IDmsRendition sibling)
        {
            // A null sibling or this same object is ignored; otherwise the sibling's model object
            // is taken as is, so ID follows the sibling's key.
            if (sibling == null || ReferenceEquals(sibling, this))
                return;
            DataModel = sibling.DataModel;
        }
        public virtual IDmsRendition CreateDmsRendition()
        {
            return GetDmsRenditionService();
        }
        public virtual IDmsRendition CreateDmsRendition(IDmsVersion version)
        {
            IDmsRendition rendition = CreateDmsRendition();
            // Both the object and its key are set, so a later Save stores the link; a null version
            // stores key 0.
            rendition.Version = version;
            rendition.DmsVersionKey = version?.ID;
            return rendition;
        }
        /// <summary>
        /// Version and Status are left unchanged, and the int page count is widened to the nullable
        /// long property.
        /// </summary>
        public virtual void InitializeDmsRendition(string contentType, long versionKey, bool isPrimary, int pageCount)
        {
            ContentType = contentType;
            DmsVersionKey = versionKey;
            IsPrimaryRendition = isPrimary;
            PageCount = pageCount;
        }
        public virtual void InitializeInverse()
        {
            // Loads only when no Version is attached and a key is present, so an existing Version
            // is never replaced.
            if (Version == null && DataModel.DmsVersionKey != 0)
                Version = GetDmsVersion().GetByVersionKey(DataModel.DmsVersionKey);
        }
        public virtual IDmsRendition ShallowClone()
        {
            // The clone takes its own copy of the row, so changing its ID leaves this rendition's as it is.
            DmsRendition clone = (DmsRendition)MemberwiseClone();
            // Version, the kept row and the injected factories stay shared with the original.
            clone.DataModel = DataModel.DeepCloneDataContract();
            return clone;
        }
        public virtual void UpdateStatusByRenditionKey(long dmsRenditionKey, string status)
        {
            // The stored row is read fresh, so only Status is written back, not unsaved edits on
            // this object; an unknown key does nothing.
            VelvovoDmsrendition stored = GetDBDmsRenditionRepository().Find(dmsRenditionKey);
            if (stored == null)
                return;
            stored.Status = status;
            GetDBDmsRenditionRepository().Update(stored);
            // Keeps this object in step when it is the rendition that was updated.
            if (dmsRenditionKey == ID)
                DataModel.Status = status;
        }
        public override void Dispose()
        {
        }
        public virtual VelvovoDmsrendition DataModel { get; set; } = new VelvovoDmsrendition();
        public virtual void InsertDb()
        {
            // A null key from AddNew becomes ID 0, so the next Save attempts another insert.
            ID = GetDBDmsRenditionRepository().AddNew(DataModel).GetValueOrDefault();
        }
        public virtual void UpdateDb()
        {
            GetDBDmsRenditionRepository().Update(DataModel);
        }
        public virtual void DeleteDb()
        {
            GetDBDmsRenditionRepository().Delete(ID);
        }
        public virtual VelvovoDmsrendition Data2Object(DataRow row)
        {
            _dataRow = row;
            // The whole model, ID included, is replaced by one converted from the row's columns.
            DataModel = ObjectExtension.ConvertToModel<VelvovoDmsrendition>(row);
            return DataModel;
        }
    }
}
