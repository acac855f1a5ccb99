/*
 * Represents one stored version of a DMS document. Its state lives in a VelvovoDmsversion data
 * model that the ID and the other properties read and write directly. A version built from a DMS
 * file keeps the file, the document key and the caching flag in fields until Unity calls
 * Initialize after injecting the factories; Initialize then either takes over the stored row with
 * the same label or inserts a new one. Renditions are loaded on first access, and the lookup
 * methods wrap each repository result in a fresh container-made IDmsVersion. Save writes the
 * version before its loaded renditions, because each rendition carries the version's key.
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
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class DmsVersion : IdObject, IDmsVersion
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DmsVersion));

        /// <summary>
        /// Unity picks this parameterless constructor when it builds the type itself; the DMS-file
        /// constructor chains to it.
        /// </summary>
        [InjectionConstructor]
        public DmsVersion()
        {
        }

        /// <summary>
        /// The ID is the model's DmsVersionKey, so replacing DataModel (as Initialize, UpdateWith
        /// and Data2Object do) also changes the ID. An ID of 0 means not yet stored, which Save and
        /// LoadRenditions test.
        /// </summary>
        public override long ID
        {
            get { return DataModel.DmsVersionKey; }
            set { DataModel.DmsVersionKey = value; }
        }

        [Dependency]
        public Func<IDBDmsVersionRepository> GetDBDmsVersionRepository { get; set; }

        /// <summary>
        /// The last row given to Data2Object; it is only exposed through DataRow.
        /// </summary>
        private DataRow _dataRow;
        private IDmsDocument _document;
        /// <summary>
        /// Stays null until the first read through DmsRenditions or LoadRenditions; Save saves
        /// renditions only when this is not null.
        /// </summary>
        private DmsRenditionCollection _dmsRenditions;
        // Set by the constructor with a DMS file; used once the dependencies are injected.
        private DmsFile _tmpDmsFile;
        private long _tmpDocumentKey;
        private bool _tmpCacheAllRenditions;

        /// <summary>
        /// A version of the stored document with the key, made from the DMS file and stored at once
        /// (see <see cref="Initialize"/>); with cacheAllRenditions its renditions are stored as well.
        /// </summary>
        public DmsVersion(DmsFile file, long dmsDocumentKey, bool cacheAllRenditions) : this()
        {
            // The constructor only stores its arguments, because the injected factories are not
            // yet set when a constructor runs; the store work waits for Initialize.
            _tmpDmsFile = file;
            _tmpDocumentKey = dmsDocumentKey;
            _tmpCacheAllRenditions = cacheAllRenditions;
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IDmsRendition> GetDmsRendition { get; set; }

        [Dependency]
        public Func<IDmsVersion> CreateDmsVersion { get; set; }

        [Dependency]
        public Func<DmsFile, long, bool, IDmsVersion> CreateDmsVersionWithDmsFile { get; set; }

        /// <summary>
        /// Unity calls this after property injection: a version made from a DMS file is stored here,
        /// or the stored one with its label is taken over.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            // A version made without a DMS file has nothing to set up.
            if (_tmpDmsFile == null)
                return;
            // Reusing a stored version with the same label under the same document avoids
            // inserting a second row for it.
            VelvovoDmsversion stored = GetDBDmsVersionRepository().GetDmsVersionByDocumentWithLabel(_tmpDocumentKey, _tmpDmsFile.VersionLabel);
            if (stored != null)
            {
                DataModel = stored;
            }
            else
            {
                DmsDocumentKey = _tmpDocumentKey;
                // NativeObjectID is preferred as the version id; InitialID is used when the file
                // has none.
                VersionId = _tmpDmsFile.NativeObjectID ?? _tmpDmsFile.InitialID;
                VersionLabel = _tmpDmsFile.VersionLabel;
                UpdatedDate = DateTime.Now;
                // InsertDb assigns the new key to ID, which AddRendition below needs.
                InsertDb();
            }
            // Only the file's own content type is cached. AddRendition returns an existing
            // rendition of that type instead of inserting another, so a reused stored version gets
            // no duplicate.
            if (_tmpCacheAllRenditions && !string.IsNullOrEmpty(_tmpDmsFile.ContentType))
                AddRendition(_tmpDmsFile.ContentType);
            // Clearing the file makes any later Initialize call return at once.
            _tmpDmsFile = null;
        }

        private DmsRenditionCollection GetRenditions()
        {
            if (_dmsRenditions == null)
                LoadRenditions();
            return _dmsRenditions;
        }

        /// <summary>
        /// A null model (no matching row) gives null, which the three lookup methods pass on to
        /// their callers.
        /// </summary>
        private IDmsVersion FromModel(VelvovoDmsversion model)
        {
            if (model == null)
                return null;
            IDmsVersion version = CreateDmsVersion();
            version.DataModel = model;
            return version;
        }

        public virtual System.Data.DataRow DataRow
        {
            get { return _dataRow; }
        }
        public virtual long? DmsDocumentKey
        {
            get { return DataModel.DmsDocumentKey; }
            set { DataModel.DmsDocumentKey = value; }
        }
        public virtual string VersionId
        {
            get { return DataModel.VersionId; }
            set { DataModel.VersionId = value; }
        }
        public virtual string VersionLabel
        {
            get { return DataModel.VersionLabel; }
            set { DataModel.VersionLabel = value; }
        }
        public virtual Label[] Labels
        {
            // VersionLabel can hold several comma-separated labels. For example, "1.0, CURRENT,"
            // gives two labels, "1.0" and "CURRENT": each piece is trimmed and empty pieces are
            // dropped.
            get { return (VersionLabel ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(l => new Label { Value = l.Trim() }).ToArray(); }
        }
        public virtual DateTime? UpdatedDate
        {
            get { return DataModel.UpdatedDate; }
            set { DataModel.UpdatedDate = value; }
        }
        public virtual CollectionBase DmsRenditions
        {
            get { return GetRenditions(); }
            // A value of any other collection type sets the field to null, so the next read
            // reloads the renditions from the store.
            set { _dmsRenditions = value as DmsRenditionCollection; }
        }
        public virtual IDmsRendition PrimaryDmsRendition
        {
            // This is the rendition flagged primary, or else the first one; null when the version
            // has none.
            get { return DmsRenditions.Cast<IDmsRendition>().FirstOrDefault(r => r.IsPrimaryRendition == true) ?? DmsRenditions.Cast<IDmsRendition>().FirstOrDefault(); }
        }
        public virtual IDmsRendition PdfDmsRendition
        {
            get { return DmsRenditions.Cast<IDmsRendition>().FirstOrDefault(r => r.IsPdf); }
        }
        public virtual IDmsDocument Document
        {
            get { return _document; }
            set { _document = value; }
        }
        public virtual IDmsRendition AddRendition(IDmsRendition dmsRnd)
        {
            // Iterating DmsRenditions loads the collection if needed, so _dmsRenditions is not
            // null at the Add below. A rendition whose content type matches, ignoring case, is
            // returned unchanged instead of inserting a new one.
            foreach (IDmsRendition item in DmsRenditions)
            {
                if (string.Equals(item.ContentType, dmsRnd.ContentType, StringComparison.OrdinalIgnoreCase))
                    return item;
            }
            // The rendition is keyed with this version's ID, so the version must be stored first.
            dmsRnd.DmsVersionKey = ID;
            dmsRnd.Version = this;
            dmsRnd.InsertDb();
            _dmsRenditions.Add(dmsRnd);
            return dmsRnd;
        }
        public virtual IDmsRendition AddRendition(string contentType)
        {
            IDmsRendition rendition = GetDmsRendition();
            // DmsRenditions.Count == 0 makes the first rendition added to a version its primary
            // one.
            rendition.InitializeDmsRendition(contentType, ID, DmsRenditions.Count == 0, 0);
            return AddRendition(rendition);
        }
        public virtual DmsFile RetrieveDmsFile()
        {
            // This takes the document's current file from the store. When this version has a
            // label, the meta repository is asked for that labelled version; the repository is
            // disposed after the call. Without a label, or when the store finds no such version,
            // the document's own file is returned.
            DmsFile file = Document?.RetrieveDmsFile();
            if (file == null || string.IsNullOrEmpty(VersionLabel))
                return file;
            using (IDmsMetaRepository repository = GetServiceHelper().GetDmsMetaRepository())
            {
                return repository.FileGetFileVersionLabel(file, VersionLabel) ?? file;
            }
        }
        public virtual CollectionBase GetAllByDocument(long key)
        {
            // The collection is built from the first table only, one new version per row via
            // Data2Object; a null or table-less data set gives an empty collection.
            DmsVersionCollection versions = new DmsVersionCollection();
            DataSet ds = GetDBDmsVersionRepository().GetAllDmsVersionByDocumentKey(key);
            if (ds == null || ds.Tables.Count == 0)
                return versions;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IDmsVersion version = CreateDmsVersion();
                version.Data2Object(row);
                versions.Add(version);
            }
            return versions;
        }
        public virtual IDmsVersion GetByDocumentWithID(long dmsDocKey, string versionID)
        {
            return FromModel(GetDBDmsVersionRepository().GetDmsVersionByDocumentWithVersionId(dmsDocKey, versionID));
        }
        public virtual IDmsVersion GetByDocumentWithLabel(long dmsDocKey, string label)
        {
            return FromModel(GetDBDmsVersionRepository().GetDmsVersionByDocumentWithLabel(dmsDocKey, label));
        }
        public virtual IDmsVersion GetByVersionKey(long dmsVersionKey)
        {
            return FromModel(GetDBDmsVersionRepository().Find(dmsVersionKey));
        }
        public virtual XmlElement GetXml(XmlDocument xmlDoc, string elemName)
        {
            XmlElement element = xmlDoc.CreateElement(elemName);
            // Null id strings are written as empty attributes. Renditions are loaded if needed and
            // written as DmsRendition children.
            element.SetAttribute("id", ID.ToString());
            element.SetAttribute("versionId", VersionId ?? string.Empty);
            element.SetAttribute("versionLabel", VersionLabel ?? string.Empty);
            foreach (IDmsRendition rendition in DmsRenditions)
                element.AppendChild(rendition.GetXml(xmlDoc, "DmsRendition"));
            return element;
        }
        public virtual bool Save()
        {
            // An ID of 0 means the version was never stored, so it is inserted; otherwise it is
            // updated.
            if (ID == 0)
                InsertDb();
            else
                UpdateDb();
            if (_dmsRenditions != null)
            {
                // Only renditions already loaded are saved. Each is re-keyed to ID first, since
                // the insert above may have just set it.
                foreach (IDmsRendition rendition in _dmsRenditions)
                {
                    rendition.DmsVersionKey = ID;
                    rendition.Save();
                }
            }
            // Reports whether the version now has a key; an insert that returned no key gives
            // false.
            return ID != 0;
        }
        public virtual void LoadRenditions()
        {
            // Any loaded renditions are replaced. An unsaved version (ID 0) gets an empty
            // collection without a query, and each loaded rendition gets this version as its back
            // reference.
            _dmsRenditions = new DmsRenditionCollection();
            if (ID == 0)
                return;
            foreach (IDmsRendition rendition in GetDmsRendition().GetAllByVersion(ID))
            {
                rendition.Version = this;
                _dmsRenditions.Add(rendition);
            }
        }
        /// <summary>
        /// This uses the same field as Document, so both names read and set one value.
        /// </summary>
        public virtual IDmsDocument DmsDocument
        {
            get { return _document; }
            set { _document = value; }
        }
        public virtual void InitializeInverse()
        {
            // This sets the back reference on each rendition, loading them if needed, before each
            // rendition sets up its own inverse references.
            foreach (IDmsRendition rendition in DmsRenditions)
            {
                rendition.Version = this;
                rendition.InitializeInverse();
            }
        }
        public override void Dispose()
        {
        }
        public virtual void UpdateWith(IDmsVersion sibling)
        {
            // Takes over the sibling's stored state; applying the same sibling again changes nothing.
            if (sibling == null || ReferenceEquals(sibling, this))
                return;
            // The model object is shared, not copied, so later changes through either version show
            // in both.
            DataModel = sibling.DataModel;
        }
        public virtual int InternalGetHashCode()
        {
            return base.GetHashCode();
        }
        public virtual VelvovoDmsversion DataModel { get; set; } = new VelvovoDmsversion();
        public virtual void InsertDb()
        {
            // AddNew returns a nullable key; a null result leaves ID at 0.
            ID = GetDBDmsVersionRepository().AddNew(DataModel).GetValueOrDefault();
        }
        public virtual void UpdateDb()
        {
            GetDBDmsVersionRepository().Update(DataModel);
        }
        public virtual void DeleteDb()
        {
            GetDBDmsVersionRepository().Delete(ID);
        }
        public virtual VelvovoDmsversion Data2Object(DataRow row)
        {
            _dataRow = row;
            // The whole model is replaced from the row, so the ID follows the row's key.
            DataModel = ObjectExtension.ConvertToModel<VelvovoDmsversion>(row);
            return DataModel;
        }
    }
}
