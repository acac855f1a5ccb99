using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    /// <summary>
    /// The file object from the Dms repository.
    /// </summary>
    public class DmsFile : AbsDmsObject, IDmsObject
    {
        #region Field
        /// <summary>
        /// The type
        /// </summary>
        private DmsObjectType _type;

        /// <summary>
        /// Null means not loaded. Once loaded, the list is never refreshed.
        /// </summary>
        private List<DocumentInfomation> _versions = null;

        /// <summary>
        /// Full path of the file
        /// </summary>
        private string _fullPath = null;

        /// <summary>
        /// Dms driver
        /// </summary>
        private string _driver = null;

        /// <summary>
        /// The Dms volume name.
        /// </summary>
        private string _volumeName = null;

        /// <summary>
        /// The version label.
        /// </summary>
        private string _versionLabel = null;

        /// <summary>
        /// The initial ID.
        /// </summary>
        private string _initialID = null;

        /// <summary>
        /// The file object ID in the Dms
        /// </summary>
        private string _fileID = null;

        /// <summary>
        /// The content type.
        /// </summary>
        private string _contentType = null;

        /// <summary>
        /// The Dms object name.
        /// </summary>
        private string _objectName = null;

        /// <summary>
        /// The Dms object title.
        /// </summary>
        private string _title = null;

        /// <summary>
        /// The Dms object name.
        /// </summary>
        private string _name = null;

        /// <summary>
        /// The file object.
        /// </summary>
        public WCF.DMS.Domain.DmsFile _dmsFile;

        /// <summary>
        /// Dms credential.
        /// </summary>
        private DmsCredential _dmsCredential;

        /// <summary>
        /// Document's parent folder.
        /// </summary>
        private string _parentFolder = null;

        /// <summary>
        /// A hash cheak sum value ,usage by the new TMF model for ensure whether current file is indeed exist
        /// </summary>
        private string _checkSum = null;
        #endregion

        #region Property

        /// <summary>
        /// <see cref="AbsDmsObject.DmsCredential"/>
        /// </summary>
        private DmsCredential DmsCredential
        {
            // Falls back to a new empty credential when the stored one is not used.
            get
            {
                DmsCredential credential = new DmsCredential();
                if(this._dmsCredential != null && this._dmsCredential.DmsMappings.Count > 0)
                {
                    credential = this._dmsCredential;
                }
                return credential;
            }
        }

        /// <summary>
        /// Indicate file could access its content or not.
        /// </summary>
        public bool CanAccessContent
        {
            get
            {
                // An empty checksum is treated as unknown, so a failed lookup is retried on the
                // next access.
                if(string.IsNullOrEmpty(this._checkSum))
                {
                    try
                    {

                        using(var repo = DmsAccessUtil.GetDmsMetaRepository(this.DmsCredential))
                        {
                            // Any failure, including a repository error, counts as no access
                            // rather than throwing.
                            this._checkSum = repo.FileGetChecksumNoContentype(this._dmsFile);
                        }
                    }
                    catch
                    {
                        this._checkSum = string.Empty;
                    }
                }

                // True only when the repository returned a non-empty checksum for the file.
                return !string.IsNullOrEmpty(this._checkSum);
            }
        }

        /// <summary>
        /// Get the version label.
        /// </summary>
        public string VersionLabel
        {
            get
            {
                if (this._versionLabel == null)
                {
                    this._versionLabel = this.GetVersionLabel(this._dmsFile);
                }

                return this._versionLabel;
            }
            set
            {
                this._versionLabel = value;
            }
        }

        /// <summary>
        /// Get the current parent folder.
        /// </summary>
        public string ParentFolder
        {
            get
            {
                if (this._parentFolder == null)
                {
                    // Loaded once on first read. A missing parent is stored as the empty string,
                    // so it is not fetched again.
                    this._parentFolder = this.GetParentInitialID(this._dmsFile);
                }

                return this._parentFolder;
            }
            set
            {
                this._parentFolder = value;
            }
        }

        /// <summary>
        /// Get the dms driver
        /// </summary>
        public string Driver
        {
            get
            {
                // Never returns null. An unset driver reads as the empty string.
                string driver = string.Empty;
                if (this._driver != null)
                {
                    driver = this._driver;
                }
                return driver;
            }
            set
            {
                this._driver = value;
            }
        }

        /// <summary>
        /// Get the file name.
        /// </summary>
        public string Name
        {
            get
            {
                if (this._name == null)
                {
                    // Derived from FullPath, so it follows any Tortenex extension rewrite made in the
                    // constructor. A DMS full name ("\\volume\path") is split at '\' on any system.
                    this._name = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(this.FullPath?.Replace('\\', '/'));
                }
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// Get the document initial id.
        /// </summary>
        public string InitialID
        {
            get
            {
                if (this._initialID == null)
                {
                    this._initialID = this._dmsFile.InitialID;
                }
                return this._initialID;
            }
            set
            {
                this._initialID = value;
            }
        }

        /// <summary>
        /// Get the document file ID.
        /// </summary>
        public string FileID
        {
            get
            {
                if (this._fileID == null)
                {
                    this._fileID = this._dmsFile.NativeObjectID;
                }
                return this._fileID;
            }
            set
            {
                this._fileID = value;
            }
        }

        /// <summary>
        /// Get the document content type
        /// </summary>
        public string ContentType
        {
            get
            {
                if (this._contentType == null)
                {
                    this._contentType = this._dmsFile.ContentType;
                }

                return this._contentType;
            }
            set
            {
                this._contentType = value;
            }
        }

        /// <summary>
        /// Get the document object full path.
        /// </summary>
        public string FullPath
        {
            get
            {
                if (this._fullPath == null)
                {
                    this._fullPath = this._dmsFile.FullPath;
                }
                return this._fullPath;
            }
            set
            {
                this._fullPath = value;
            }
        }

        /// <summary>
        /// Get all the document version label.
        /// </summary>
        public List<DocumentInfomation> VersionLabels
        {
            get
            {
                if (this._versions == null)
                {
                    // The list is created before the fetch, so when there is no file the result is
                    // cached as an empty list.
                    this._versions = new List<DocumentInfomation>();
                    if (this._dmsFile != null)
                    {
                        using (var repo = DmsAccessUtil.GetDmsMetaRepository(this.DmsCredential))
                        {
                            List<WCF.DMS.Domain.DmsFile> files = DmsAccessUtil.GetAllFilesVersion(this._dmsFile, this.Driver,this.DmsCredential);

                            foreach (WCF.DMS.Domain.DmsFile file in files)
                            {
                                var prop = DmsAccessUtil.GetProperties(file, this.Driver,this.DmsCredential);
                                this._versions.Add(new DocumentInfomation(file,this.DmsCredential,this.Driver, prop));
                            }

                            // Sorts labels as plain strings in descending order. For example,
                            // "9.0" comes before "10.0".
                            this._versions = this._versions.OrderByDescending(r => r.VersionLabel).ToList();
                        }
                    }
                }
                return this._versions;
            }
        }

        /// <summary>
        /// Get the current document version label information.
        /// </summary>
        public DocumentInfomation RelatedDocumentInfomation
        {
            get
            {
                // Returns null when no loaded version has this file's label.
                return this.VersionLabels.FirstOrDefault(x => x.VersionLabel == this.VersionLabel);
            }
        }

        /// <summary>
        /// Get the Dms object type.
        /// </summary>
        public DmsObjectType DmsType
        {
            get
            {
                return this._type;
            }
        }

        /// <summary>
        /// Get the document file szie.
        /// </summary>
        public long FileSize
        {
            get
            {
                return this._dmsFile.Size;
            }
        }

        /// <summary>
        /// Get the document object creation date.
        /// </summary>
        public string CreationDate
        {
            get
            {
                return this._dmsFile.CreationTime.Date.ToShortDateString();
            }
        }

        /// <summary>
        /// Get the document object modified date.
        /// </summary>
        public string ModifiedDate
        {
            get
            {
                return this._dmsFile.LastWriteTime.Date.ToShortDateString();
            }
        }

        /// <summary>
        /// Get the document object modified date.
        /// </summary>
        public DateTime ModifiedDateTime
        {
            get
            {
                return this._dmsFile.LastWriteTime;
            }
        }

        /// <summary>
        /// Get the document object id in the database.
        /// </summary>
        public string DmsFileObjectId
        {
            get
            {
                return this._dmsFile.NativeObjectID;
            }
        }

        /// <summary>
        /// Get the document volume name.
        /// </summary>
        public string VolumeName
        {
            get
            {
                if (this._volumeName == null)
                {
                    this._volumeName = this._dmsFile.Volume.Name;
                }
                return this._volumeName;
            }
            set
            {
                this._volumeName = value;
            }
        }

        /// <summary>
        /// Get document title.
        /// </summary>
        public string Title
        {
            get
            {
                if (this._title == null)
                {
                    // The title is read from the attribute list held by the base class.
                    this._title = DmsAccessUtil.GetObjectAttributeValue("title", base.Attributes);
                }
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }

        /// <summary>
        /// Get the document object name.
        /// </summary>
        public string ObjectName
        {
            get
            {
                if (this._objectName == null)
                {
                    // The "File System" driver takes the object name from the path instead of from
                    // the repository name.
                    if (this.Driver == "File System")
                    {
                        this._objectName = this.Name;
                    }
                    else
                    {
                        this._objectName = this._dmsFile.Name;
                    }
                }
                return this._objectName;
            }
            set
            {
                this._objectName = value;
            }
        }

        /// <summary>
        /// Indicate the content type is or not PDF.
        /// </summary>
        /// <param name="extention"></param>
        /// <returns></returns>
        public static bool IsPDFContentType(string extention)
        {
            // A plain substring test, so any value containing "pdf" in any case matches. A null
            // argument throws.
            if (extention.ToLower().IndexOf("pdf") >= 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Get the document PDF content type.
        /// </summary>
        public string PDFContentType
        {
            get
            {
                if (this._pdfContentType == null)
                {
                    ArrayList annotationPDFContentTypes = new ArrayList();
                    // The preferred type is "pdf", or "pdf:" plus the lowercased page modifier
                    // when one is configured. For example, the modifier "A" gives "pdf:a".
                    string modifyPDFContentType = "pdf" + (string.IsNullOrEmpty(DmsConfiguraton.PageModifier) ? "" : ":" + DmsConfiguraton.PageModifier.ToLower());
                    foreach (string contentType in this._dmsFile.ContentTypes)
                    {
                        if (contentType.ToLower().IndexOf("pdf") != -1)
                        {
                            // An exact match with the preferred type wins at once. Every other PDF
                            // type is kept as a fallback.
                            if (contentType.ToLower() == modifyPDFContentType)
                            {
                                this._pdfContentType = contentType;
                                return this._pdfContentType;
                            }
                            else
                            {
                                annotationPDFContentTypes.Add(contentType);
                            }
                        }
                    }

                    if (annotationPDFContentTypes.Count > 0)
                    {
                        // Among the fallbacks, a plain "pdf" or "application/pdf" is preferred.
                        // Otherwise the first PDF type found in repository order is used.
                        foreach (string type in annotationPDFContentTypes)
                        {
                            if (type.ToLower() == "pdf" || type.ToLower() == "application/pdf")
                            {
                                this._pdfContentType = type;
                                return this._pdfContentType;
                            }
                        }

                        this._pdfContentType = annotationPDFContentTypes[0].ToString();
                        return this._pdfContentType;
                    }
                    // The empty string records that no PDF type exists, so the scan is not
                    // repeated.
                    this._pdfContentType = string.Empty;
                }
                return this._pdfContentType;
            }

        }

        private string _pdfContentType = null;

        /// <summary>
        /// Get the dos extension for content.txt or content.jpg, dms use only, 
        /// while the volume is Filenet, which usually stored in DB
        /// </summary>
        public string DosExtension
        {
            // Not cached. Every read queries the repository again.
            get
            {
                using (var repo = DmsAccessUtil.GetDmsMetaRepository(this.DmsCredential))
                {
                    string extension = DmsAccessUtil.GetContentType2DosExt(this._dmsFile.Volume, this.PDFContentType,this.Driver, this.DmsCredential);

                    if (string.IsNullOrEmpty(extension))
                    {
                        // When the repository has no mapping, the extension comes from the path
                        // without its leading dot. For example, "a/b.txt" gives "txt".
                        extension = VELTATIA.TRS.Common.Win.IO.Path.GetExtension(this.FullPath).TrimStart('.');
                    }
                    return extension;
                }
            }
        }
        
        /// <summary>
        /// Get the file check sum.
        /// </summary>
        public string CheckSum
        {
            get
            {
                // The checksum shares its cache with CanAccessContent. An empty value triggers a
                // new lookup on each read.
                if(string.IsNullOrEmpty(this._checkSum))
                {
                    try
                    {

                        using(BaseDmsAccessProvider provider = DmsAccessUtil.GetDmsAccessProviderInstance(this.Driver, this.DmsCredential))
                        {
                            this._checkSum = provider.DmsMetaRepository.FileGetChecksumNoContentype(this._dmsFile);
                        }
                    }
                    catch
                    {
                        // Failures are swallowed and reported as the empty string.
                        this._checkSum = string.Empty;
                    }
                }

                return this._checkSum;
            }
        }

        /// <summary>
        /// The reference <c>DmsFile</c>
        /// </summary>
        public WCF.DMS.Domain.DmsFile ReferenceDmsFile
        {
            get =>  this._dmsFile;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new <c>DmsFile</c> instance
        /// </summary>
        /// <param name="dmsFile">the reference <c>DmsFile</c></param>
        /// <param name="dmsDriver">driver</param>
        public DmsFile(WCF.DMS.Domain.DmsFile dmsFile,string dmsDriver, DmsCredential dmsCredential)
        {
            this._type = DmsObjectType.DmsFile;
            this._dmsFile = dmsFile;
            this._dmsCredential = dmsCredential;
            // Fills the caches from the source file so later reads do not go back to it. The
            // source file and its Volume must not be null.
            this.FullPath = dmsFile.FullPath;
            this.VolumeName = dmsFile.Volume.Name;
            this.VersionLabel = this.GetVersionLabel(dmsFile);
            this.InitialID = dmsFile.InitialID;
            this.FileID = dmsFile.NativeObjectID;
            this.ContentType = dmsFile.ContentType;
            this.ObjectName = dmsFile.Name;
            // Name is computed from FullPath before any Tortenex rewrite, so it keeps the original
            // file name.
            this.Name = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(this.FullPath?.Replace('\\', '/'));
            // The driver must be set before the Tortenex check and before any property that reads
            // Driver.
            this.Driver = dmsDriver;
            if (TortenexUtil.IsTortenexWithContentType(dmsDriver, dmsFile.ContentType))
            {
                // Rewrites only FullPath, turning the content type into an extension. Name and
                // ObjectName keep the values set above.
                this.FullPath = TortenexUtil.FullPathContentType2Extension(dmsFile.ContentType, dmsFile.FullPath);
            }
        }

        /// <summary>
        /// Get the parent folder.
        /// </summary>
        /// <param name="dmsFile"></param>
        /// <returns></returns>
        private string GetParentInitialID(WCF.DMS.Domain.DmsFile dmsFile)
        {
            using (var repo = DmsAccessUtil.GetDmsMetaRepository(this.DmsCredential))
            {
                string parentId = DmsAccessUtil.GetParentInitialID(dmsFile, this.DmsCredential);
                // A null parent id is stored as the empty string so the cache is not fetched
                // again.
                return string.IsNullOrEmpty(parentId) ? string.Empty : parentId;
            }
        }

        /// <summary>
        /// Get Version label
        /// </summary>
        /// <param name="dmsFile">file object</param>
        /// <returns>Version label.</returns>
        private string GetVersionLabel(WCF.DMS.Domain.DmsFile dmsFile)
        {
            // A file with no version label is reported as "1.0".
            return string.IsNullOrEmpty(dmsFile.VersionLabel) ? "1.0" : dmsFile.VersionLabel;
        }
        protected override List<WCF.DMS.Domain.DmsAttribute> GetAttributes()
        {
            using (var repo = DmsAccessUtil.GetDmsMetaRepository(this.DmsCredential))
            {
                return DmsAccessUtil.GetObjectAttributes(this._dmsFile, this.DmsCredential);
            }
        }
        #endregion
    }
}
