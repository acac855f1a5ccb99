/*
 * Path of a DMS document that also carries its labels and document type, so two files at the same
 * location can still differ by label or type. Extension and base name are derived lazily from
 * FullName. Equality adds label and document-type checks on top of the path comparison in Path,
 * and GetHashCode mixes in the same extra data.
 */
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using Unity;

// ReSharper disable once CheckNamespace
namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class FilePath : Path, IFilePath
    {
        #region Fields
        private Label[] _labels = null;
        protected DocumentType _documentType = null;
        #endregion

        #region CTOR
        [InjectionConstructor]
        public FilePath()
        {
        }

        public FilePath(string path, DocumentType documentType, Label[] labels)
            : base(path)
        {
            if ((new LabelHelper().IsNullOrEmpty(labels)))
                _labels = null;

            _labels = labels;
            _documentType = documentType;
        }

        public FilePath(string path, DocumentType documentType)
            : base(path)
        {
            _labels = null;
            _documentType = documentType;
        }

        public FilePath(string path)
            : base(path)
        {
            _labels = null;
            _documentType = null;
        }
        #endregion

        #region IFile
        private string _extension = null;
        /// <summary>
        /// Computed once from FullName and cached; FullName is fixed after construction, so the
        /// cached value always matches it.
        /// </summary>
        public virtual string Extension
        {
            get
            {
                if (_extension == null)
                    _extension = VELTATIA.TRS.Common.Win.IO.Path.GetExtension(FullName);
                return _extension;
            }
        }

        private string _fileNameWithoutExtension = null;
        public virtual string FileNameWithoutExtension
        {
            get
            {
                if (_fileNameWithoutExtension == null)
                    _fileNameWithoutExtension = VELTATIA.TRS.Common.Win.IO.Path.GetFileNameWithoutExtension(FullName);
                return _fileNameWithoutExtension;
            }
        }
        #endregion

        #region Override Path
        /// <summary>
        /// UNC paths and paths the IO helper reports as rooted are always accepted. Any other path
        /// needs more than three separator-delimited segments, which is stricter than Path.IsValid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // check isFileSystem 
                if (IsFileSystem || VELTATIA.TRS.Common.Win.IO.Path.IsPathRooted(FullName))
                    return true;
                
                return (FullName.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars).Length > 3);
            }
        }
        #endregion

        #region IFilePath
        /// <summary>
        /// Settable after construction. Labels take part in Equals and GetHashCode, so changing
        /// them on an instance already held as a hash key changes its hash.
        /// </summary>
        public virtual Label[] Labels
        {
            get
            {
                return _labels;
            }
            set
            {
                _labels = value;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj, false, false);
        }

        /// <summary>
        /// Path equality is checked first, case-insensitive only for UNC paths. Labels are then
        /// compared by LabelHelper, and document types by their Value, ignoring whitespace and
        /// case. Either check can be skipped through its flag.
        /// </summary>
        public virtual bool Equals(object obj, bool ignoreLabel, bool ignoreDocumentType)
        {
            // global
            if (!base.Equals(obj))
                return false;

            // local
            if (!(obj is FilePath))
                return false;

            FilePath file = (FilePath)obj;

            // labels
            if (!ignoreLabel)
            {
                if (!new LabelHelper().Equals(Labels, file.Labels))
                    return false;
            }

            // document type
            if (!ignoreDocumentType)
            {
                string thisDocumentType = (this.DocumentType == null) ? null : this.DocumentType.Value;
                string inputDocumentType = (file.DocumentType == null) ? null : file.DocumentType.Value;

                if (!StringHelper.Equals(thisDocumentType, inputDocumentType, ignoreWhiteSpace: true, ignoreNull: true, ignoreCase: true))
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Starts from the path hash, XORs in the label count when labels exist, then XORs in a
            // case-insensitive hash of the trimmed document type. Hashes therefore follow the full
            // comparison of Equals(object), not its relaxed variants.
            int hash = base.GetHashCode();

            if (!new LabelHelper().IsNullOrEmpty(Labels))
                hash ^= Labels.Length;

            hash ^= StringComparer.CurrentCultureIgnoreCase.GetHashCode((DocumentType?.Value ?? string.Empty).Trim());

            return hash;
        }

        public virtual DocumentType DocumentType
        {
            get
            {
                return _documentType;
            }
            set
            {
                _documentType = value;
            }
        }
        #endregion
    }
}
