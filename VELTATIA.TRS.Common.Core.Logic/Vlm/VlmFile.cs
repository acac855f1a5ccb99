using System;
using System.Data;
using System.Linq;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// A file the link manager keeps links, bookmarks and annotations for. Its "document key" is the
    /// key of the DMS rendition (document, version label, content type) that holds them.
    /// </summary>
    public class VlmFile : IdObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VlmFile));

        // Bookmarks and links of one new file are saved in parallel; one at a time finds or stores its rows.
        private static readonly object StoreLock = new object();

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

        [InjectionConstructor]
        public VlmFile() { }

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

        /// <summary>
        /// The identity of the file CreateDmsDocument stores, set one by one instead of through
        /// SetData.
        /// </summary>
        public string Dms { get { return _dms; } set { _dms = value; } }
        public string Volume { get { return _volume; } set { _volume = value; } }
        public string InitialID { get { return _initialId; } set { _initialId = value; } }
        public string ContentType { get { return _contentType; } set { _contentType = value; } }
        public string CurrentVersionLabel { get { return _version; } set { _version = value; } }
        public string ReferencePath { get { return _referencePath; } set { _referencePath = value; } }
        public string FileName { get { return _fileName; } set { _fileName = value; } }

        /// <summary>
        /// Sets what identifies the file: the DMS document (dms, volume, initial ID), its version
        /// (object ID and label) and rendition (content type), and what is stored with them.
        /// </summary>
        public void SetData(string dms, string volume, string initialID, string objectID, string version, string contentType,
            string referencePath, string fileName, int isPrimaryRendition, int pageCount, DateTime? createdDate, DateTime? modifiedDate)
        {
            _dms = dms;
            _volume = volume;
            _initialId = initialID;
            _objectId = objectID;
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
        /// Key of the stored rendition of the file set by <see cref="SetData"/>; 0 when it is not stored.
        /// </summary>
        public long GetDocumentKey()
        {
            return GetDocumentKey(_dms, _volume, _initialId, _version, _contentType);
        }

        /// <summary>
        /// Key of the stored rendition with the content type, of the version with the label, of the
        /// document; 0 when one of them is not stored.
        /// </summary>
        public long GetDocumentKey(string dms, string volume, string initialID, string version, string contentType)
        {
            VelvovoDmsdocument document = GetDBDmsDocumentRepository().FindDmsDocumenByContent(dms, volume, initialID);
            if (document == null)
                return 0;
            VelvovoDmsversion dmsVersion = GetDBDmsVersionRepository().GetDmsVersionByDocumentWithLabel(document.DmsDocumentKey, version);
            if (dmsVersion == null)
                return 0;
            VelvovoDmsrendition rendition = GetDBDmsRenditionRepository().GetDmsRenditionByVersionWithContentType(dmsVersion.DmsVersionKey, contentType);
            return rendition?.DmsRenditionKey ?? 0;
        }

        /// <summary>
        /// Stores the file set by <see cref="SetData"/>: the document, version and rendition rows that
        /// are not stored yet. Returns the rendition key (the document key of the link manager), or 0.
        /// </summary>
        public long CreateDmsDocument()
        {
            lock (StoreLock)
            try
            {
                IDBDmsDocumentRepository documents = GetDBDmsDocumentRepository();
                VelvovoDmsdocument document = documents.FindDmsDocumenByContent(_dms, _volume, _initialId);
                long documentKey;
                if (document == null)
                {
                    document = new VelvovoDmsdocument
                    {
                        Dms = _dms,
                        Volume = _volume,
                        InitialId = _initialId,
                        ReferencePath = _referencePath,
                        Name = _fileName,
                        CreationDate = _createdDate ?? DateTime.Now
                    };
                    documentKey = documents.AddNew(document).GetValueOrDefault();
                }
                else
                {
                    documentKey = document.DmsDocumentKey;
                }
                if (documentKey < 1)
                    return 0;

                IDBDmsVersionRepository versions = GetDBDmsVersionRepository();
                VelvovoDmsversion dmsVersion = versions.GetDmsVersionByDocumentWithLabel(documentKey, _version);
                long versionKey;
                if (dmsVersion == null)
                {
                    dmsVersion = new VelvovoDmsversion
                    {
                        DmsDocumentKey = documentKey,
                        VersionId = StringHelper.IsNullOrEmpty(_objectId) ? _initialId : _objectId,
                        VersionLabel = _version,
                        UpdatedDate = _modifiedDate ?? _createdDate ?? DateTime.Now
                    };
                    versionKey = versions.AddNew(dmsVersion).GetValueOrDefault();
                }
                else
                {
                    versionKey = dmsVersion.DmsVersionKey;
                }
                if (versionKey < 1)
                    return 0;

                IDBDmsRenditionRepository renditions = GetDBDmsRenditionRepository();
                VelvovoDmsrendition rendition = renditions.GetDmsRenditionByVersionWithContentType(versionKey, _contentType);
                if (rendition != null)
                    return rendition.DmsRenditionKey;
                rendition = new VelvovoDmsrendition
                {
                    DmsVersionKey = versionKey,
                    ContentType = _contentType,
                    IsPrimaryRendition = _isPrimaryRendition,
                    PageCount = _pageCount
                };
                return renditions.AddNew(rendition).GetValueOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error("Could not store the DMS document of " + _referencePath, ex);
                return 0;
            }
        }

        /// <summary>
        /// The document of a document key, with the DMS id, label and date of its version and the
        /// content type, page count and primary flag of its rendition. Throws when the key is not
        /// stored.
        /// </summary>
        public VelvovoDmsdocument GetDmsDocumentInfo(long documentKey, out string objectID, out string versionLabel, out string contentType,
            out DateTime? modifiedDate, out int pageCount, out int isPrimaryRendition)
        {
            VelvovoDmsrendition rendition = GetDBDmsRenditionRepository().Find(documentKey);
            if (rendition == null)
                throw new ArgumentException("Document key " + documentKey + " is not stored.", nameof(documentKey));
            VelvovoDmsversion dmsVersion = GetDBDmsVersionRepository().Find(rendition.DmsVersionKey);
            VelvovoDmsdocument document = GetDBDmsDocumentRepository().Find(dmsVersion.DmsDocumentKey.GetValueOrDefault());

            objectID = dmsVersion.VersionId;
            versionLabel = dmsVersion.VersionLabel;
            contentType = rendition.ContentType;
            modifiedDate = dmsVersion.UpdatedDate;
            pageCount = (int)rendition.PageCount.GetValueOrDefault();
            isPrimaryRendition = rendition.IsPrimaryRendition;
            return document;
        }

        /// <summary>
        /// { found, dms, volume, DMS id, initial id, version label, content type } of a destination
        /// document key; found is false and the strings empty when it is not stored.
        /// </summary>
        public object[] GetDestDocDmsInfoFromDB(long destDocKey)
        {
            try
            {
                VelvovoDmsdocument document = GetDmsDocumentInfo(destDocKey, out string objectID, out string versionLabel,
                    out string contentType, out _, out _, out _);
                return new object[] { true, document.Dms, document.Volume, objectID, document.InitialId, versionLabel, contentType };
            }
            catch (Exception ex)
            {
                Log.Debug("Destination document " + destDocKey + " not found.", ex);
                return new object[] { false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
            }
        }

        /// <summary>
        /// The DMS id of a version of a document; empty when either is not stored.
        /// </summary>
        public string GetObjectID(string dms, string volume, string initialID, string version)
        {
            VelvovoDmsdocument document = GetDBDmsDocumentRepository().FindDmsDocumenByContent(dms, volume, initialID);
            if (document == null)
                return string.Empty;
            return GetDBDmsVersionRepository().GetDmsVersionByDocumentWithLabel(document.DmsDocumentKey, version)?.VersionId ?? string.Empty;
        }

        /// <summary>
        /// The stored version rows of a document; null when it is not stored.
        /// </summary>
        public DataRowCollection GetVersionLabels(string dms, string volume, string initialID)
        {
            VelvovoDmsdocument document = GetDBDmsDocumentRepository().FindDmsDocumenByContent(dms, volume, initialID);
            if (document == null)
                return null;
            DataSet ds = GetDBDmsVersionRepository().GetAllDmsVersionByDocumentKey(document.DmsDocumentKey);
            return (ds?.Tables.Count ?? 0) == 0 ? null : ds.Tables[0].Rows;
        }

        /// <summary>
        /// The latest submission of the application, up to the given sequence, that holds the
        /// rendition; otherwise the submission where the leaf's lifecycle began.
        /// </summary>
        public long GetSubmissionKeyContainsGivenRendition(long applicationKey, int sequenceNumber, long renditionKey, long leafNodeKey)
        {
            IDBSubmissionRepository submissions = GetDBSubmissionRepository();
            var candidates = submissions.GetSubmissionsbyApplicationkeyToList(applicationKey)
                .Where(s => s.IsDeleted.GetValueOrDefault() == 0 && s.SequenceNumber.GetValueOrDefault(long.MaxValue) <= sequenceNumber)
                .OrderByDescending(s => s.SequenceNumber);
            foreach (EctdSubmission submission in candidates)
            {
                if (submissions.SelectSingleLeaf(submission.SubmissionKey, renditionKey).HasValue)
                    return submission.SubmissionKey;
            }
            return GetDBLeafNodeRepository().GetLifeCycleOriginSubmissionKey(applicationKey, renditionKey, leafNodeKey);
        }

        /// <summary>
        /// The leaf of the submission that shows the rendition; null when there is none.
        /// </summary>
        public long? GetLeafNodeKeyFromRenditionKey(long submissionKey, long renditionKey)
        {
            return GetDBSubmissionRepository().SelectSingleLeaf(submissionKey, renditionKey);
        }
    }
}
