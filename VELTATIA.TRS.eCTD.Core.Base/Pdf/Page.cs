/*
 * Wraps a page handle from the common PDF layer together with the index it was created with,
 * builds Annotation wrappers for that page lazily, and closes the handle when disposed. The first
 * read of Annotations fills a cached list, where each wrapper gets this page, the handle's
 * annotation at position i, and i as its index. Later reads copy that list into a new array.
 * Disposal is reachable only through the IDisposable interface and runs at most once.
 */
using System;
using System.Collections;
using VELTATIA.TRS.eCTD.Core.Interface.Pdf;
using log4net;
using VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
    public class Page : VELTATIA.TRS.eCTD.Core.Interface.Pdf.IPage, IDisposable
    {
        private readonly ILog log = log4net.LogManager.GetLogger(typeof(Page));

        private ArrayList _annotations = null;

        private bool disposed = false;

        public Page(VELTATIA.TRS.Common.PDF.Interface.IPage page, uint index)
        {
            this.Handle = page;
            this.Index = index;
        }

        #region IPage Members

        public VELTATIA.TRS.Common.PDF.Interface.IPage Handle { get; private set; } = null;

        public uint Index { get; private set; } = 0;

        public Annotation[] Annotations
        {
            get
            {
                // The count is read only on this first access, so annotations the handle gains
                // afterwards never appear.
                if (_annotations == null)
                {
                    int count = this.Handle.AnnotationCount;

                    _annotations = new ArrayList(count);

                    for (int i = 0; i < count; i++)
                    {
                        _annotations.Add(new Annotation(this, this.Handle.GetAnnotation(i), (uint)i));
                    }
                }

                return (Annotation[])_annotations.ToArray(typeof(Annotation));
            }
        }

        #endregion IPage Members

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Release managed resources
                }

                // Release unmanaged resources
                try
                {
                    this.Handle.Close();
                }
                catch (Exception ex)
                {
                    if (disposing)
                        log.Debug("Failed to close page", ex);
                }

                // Set even when Close threw, so a repeated Dispose skips a second Close attempt.
                disposed = true;
            }
        }

        #endregion IDisposable Members
    }
}
