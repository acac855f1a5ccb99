using System;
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
                        CreationDate = _createdDate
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
                        UpdatedDate = _modifiedDate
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
    }
}
