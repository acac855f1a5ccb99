/*
 * Maps file extensions to a MIME type, an icon URL and a page URL, read once from an XML config
 * file the first time Instance is used. The config is read through a private constructor behind a
 * Lazy singleton, so every caller shares the same three dictionaries. Stored keys and lookup
 * arguments are both normalized by stripping leading dots and lowercasing. Unknown, null or empty
 * extensions give an empty string, or false for the support check. If loading fails, the error is
 * logged and any extensions not yet read are simply missing from the lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Utilities;
using System.Xml.Linq;
using VELTATIA.TRS.Viewer.Configuration;

namespace VELTATIA.TRS.API.Viewer.Plugin.Helper
{
    public class FileFormat
    {

        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FileFormat));

        private static object _synLock = new object();
        /// <summary>
        /// Lazy with its default thread-safety mode runs the constructor, and so Initialize, only
        /// once, even if several threads touch Instance at the same time.
        /// </summary>
        private static readonly Lazy<FileFormat> _lazy = new Lazy<FileFormat>(() => { return new FileFormat(); });

        /// <summary>
        /// All three dictionaries are filled together in one loop, so they always share the same
        /// set of keys.
        /// </summary>
        private Dictionary<string, string> _mimeTypes;
        private Dictionary<string, string> _iconURLs;
        private Dictionary<string, string> _pageURLs;
        private const string EXTESION = "extension";
        private const string MIME_TYPE = "mimeType";
        private const string ICON_URL = "iconUrl";
        private const string PAGE_URL = "pageUrl";

        private FileFormat()
        {
            Initialize();
        }

        public static FileFormat Instance
        {
            get { return _lazy.Value; }
        }

        private void Initialize()
		{ 
			// The dictionaries are created before the try block, so they are never null even when
			// the config cannot be loaded.
			_mimeTypes = new Dictionary<string, string>();
            _iconURLs = new Dictionary<string, string>();
            _pageURLs = new Dictionary<string, string>();            

            try
            {
                XDocument document = XDocument.Load(TemplatePath.SupportedFileExtensionConfigPath);

                if (document != null)
                {
                    foreach (XElement element in document.Descendants("file"))
                    {
                        string extension = Util.GetAttributeValueInXmlNode(element, EXTESION);
                        // The same normalization as the lookups, for example ".PDF" and "..pdf"
                        // both become "pdf".
                        extension = extension.TrimStart('.').ToLower();

                        // A file element whose extension normalizes to empty is skipped.
                        if (!extension.Equals(string.Empty))
                        {
                            // The indexer assignment means a repeated extension later in the file
                            // overwrites the earlier entry instead of throwing.
                            _mimeTypes[extension] = Util.GetAttributeValueInXmlNode(element, MIME_TYPE);
                            _iconURLs[extension] = Util.GetAttributeValueInXmlNode(element, ICON_URL);
                            _pageURLs[extension] = Util.GetAttributeValueInXmlNode(element, PAGE_URL);
                        }
                    }
                }
            }
            catch (Exception e )
            { 
                // An exception stops the loop, but entries added before it stay in the
                // dictionaries.
                _log.Error("There is an error while loading the config file.",e);
            }

		}

        public string GetMIMETypeByExtension(string extension)
        {
			try
			{
				if (!string.IsNullOrEmpty(extension))
				{
					// Normalizing here lets ".Pdf" find the "pdf" key stored by Initialize.
					extension = extension.TrimStart('.').ToLower();
					if (_mimeTypes.ContainsKey(extension))
						return _mimeTypes[extension];
				}
			}
			catch(Exception e)
			{ 
                _log.Error("There is an error while retrieving MIME Type from the config.", e);
            }

			// An empty string means the extension was null, empty or not configured.
			return string.Empty;
		}

        public string GetIconUrlByExtension(string extension)
        {
            try
            {
                if (!string.IsNullOrEmpty(extension))
                {
                    extension = extension.TrimStart('.').ToLower();
                    if (_iconURLs.ContainsKey(extension))
                        return _iconURLs[extension];
                }
            }
            catch (Exception e)
            {
                _log.Error("There is an error while retrieving Icon URL from the config.", e);
            }

            return string.Empty;
        }

        public string GetPageUrlByExtension(string extension)
        {
            try
            {
                if (!string.IsNullOrEmpty(extension))
                {
                    extension = extension.TrimStart('.').ToLower();
                    if (_pageURLs.ContainsKey(extension))
                        return _pageURLs[extension];
                }
            }
            catch (Exception e)
            {
                _log.Error("There is an error while retrieving Page URL from the config.", e);
            }

            return string.Empty;
        }

        public bool IsSupportedFileExtension(string extension)
        {
            try
            {
                if (!string.IsNullOrEmpty(extension))
                {
                    // Support is decided only by whether the extension has an entry in the MIME
                    // table.
                    return _mimeTypes.ContainsKey(extension.TrimStart('.').ToLower());
                }
            }
            catch (Exception e)
            {
                _log.Error("There is an error while checking supported file type.", e);
            }

            return false;
        }
    }
}
