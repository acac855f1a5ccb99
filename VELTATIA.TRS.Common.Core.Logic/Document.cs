/*
 * Represents a publication document node's binding to a store rendition, together with its page
 * range, master page, bookmark and PDF output options. These are kept in an IpubDocument data
 * model that most properties read and write directly. From the bound rendition the code reaches
 * its version and from that the store document, each resolved on first use and cached; setting a
 * new rendition clears the cached store document. GetDmsFile and the newer-version checks follow
 * that chain to the store through the meta repository. InsertDb and UpdateDb first copy the
 * rendition and master page keys from the bound objects into the model, so those objects, not the
 * raw keys, decide what is stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The document of a publication's document (or outline) node: a store rendition bound to one
    /// version, with its page range, master page and output options; stored in ipub_document.
    /// </summary>
    public class Document : NameObject, IDocument
    {
        /// <summary>
        /// This logger is used by GetDmsFile to report store failures.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDmsRendition _dmsRendition;
        private IMasterPage _masterPage;
        /// <summary>
        /// This caches the store document reached through the bound version; the DmsRendition
        /// setter clears it.
        /// </summary>
        private IDmsDocument _dmsDocument;
        private IDBDocumentRepository _dbDocumentRepository;

        public Document()
        {
            // The model exists from construction on, so the properties that read it have a model
            // until DataModel is replaced.
            DataModel = new IpubDocument();
            // A new document takes the master page of its volume until told otherwise.
            MasterPageType = MasterPageType.Volume;
            BookmarkType = BookmarkType.InheritFromPublication;
        }

        #region Dependency

        [Dependency]
        public Func<IDocument> GetDocumentService { get; set; }

        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        [Dependency]
        public Func<IDmsDocument> GetDmsDocumentService { get; set; }

        [Dependency]
        public Func<IMasterPage> GetMasterPageService { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IDBDocumentRepository> GetDBDocumentRepository { get; set; }

        protected IDBDocumentRepository DBDocumentRepository
        {
            get
            {
                // The repository is created on first use and kept. It stays null while
                // GetDBDocumentRepository is not injected.
                if (_dbDocumentRepository == null && GetDBDocumentRepository != null)
                    _dbDocumentRepository = GetDBDocumentRepository();
                return _dbDocumentRepository;
            }
        }

        #endregion

        #region Properties

        public IpubDocument DataModel { get; set; }

        public override long ID
        {
            // The key is the model's DocumentKey, so replacing DataModel (as Data2Object does)
            // changes the ID.
            get { return DataModel.DocumentKey; }
            set { DataModel.DocumentKey = value; }
        }

        /// <summary>
        /// The name of the bound rendition's store document, unless one was given.
        /// </summary>
        public override string Name
        {
            get { return base.Name ?? DmsRendition?.Name; }
            set { base.Name = value; }
        }

        public IMasterPage MasterPage
        {
            get { return _masterPage; }
            set
            {
                // The setter also writes the master page's key, or null for none, into the model;
                // SetDataModel writes it again before storing.
                _masterPage = value;
                DataModel.MasterPageKey = value?.ID;
            }
        }

        public IDmsRendition DmsRendition
        {
            get { return _dmsRendition; }
            set
            {
                // The cached store document came from the old rendition's version, so it is
                // dropped; the rendition's key, or null, goes into the model.
                _dmsRendition = value;
                _dmsDocument = null;
                DataModel.DmsRenditionKey = value?.ID;
            }
        }

        /// <summary>
        /// A key of another document of the publication this one is merged into; 0 when none.
        /// </summary>
        public long MergeTarget
        {
            get { return DataModel.Mergetarget ?? 0; }
            // The value is kept as a nullable int: 0 or a negative value clears it, and a null
            // column reads as 0.
            set { DataModel.Mergetarget = value > 0 ? (int?)value : null; }
        }

        public bool IsNewerVersionAvailable { get; set; }

        public bool IsDraft { get; set; }

        /// <summary>
        /// The page count of the bound version's PDF rendition (the rendition itself when it is a
        /// PDF); 0 while it is not counted.
        /// </summary>
        public int PdfPageCount
        {
            get
            {
                // When the bound rendition has no PDF sibling, its own count is used. For example,
                // a PageCount of 12 gives 12, and a null count or no rendition gives 0.
                IDmsRendition pdf = DmsRendition?.PdfDmsRendition ?? DmsRendition;
                return pdf?.PageCount == null ? 0 : Convert.ToInt32(pdf.PageCount.Value);
            }
        }

        /// <summary>
        /// The label of the store version the document is bound to.
        /// </summary>
        public string BindVersion
        {
            // The rendition's own label comes first; the version's label is used only when the
            // rendition has none.
            get { return DmsRendition?.VersionLabel ?? BindDmsVersion?.VersionLabel; }
        }

        public IDmsVersion BindDmsVersion
        {
            get
            {
                if (DmsRendition == null)
                    return null;
                // A rendition loaded without its version gets the version set up through
                // InitializeInverse on first access.
                if (DmsRendition.Version == null)
                    DmsRendition.InitializeInverse();
                return DmsRendition.Version;
            }
        }

        public IDmsDocument DmsDocument
        {
            get
            {
                // The store document is resolved once and kept until a new rendition is set. It is
                // taken first from the version's two document references, then loaded by the
                // version's key; a loaded document is also handed to the version, so later callers
                // share it.
                if (_dmsDocument == null)
                {
                    IDmsVersion version = BindDmsVersion;
                    _dmsDocument = version?.Document ?? version?.DmsDocument;
                    if (_dmsDocument == null && version?.DmsDocumentKey != null)
                    {
                        _dmsDocument = GetDmsDocumentService().GetDmsDocument(version.DmsDocumentKey.Value);
                        version.Document = _dmsDocument;
                    }
                }
                return _dmsDocument;
            }
        }

        public MasterPageType MasterPageType
        {
            // A null column reads as the volume's master page.
            get { return (MasterPageType)(DataModel.MasterPageType ?? (long)MasterPageType.Volume); }
            set { DataModel.MasterPageType = (long)value; }
        }

        public string OutputPDFVersion
        {
            get { return DataModel.Outputpdfversion; }
            set { DataModel.Outputpdfversion = value; }
        }

        public BookmarkType BookmarkType
        {
            // A null column reads as inheriting from the publication.
            get { return (BookmarkType)(DataModel.Bookmarktype ?? (int)BookmarkType.InheritFromPublication); }
            set { DataModel.Bookmarktype = (int)value; }
        }

        public bool IsSplit
        {
            // The flag is stored as 1 or 0; null reads as false and any nonzero value as true.
            get { return Convert.ToBoolean(DataModel.IsSplit ?? 0); }
            set { DataModel.IsSplit = value ? 1 : 0; }
        }

        public int StartPage
        {
            // A null start page reads as 0, and EndPage below does the same.
            get { return Convert.ToInt32(DataModel.StartPage ?? 0); }
            set { DataModel.StartPage = value; }
        }

        public int EndPage
        {
            get { return Convert.ToInt32(DataModel.EndPage ?? 0); }
            set { DataModel.EndPage = value; }
        }

        public bool IsDeleted
        {
            // The flag is stored as 1 or 0; null reads as false.
            get { return Convert.ToBoolean(DataModel.IsDeleted ?? 0); }
            set { DataModel.IsDeleted = value ? 1 : 0; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The copy keeps the key until it is stored anew; it shares the rendition and the master page.
        /// </summary>
        public IDocument Clone()
        {
            // The copy is a new container-made document. Values are copied through the setters, so
            // the copy's model gets the rendition and master page keys as well. Name, IsDeleted
            // and the model's TocNodeKey are not copied.
            IDocument document = GetDocumentService();
            document.ID = ID;
            document.DmsRendition = DmsRendition;
            document.MasterPageType = MasterPageType;
            document.MasterPage = MasterPage;
            document.MergeTarget = MergeTarget;
            document.OutputPDFVersion = OutputPDFVersion;
            document.BookmarkType = BookmarkType;
            document.IsSplit = IsSplit;
            document.StartPage = StartPage;
            document.EndPage = EndPage;
            document.IsDraft = IsDraft;
            document.IsNewerVersionAvailable = IsNewerVersionAvailable;
            return document;
        }

        /// <summary>
        /// The store file of the bound version; null when the document has no rendition or the
        /// store no longer holds the file.
        /// </summary>
        public DmsFile GetDmsFile()
        {
            try
            {
                // The bound version's file is preferred, since it resolves the bound label; the
                // store document's current file is used when that gives null.
                DmsFile file = BindDmsVersion?.RetrieveDmsFile() ?? DmsDocument?.RetrieveDmsFile();
                // The draft flag follows each file just read, so any call here can change IsDraft.
                if (file != null)
                    IsDraft = file.IsDraft;
                return file;
            }
            catch (Exception e)
            {
                // Any failure while reading the store is logged and reported as null, so callers
                // treat it like a missing file.
                Log.Error("The store file of document " + ID + " could not be read.", e);
                return null;
            }
        }

        /// <summary>
        /// The label of the store's latest version of the file; the file's own label when the store
        /// lists no versions.
        /// </summary>
        public string GetLatestDmsVersionLabel(DmsFile dmsFile)
        {
            if (dmsFile == null)
                return null;
            // A file the store marks as latest answers without a repository call.
            if (dmsFile.IsLatest)
                return dmsFile.VersionLabel;

            using (IDmsMetaRepository repository = GetServiceHelper().GetDmsMetaRepository())
            {
                IList<DmsFile> versions = repository.FileGetAllFilesVersion(dmsFile);
                // The version flagged latest wins; otherwise the last one listed is used.
                DmsFile latest = versions?.FirstOrDefault(v => v.IsLatest) ?? versions?.LastOrDefault();
                return latest != null ? latest.VersionLabel : dmsFile.VersionLabel;
            }
        }

        public bool CheckNewerVersionAvailable()
        {
            // Reading the file here also refreshes IsDraft through GetDmsFile.
            return CheckNewerVersionAvailable(GetDmsFile());
        }

        /// <summary>
        /// True when the store holds a later version than the one the document is bound to.
        /// </summary>
        public bool CheckNewerVersionAvailable(DmsFile dmsFile)
        {
            string bound = BindVersion;
            // A document with no file or no bound label never counts as outdated.
            if (dmsFile == null || string.IsNullOrEmpty(bound))
                return false;
            string latest = GetLatestDmsVersionLabel(dmsFile);
            // For example, a bound "1.0" against a latest "2.0" gives true, while "CURRENT"
            // against "current" gives false, because case is ignored.
            return !string.IsNullOrEmpty(latest) && !string.Equals(latest, bound, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A stored document with its rendition (and version) and its own master page; null when
        /// the key names no document that is not deleted.
        /// </summary>
        public IDocument GetDocument(long documentKey)
        {
            IpubDocument model = DBDocumentRepository.Find(documentKey);
            if (model == null)
                return null;

            // The result is filled into a new container-made document, not into this instance.
            IDocument document = GetDocumentService();
            document.DataModel = model;
            if (model.DmsRenditionKey != null)
            {
                IDmsRendition rendition = GetDmsRenditionService().GetByRenditionKey(model.DmsRenditionKey.Value);
                // Setting up the rendition's inverse side lets BindDmsVersion return its version
                // without another load.
                rendition?.InitializeInverse();
                document.DmsRendition = rendition;
            }
            if (model.MasterPageKey != null)
            {
                // The master page list is asked for the single key. An unknown key leaves
                // MasterPage null, and the setter then also clears MasterPageKey in the returned
                // document's model.
                document.MasterPage = GetMasterPageService().GetMasterPageList(new[] { model.MasterPageKey.Value }).Cast<IMasterPage>().FirstOrDefault();
            }
            return document;
        }

        public void InsertDb()
        {
            SetDataModel();
            // The key returned by AddNew becomes the DocumentKey, so ID changes after an insert.
            DataModel.DocumentKey = Convert.ToInt64(DBDocumentRepository.AddNew(DataModel));
        }

        public void UpdateDb()
        {
            SetDataModel();
            DBDocumentRepository.Update(DataModel);
        }

        public void DeleteDb()
        {
            // The row is deleted by the model's key; the object keeps its values.
            DBDocumentRepository.Delete(DataModel.DocumentKey);
        }

        public IpubDocument Data2Object(DataRow row)
        {
            // Each nullable column maps DBNull to null, while DocumentKey is converted directly
            // and so must hold a value. TocNodeKey is read here although no property of this class
            // exposes it.
            var model = new IpubDocument
            {
                DocumentKey = Convert.ToInt64(row["DocumentKey"]),
                DmsRenditionKey = row["DmsRenditionKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["DmsRenditionKey"]),
                MasterPageKey = row["MasterPageKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["MasterPageKey"]),
                MasterPageType = row["MasterPageType"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["MasterPageType"]),
                TocNodeKey = row["TocNodeKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["TocNodeKey"]),
                IsSplit = row["IsSplit"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["IsSplit"]),
                StartPage = row["StartPage"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["StartPage"]),
                EndPage = row["EndPage"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["EndPage"]),
                IsDeleted = row["IsDeleted"] == DBNull.Value ? (int?)null : Convert.ToInt32(row["IsDeleted"]),
                Bookmarktype = row["BookmarkType"] == DBNull.Value ? (int?)null : Convert.ToInt32(row["BookmarkType"]),
                Outputpdfversion = row["OutputPDFVersion"] == DBNull.Value ? null : row["OutputPDFVersion"].ToString(),
                Mergetarget = row["MergeTarget"] == DBNull.Value ? (int?)null : Convert.ToInt32(row["MergeTarget"])
            };
            // Replacing the model leaves _dmsRendition and _masterPage as they were, so the next
            // insert or update overwrites the row's rendition and master page keys from them.
            DataModel = model;
            return model;
        }

        /// <summary>
        /// The keys of the rendition and master page objects decide what is stored.
        /// </summary>
        private void SetDataModel()
        {
            // Null objects clear the keys, so a document without a rendition is stored with a null
            // rendition key.
            DataModel.DmsRenditionKey = DmsRendition?.ID;
            DataModel.MasterPageKey = MasterPage?.ID;
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
