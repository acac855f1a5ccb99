/*
 * Caches, per file, whether a document exists, whether it opens as a PDF and how many pages it
 * has, together with the page numbers of named destinations looked up in it. Open builds a key
 * from the file path and returns the entry already stored in the settings' CachedPdfDocuments if
 * there is one. Otherwise it probes the file once, builds a new instance through an injected
 * factory and stores it under that key. GetPageNumber on that instance then resolves destinations,
 * opening the file only for names it has not resolved before. Because the shared cache lives on
 * the settings object, later Opens with the same settings and an equal key get back the stored
 * instance.
 */
using System;
using System.Collections;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using log4net;
using log4net.Core;
using Unity;
using VELTATIA.TRS.eCTD.Core.Base.Dms;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
    public class CachedDocument
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps a named destination to its page number; GetPageNumber fills it after each
        /// successful lookup, so a name is read from the file only until it is stored.
        /// </summary>
        readonly Hashtable _destinations = new Hashtable();
        readonly IFilePath _path = null;
        readonly IConfigurationSettings _settings = null;

        readonly bool _exists = false;
        /// <summary>
        /// Stays int.MaxValue for instances made by the parameterless constructor; Open supplies 0
        /// when the file is not a PDF or could not be opened.
        /// </summary>
        readonly int _pageCount = int.MaxValue;
        readonly bool _openable = false;

        [DependencyAttribute]
        public Func<Document> CreateDocumentPdf { get; set; }

        [DependencyAttribute]
        public Func<IConfigurationSettings, IFilePath, bool, bool, int, CachedDocument> CreateCachedDocumentWith5Params { get; set; }

        [DependencyAttribute]
        public Func<IFile> CreateDmsFile { get; set; }

        /// <summary>
        /// Used by the container and leaves every probe field at its default, so GetPageNumber on
        /// such an instance throws FileNotFoundException because _exists stays false.
        /// </summary>
        [InjectionConstructor]
        public CachedDocument()
        {

        }

        public CachedDocument(IConfigurationSettings settings, IFilePath path, bool exists, bool openable, int pageCount)
        {
            _settings = settings;
            _path = path;
            _exists = exists;
            _pageCount = pageCount;
            _openable = openable;
        }




        /// <summary>
        /// Open a pdf file.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="path"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public CachedDocument Open(IConfigurationSettings settings, IFilePath path, Document document)
        {
            // The key joins path parts with dashes, so two paths that differ in any of driver,
            // full name, extension or document type get separate cache entries.
            string key = GenerateCachedDocumentKey(path);

            CachedDocument cachedDocument = settings.CachedPdfDocuments[key] as CachedDocument;
            if (cachedDocument != null)
                return cachedDocument;

            bool openable = false;
            int pageCount = 0;
            // The test is a case-insensitive substring check, so an extension of ".PDF" passes;
            // other files skip the open probe and keep openable false and pageCount 0.
            if (path.Extension.ToLower().IndexOf("pdf") != -1)
            {
                Interface.Pdf.IDocument dd = document;
                if (dd == null)
                {
                    try
                    {
                        // A failure here is only logged, which leaves dd null and marks the file
                        // as not openable instead of making Open fail.
                        dd = CreateDocumentPdf().Open(settings, path);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("File open failed. Path: " + path.FullName, ex);
                    }
                }
                if (dd != null)
                {
                    openable = true;
                    pageCount = dd.PageCount;
                }
                // Only a document opened here is disposed; a document passed in by the caller
                // stays open for the caller to release.
                if (document == null)
                {
                    dd?.Dispose();
                }
            }

            // Existence is checked through the DMS file whether or not the PDF opened.
            bool exists = CreateDmsFile().Exist(settings, path);

            cachedDocument = CreateCachedDocumentWith5Params(settings, path, exists, openable, pageCount);

            try
            {
                // If Add throws, the error is logged and the new instance is still returned, but
                // without being stored.
                settings.CachedPdfDocuments.Add(key, cachedDocument);
            }
            catch (Exception ex)
            {
                Log.Error("Cache document already added to hash table", ex);
            }

            return cachedDocument;
        }



        /// <summary>
        /// Open a pdf file.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public CachedDocument Open(IConfigurationSettings settings, IFilePath path)
        {
            return Open(settings, path, null);
        }


        /// <summary>
        /// Get page number from document for specific named destination.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public int GetPageNumber(string destination, Document document)
        {
            // Cached names return without touching the file; any other name needs the file to
            // exist, or FileNotFoundException is thrown for the stored path.
            if (_destinations.Contains(destination))
                return (int)_destinations[destination];
            else if (_exists)
            {
                if (document == null)
                {
                    // Without a caller document, a temporary one is opened from the stored
                    // settings and path and disposed as soon as the lookup ends.
                    using (document = (Document)CreateDocumentPdf().Open(_settings, _path))
                    {
                        int result = document.GetPageNumber(destination);
                        _destinations[destination] = result;
                        return result;
                    }
                }
                else
                {
                    int result = document.GetPageNumber(destination);
                    _destinations[destination] = result;
                    return result;
                }
            }
            else
                throw new FileNotFoundException(_path);
        }


        /// <summary>
        /// Get page count of the document.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
        }

        /// <summary>
        /// Flag indicating whether the document exists on file system.
        /// </summary>
        public bool Exists
        {
            get { return _exists; }
        }

        /// <summary>
        /// Flag indicating whether the document is openable.
        /// </summary>
        public bool Openable
        {
            get { return _openable; }
        }


        /// <summary>
        /// Empty strings stand in for null parts; for example driver D, name N, extension E and no
        /// document type give "D-N-E-".
        /// </summary>
        private string GenerateCachedDocumentKey(IFilePath filePath)
        {
            return string.Join("-",
               (filePath.Driver ?? ""),
               (filePath.FullName ?? ""),
               (filePath.Extension ?? ""),
                filePath.DocumentType?.Value ?? "");
        }

    }
}
