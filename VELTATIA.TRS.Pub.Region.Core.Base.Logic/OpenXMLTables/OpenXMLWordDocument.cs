using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    /// <summary>
    /// Opens the package on construction and owns it until Dispose. Wrap it in using so that the
    /// package is closed.
    /// </summary>
    public class OpenXMLWordDocument : IDisposable
    {
        public WordprocessingDocument Handle = null;
        public OpenXMLMainPart MainPart = null;

        private bool _disposed = false;
        private bool _isEditable = false;

        ///<summary>
        /// Initializes a new instance of the <see cref="OpenXMLWordDocument" />
        ///</summary>
        ///<param name="filePath">
        /// The file path.
        ///</param>
        public OpenXMLWordDocument(string filePath, bool isEditable)
        {
            // An editable document is written back automatically when it is disposed. A read-only
            // one never is.
            Handle = WordprocessingDocument.Open(filePath, isEditable);
            _isEditable = isEditable;
            MainPart = new OpenXMLMainPart(Handle.MainDocumentPart);
        }

        ///<summary>
        /// Initializes a new instance of the <see cref="OpenXMLWordDocument" />
        ///</summary>
        ///<param name="filePath">
        /// The file path.
        ///</param>
        /// <param name="isEditable">
        /// The is editable.
        ///</param>
        ///<param name="openSettings">
        /// The open settings.
        ///</param>
        public OpenXMLWordDocument(string filePath, bool isEditable, OpenSettings openSettings)
        {
            Handle = WordprocessingDocument.Open(filePath, isEditable, openSettings);
            _isEditable = isEditable;
            MainPart = new OpenXMLMainPart(Handle.MainDocumentPart);
        }

        #region IDisposable Members

        /// <summary>
        /// The Dispose method.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Dispose method.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag and the nulled Handle make repeated Dispose calls do nothing.
            if (this._disposed == false)
            {
                if (disposing)
                {
                    if (Handle != null)
                    {
                        // Edits made through MainPart persist on Dispose even without an explicit
                        // Save call.
                        if (_isEditable)
                        {
                            Handle.Save();
                        }

                        Handle.Dispose();
                        Handle = null;
                    }
                }

                this._disposed = true;
            }
        }

        /// <summary>
        /// The finalize.
        /// </summary>
        ~OpenXMLWordDocument()
        {
            // The finalizer passes false, so it neither saves nor closes the package. Only
            // Dispose() does both.
            this.Dispose(false);
        }

        #endregion

        /// <summary>
        /// The save method.
        /// </summary>
        public void Save()
        {
            // Saving a document opened read-only is refused here before the package is touched.
            if (!_isEditable)
                throw new InvalidOperationException("Document is not editable.");

            Handle.Save();
        }
    }
}
