using System;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// A DMS file as the link manager stores it: one rendition (content type) of one version of a
    /// DMS document. The key of the rendition row is the document key that bookmarks, links and
    /// annotations point at.
    /// </summary>
    [Serializable]
    public class VlmFile : IdObject
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _dms;
        private string _volume;
        private string _initialId;
        private string _objectId;
        private string _version;
        private string _contentType;
        private string _referencePath;
        private string _fileName;
        private int _isPrimaryRendition;
        private int _pageCount;
        private DateTime? _createdDate;
        private DateTime? _modifiedDate;

        [Dependency]
        public Func<IDBDmsDocumentRepository> GetDBDmsDocumentRepository { get; set; }

        [Dependency]
        public Func<IDBDmsVersionRepository> GetDBDmsVersionRepository { get; set; }

        [Dependency]
        public Func<IDBDmsRenditionRepository> GetDBDmsRenditionRepository { get; set; }

        [Dependency]
        public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        [InjectionConstructor]
        public VlmFile()
        {
        }

        /// <summary>
        /// The file the parameterless GetDocumentKey and CreateDmsDocument work on. objectId is the
        /// DMS id of the version; the created date belongs to the document, the modified date to
        /// the version.
        /// </summary>
        public void SetData(string dms, string volume, string initialId, string objectId, string version, string contentType,
            string referencePath, string fileName, int isPrimaryRendition, int pageCount, DateTime? createdDate, DateTime? modifiedDate)
        {
            _dms = dms;
            _volume = volume;
            _initialId = initialId;
            _objectId = objectId;
            _version = version;
            _contentType = contentType;
            _referencePath = referencePath;
            _fileName = fileName;
            _isPrimaryRendition = isPrimaryRendition;
            _pageCount = pageCount;
            _createdDate = createdDate;
            _modifiedDate = modifiedDate;
        }

        /// <summary>
        /// The document key of the file given to SetData; 0 when it is not stored.
        /// </summary>
        public long GetDocumentKey()
        {
            return GetDocumentKey(_dms, _volume, _initialId, _version, _contentType);
        }

        /// <summary>
        /// The document key of a rendition; 0 when the document, the version label or the content
        /// type is not stored.
        /// </summary>
        public long GetDocumentKey(string dms, string volume, string initialId, string version, string contentType)
        {
            VelvovoDmsversion dmsVersion = FindVersion(dms, volume, initialId, version);
            if (dmsVersion == null) return 0;

            using (IDBDmsRenditionRepository repository = GetDBDmsRenditionRepository())
            {
                VelvovoDmsrendition rendition = repository.GetDmsRenditionByVersionWithContentType(dmsVersion.DmsVersionKey, contentType);
                return rendition?.DmsRenditionKey ?? 0;
            }
        }

        /// <summary>
        /// Stores the file given to SetData, adding only the document, version and rendition rows
        /// that are missing, and returns its document key; 0 when a row cannot be added.
        /// </summary>
        public long CreateDmsDocument()
        {
            VelvovoDmsdocument document;
            using (IDBDmsDocumentRepository repository = GetDBDmsDocumentRepository())
            {
                document = repository.FindDmsDocumenByContent(_dms, _volume, _initialId);
                if (document == null)
                {
                    document = new VelvovoDmsdocument
                    {
                        Dms = _dms,
                        Volume = _volume,
                        InitialId = _initialId,
                        ReferencePath = _referencePath,
                        Name = _fileName,
                        CreationDate = _createdDate
                    };
                    document.DmsDocumentKey = repository.AddNew(document) ?? 0;
                    if (document.DmsDocumentKey < 1) return 0;
                }
            }

            VelvovoDmsversion dmsVersion;
            using (IDBDmsVersionRepository repository = GetDBDmsVersionRepository())
            {
                dmsVersion = repository.GetDmsVersionByDocumentWithLabel(document.DmsDocumentKey, _version);
                if (dmsVersion == null)
                {
                    dmsVersion = new VelvovoDmsversion
                    {
                        DmsDocumentKey = document.DmsDocumentKey,
                        VersionId = _objectId,
                        VersionLabel = _version,
                        UpdatedDate = _modifiedDate
                    };
                    dmsVersion.DmsVersionKey = repository.AddNew(dmsVersion) ?? 0;
                    if (dmsVersion.DmsVersionKey < 1) return 0;
                }
            }

            using (IDBDmsRenditionRepository repository = GetDBDmsRenditionRepository())
            {
                VelvovoDmsrendition rendition = repository.GetDmsRenditionByVersionWithContentType(dmsVersion.DmsVersionKey, _contentType);
                if (rendition == null)
                {
                    rendition = new VelvovoDmsrendition
                    {
                        DmsVersionKey = dmsVersion.DmsVersionKey,
                        ContentType = _contentType,
                        IsPrimaryRendition = _isPrimaryRendition,
                        PageCount = _pageCount
                    };
                    rendition.DmsRenditionKey = repository.AddNew(rendition) ?? 0;
                }
                ID = rendition.DmsRenditionKey;
                return ID;
            }
        }

        /// <summary>
        /// The document of a document key with its version and rendition values; createdDate
        /// receives the date of the version. Throws when the key is not stored.
        /// </summary>
        public VelvovoDmsdocument GetDmsDocumentInfo(long documentKey, out string objectId, out string versionLabel, out string contentType,
            out DateTime? createdDate, out int pageCount, out int isPrimaryRendition)
        {
            VelvovoDmsrendition rendition;
            using (IDBDmsRenditionRepository repository = GetDBDmsRenditionRepository())
            {
                rendition = repository.Find(documentKey);
            }
            if (rendition == null)
                throw new ArgumentException($"Document key {documentKey} is not stored.", nameof(documentKey));

            VelvovoDmsversion dmsVersion;
            using (IDBDmsVersionRepository repository = GetDBDmsVersionRepository())
            {
                dmsVersion = repository.Find(rendition.DmsVersionKey);
            }
            VelvovoDmsdocument document;
            using (IDBDmsDocumentRepository repository = GetDBDmsDocumentRepository())
            {
                document = repository.Find(dmsVersion.DmsDocumentKey ?? 0);
            }

            objectId = dmsVersion.VersionId;
            versionLabel = dmsVersion.VersionLabel;
            contentType = rendition.ContentType;
            createdDate = dmsVersion.UpdatedDate;
            pageCount = (int)(rendition.PageCount ?? 0);
            isPrimaryRendition = rendition.IsPrimaryRendition;
            return document;
        }

        /// <summary>
        /// { found, dms, volume, object id, initial id, version label, content type } of a
        /// destination document key; found is false and the strings empty when it is not stored.
        /// </summary>
        public object[] GetDestDocDmsInfoFromDB(long destDocKey)
        {
            try
            {
                VelvovoDmsdocument document = GetDmsDocumentInfo(destDocKey, out string objectId, out string versionLabel,
                    out string contentType, out _, out _, out _);
                return new object[] { true, document.Dms, document.Volume, objectId, document.InitialId, versionLabel, contentType };
            }
            catch (Exception ex)
            {
                Log.Debug($"GetDestDocDmsInfoFromDB: document key {destDocKey} not found.", ex);
                return new object[] { false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
            }
        }

        /// <summary>
        /// The DMS id of a version; empty when the document or the version label is not stored.
        /// </summary>
        public string GetObjectID(string dms, string volume, string initialId, string version)
        {
            return FindVersion(dms, volume, initialId, version)?.VersionId ?? string.Empty;
        }

        /// <summary>
        /// The stored version rows of a document; null when the document is not stored.
        /// </summary>
        public DataRowCollection GetVersionLabels(string dms, string volume, string initialId)
        {
            VelvovoDmsdocument document;
            using (IDBDmsDocumentRepository repository = GetDBDmsDocumentRepository())
            {
                document = repository.FindDmsDocumenByContent(dms, volume, initialId);
            }
            if (document == null) return null;

            using (IDBDmsVersionRepository repository = GetDBDmsVersionRepository())
            {
                DataSet ds = repository.GetAllDmsVersionByDocumentKey(document.DmsDocumentKey);
                return (ds?.Tables.Count ?? 0) == 0 ? null : ds.Tables[0].Rows;
            }
        }

        /// <summary>
        /// The latest submission of the application up to the given sequence that holds the
        /// rendition; otherwise the submission where the leaf's lifecycle began.
        /// </summary>
        public long GetSubmissionKeyContainsGivenRendition(long applicationKey, int sequenceNumber, long renditionKey, long leafNodeKey)
        {
            using (IDBSubmissionRepository repository = GetDBSubmissionRepository())
            {
                var submissions = repository.GetSubmissionsbyApplicationkeyToList(applicationKey)
                    .Where(s => (s.IsDeleted ?? 0) == 0 && (s.SequenceNumber ?? long.MaxValue) <= sequenceNumber)
                    .OrderByDescending(s => s.SequenceNumber);
                foreach (EctdSubmission submission in submissions)
                {
                    if (repository.SelectSingleLeaf(submission.SubmissionKey, renditionKey).HasValue)
                        return submission.SubmissionKey;
                }
            }
            using (IDBLeafNodeRepository repository = GetDBLeafNodeRepository())
            {
                return repository.GetLifeCycleOriginSubmissionKey(applicationKey, renditionKey, leafNodeKey);
            }
        }

        /// <summary>
        /// The leaf of the submission that shows the rendition; null when there is none.
        /// </summary>
        public long? GetLeafNodeKeyFromRenditionKey(long submissionKey, long renditionKey)
        {
            using (IDBSubmissionRepository repository = GetDBSubmissionRepository())
            {
                return repository.SelectSingleLeaf(submissionKey, renditionKey);
            }
        }

        private VelvovoDmsversion FindVersion(string dms, string volume, string initialId, string version)
        {
            VelvovoDmsdocument document;
            using (IDBDmsDocumentRepository repository = GetDBDmsDocumentRepository())
            {
                document = repository.FindDmsDocumenByContent(dms, volume, initialId);
            }
            if (document == null) return null;

            using (IDBDmsVersionRepository repository = GetDBDmsVersionRepository())
            {
                return repository.GetDmsVersionByDocumentWithLabel(document.DmsDocumentKey, version);
            }
        }

        public override void Dispose()
        {
            GetDBDmsDocumentRepository = null;
            GetDBDmsVersionRepository = null;
            GetDBDmsRenditionRepository = null;
            GetDBSubmissionRepository = null;
            GetDBLeafNodeRepository = null;
        }
    }
}
