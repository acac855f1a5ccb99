/*
 * Wraps a DMS file as a PDF document and gathers its annotations. The constructor stores the file,
 * the container then calls Initialize to open the PDF through the injected factory, and the
 * annotation properties read from that opened document. Annotations builds its list once, lazily,
 * under a lock shared by every instance, finding the page of each annotation through a
 * per-document page cache. Each call returns a fresh array. Dispose clears both caches and then
 * releases the document and the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
    public class PdfDocument : Interface.Pdf.IPdfDocument
    {
        #region Private Fields
        private readonly ILog _log = log4net.LogManager.GetLogger(typeof(PdfDocument));
        private static readonly object LockedObj = new object();

        private Interface.Dms.IFile _file;
        private Interface.Pdf.IDocument _document = null;
        private readonly string _fullName = null;
        /// <summary>
        /// Set once InitializeAnnotations has run, so the handle is asked to initialize its
        /// annotations only once per instance.
        /// </summary>
        private bool _annotationInitialized = false;

        [DependencyAttribute]
        public Func<Interface.Pdf.IDocument> CreateDocumentPdf { get; set; }

        /// <summary>
        /// Maps a page index to its Page wrapper, so annotations on the same page share one Page
        /// instance.
        /// </summary>
        private IDictionary<int, Page> _pagesDictionary = null;
        private ArrayList _annotations = null;
        #endregion


        public PdfDocument(Interface.Dms.IFile file)
        {
            _file = file;
            _fullName = file.FullName;
        }

        /// <summary>
        /// Run by the container after construction; without a file, or when the factory returns
        /// null, _document stays null.
        /// </summary>
        [InjectionMethodAttribute]
        public void Initialize()
        {
            if (_file != null)
            {
                _document = CreateDocumentPdf()?.Open(_file);
            }
        }
        public string FullName { get { return _fullName; } }

        public IDocument Handle { get { return _document.Handle; } }

        /// <summary>
        /// Null when the opened document is not the concrete Document type, which makes both
        /// annotation properties return an empty array.
        /// </summary>
        public Document Document { get { return _document as Document; } }

        /// <summary>
        /// Gathers annotations from each page's own Annotations array in Document.Pages order,
        /// instead of indexing them on the handle as Annotations does.
        /// </summary>
        public Annotation[] Annotations_bkNew
        {
            get
            {
                if (_annotations == null)
                {
                    lock (LockedObj)
                    {
                        if (_annotations != null)
                            return (Annotation[])_annotations.ToArray(typeof(Annotation));
                    }
                    _annotations = new ArrayList();
                    IDocument doc = Document?.Handle;
                    if (doc != null)
                    {
                        foreach (Page page in Document.Pages)
                        {
                          
                            if (page.Annotations != null && page.Annotations.Length > 0)
                            {
                                _annotations.AddRange(page.Annotations);
                            }
                        }
                    }
                }
                return _annotations.ToArray(typeof(Annotation)) as Annotation[];
            }
        }

        public Annotation[] Annotations
        {
            get
            {
                try
                {
                    if (_annotations == null)
                    {
                        // The lock object is static, so builds in different documents also wait on
                        // each other; the second null check returns the list that another thread
                        // has already built.
                        lock (LockedObj)
                        {
                            if (_annotations != null)
                                return (Annotation[])_annotations.ToArray(typeof(Annotation));

                            _annotations = new ArrayList();
                            IDocument doc = Document?.Handle;
                            if (doc != null)
                            {
                                if (!_annotationInitialized)
                                {
                                    doc.InitializeAnnotations();
                                    _annotationInitialized = true;
                                }

                                int count = doc.AnnotationCount;
                                if (count > 0)
                                {
                                    if (_pagesDictionary == null)
                                    {
                                        _pagesDictionary = new System.Collections.Generic.Dictionary<int, Page>();
                                    }

                                    for (int i = 0; i < count; ++i)
                                    {
                                        IAnnotation annotation = doc.GetAnnotation(i);

                                        // Add the annotation to the attached document's array collection.
                                        // Get page.
                                        int index = annotation.PageIndex;
                                        Page page;
                                        // Page lookup tries the cache first, then a page Document
                                        // has already loaded, and only then a new Page over the
                                        // handle's page at that index; whichever is found is
                                        // cached.
                                        if (_pagesDictionary.Keys.Contains(index))
                                        {
                                            _pagesDictionary.TryGetValue(index, out page);
                                        }
                                        else
                                        {
                                            page = Document.TryGetPage(index);
                                            if (page == null)
                                            {   // Load and save a page instance.
                                                page = new Page(doc.GetPage(index), (uint)index);
                                            }
                                            _pagesDictionary[index] = page;
                                        }

                                        // The wrapper takes its index from the annotation's own
                                        // AnnotationIndex, not from the loop counter.
                                        _annotations.Add(new Annotation(page, annotation, (uint)annotation.AnnotationIndex));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the list keeps whatever was added before the failure
                    // and, being non-null, is what later calls return.
                    _log.Error(ex.Message);
                }
                // A new array is made on each call, so callers cannot change the cached list.
                return (Annotation[])_annotations.ToArray(typeof(Annotation));
            }
        }

        public Interface.Dms.IFile DmsFile => _file;

        Interface.Pdf.IDocument Interface.Pdf.IPdfDocument.Document => _document;

        public void Dispose()
        {
            // Drops the cached pages and annotations before releasing the objects they came from.
            _pagesDictionary = null;
            _annotations = null;
            // Each release has its own try, so a failure disposing the document still lets the
            // file be disposed, and neither error escapes Dispose.
            try
            {
                _document?.Dispose();
            }
            catch
            {
            }
            try
            {
                _file?.Dispose();
            }
            catch
            {
            }
        }
    }
}
