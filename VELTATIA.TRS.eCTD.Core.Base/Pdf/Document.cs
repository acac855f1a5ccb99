using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using PdfLibraryDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
    /// <summary>
    /// A PDF file of the DMS, opened through the PDF library from the file's local copy. A
    /// library document the instance opened itself is closed on Dispose; one handed in with
    /// owned set to false is left open for its owner.
    /// </summary>
    public class Document : Interface.Pdf.IDocument
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<PdfLibraryDocument> CreatePdfDocument { get; set; }

        [Dependency]
        public Func<IFile> GetFileService { get; set; }

        protected IFilePath _path;
        protected IFile _file;
        protected PdfLibraryDocument _document;
        protected bool _owned;
        private readonly Dictionary<int, Page> _pages = new Dictionary<int, Page>();

        [InjectionConstructor]
        public Document()
        {
        }

        /// <summary>
        /// The document of a leaf's file; it is opened on first use.
        /// </summary>
        public Document(ILeaf leaf)
            : this(leaf?.File?.DmsFile?.FilePath, leaf?.File?.DmsFile, null, true)
        {
        }

        public Document(IFilePath path, IFile file, PdfLibraryDocument document, bool owned)
        {
            _path = path;
            _file = file;
            _document = document;
            _owned = owned;
        }

        public virtual IFilePath Path => _path;

        /// <summary>
        /// The library document, opened from the local copy of the file on first use.
        /// </summary>
        public virtual PdfLibraryDocument Handle
        {
            get
            {
                if (_document == null && _file != null)
                {
                    string localPath = _file.LocalCopy?.FullName;
                    if (string.IsNullOrEmpty(localPath))
                        throw new InvalidOperationException($"'{_file.FullName}' has no local copy to open.");
                    var document = CreatePdfDocument();
                    document.Open(localPath, out bool _);
                    _document = document;
                    _owned = true;
                }
                return _document;
            }
        }

        public virtual int PageCount => Handle?.PageCount ?? 0;

        /// <summary>
        /// The pages in order; a page is wrapped once and kept.
        /// </summary>
        public virtual IEnumerable<Page> Pages
        {
            get
            {
                int count = PageCount;
                for (int index = 0; index < count; index++)
                {
                    Page page = TryGetPage(index);
                    if (page == null)
                    {
                        page = new Page(Handle.GetPage(index), (uint)index);
                        _pages[index] = page;
                    }
                    yield return page;
                }
            }
        }

        /// <summary>
        /// The page already wrapped at that index, or null.
        /// </summary>
        public virtual Page TryGetPage(int index)
        {
            return _pages.TryGetValue(index, out Page page) ? page : null;
        }

        /// <summary>
        /// The page a named destination points at, as the library resolves it.
        /// </summary>
        public virtual int GetPageNumber(string destination)
        {
            return Handle.ResolveName(destination);
        }

        public virtual Interface.Pdf.IDocument Open(IConfigurationSettings settings, IFilePath path)
        {
            IFile file = GetFileService().Open(settings, path);
            if (file == null) throw new System.IO.FileNotFoundException(path.FullName);
            return Open(file);
        }

        /// <summary>
        /// Opens the file into this instance and returns it.
        /// </summary>
        public virtual Interface.Pdf.IDocument Open(IFile file)
        {
            Close();
            _file = file;
            _path = file?.FilePath;
            _ = Handle;
            return this;
        }

        protected virtual void Close()
        {
            foreach (Page page in _pages.Values) ((IDisposable)page).Dispose();
            _pages.Clear();
            if (_document != null && _owned)
            {
                try
                {
                    _document.Close();
                }
                catch (Exception ex)
                {
                    Log.Warn($"Closing '{_path?.FullName}' failed.", ex);
                }
            }
            _document = null;
        }

        public virtual void Dispose()
        {
            Close();
        }
    }
}
