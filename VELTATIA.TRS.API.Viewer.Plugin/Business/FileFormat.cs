namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using VELTATIA.TRS.Viewer.Configuration;
    using VELTATIA.TRS.Viewer.Utilities;
    using log4net;

    /// <summary>
    /// The class is file format
    /// </summary>
    public class FileFormat
    {
        #region Private vars
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static readonly Lazy<FileFormat> _lazy = new Lazy<FileFormat>(() => new FileFormat());

        /// <summary>
        /// The logger
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(FileFormat));

        /// <summary>
        /// The syn lock
        /// </summary>
        private static object _synLock = new object();

        /// <summary>
        /// A dictionary of mime types
        /// </summary>
        private Dictionary<string, string> _mimeTypes;

        /// <summary>
        /// A dictionary of icon URLs
        /// </summary>
        private Dictionary<string, string> _iconURLs;

        /// <summary>
        /// A dictionary of details page URLs
        /// </summary>
        private Dictionary<string, string> _pageURLs;
        #endregion Private vars

        #region Constants
        /// <summary>
        /// The Extension constant
        /// </summary>
        private const string EXTESION = "extension";

        /// <summary>
        /// The Mime type constant
        /// </summary>
        private const string MIME_TYPE = "mimeType";

        /// <summary>
        /// The Icon URL constant
        /// </summary>
        private const string ICON_URL = "iconUrl";

        /// <summary>
        /// The Page URL constant
        /// </summary>
        private const string PAGE_URL = "pageUrl";
        #endregion Constants

        #region Constructor
        /// <summary>
        /// Prevents a default instance of the <see cref="FileFormat"/> class from being created
        /// </summary>
        private FileFormat()
        {
            this.Initialize();
        }
        #endregion Constructor

        #region Public properties
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static FileFormat Instance
        {
            get
            {
                // The first access runs the load; Lazy's default mode builds the instance once,
                // even under concurrent access.
                return _lazy.Value;
            }
        }
        #endregion Public properties

        #region Methods
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // The dictionaries are created before the try, so they are never null even when
            // loading fails.
            this._mimeTypes = new Dictionary<string, string>();
            this._iconURLs = new Dictionary<string, string>();
            this._pageURLs = new Dictionary<string, string>();
            try
            {
                    // A missing or unreadable file is only logged, never rethrown. The instance
                    // then keeps whatever entries were read before the failure, possibly none, so
                    // lookups return empty strings or false. Lazy caches this instance, so the
                    // file is never read again.
                    XDocument configDocument = XDocument.Load(TemplatePath.SupportedFileExtensionConfigPath);
                    if (configDocument != null)
                    {
                        foreach (var file in configDocument.Descendants("file"))
                        {
                            // The key is normalised by stripping every leading dot and
                            // lowercasing, so ".PDF" and "..pdf" both become "pdf". The lookup
                            // methods apply the same rule and must stay in step with it.
                            string extesion = Util.GetAttributeValueInXmlNode(file, EXTESION).TrimStart('.').ToLower();
                            // Entries whose extension is blank, or only dots, are skipped.
                            if (!extesion.Equals(string.Empty))
                            {
                                // The three dictionaries always receive the same keys together.
                                // For a repeated extension, the later file element overwrites the
                                // earlier one.
                                this._mimeTypes[extesion] = Util.GetAttributeValueInXmlNode(file, MIME_TYPE);
                                this._iconURLs[extesion] = Util.GetAttributeValueInXmlNode(file, ICON_URL);
                                this._pageURLs[extesion] = Util.GetAttributeValueInXmlNode(file, PAGE_URL);
                            }
                        }
                    }
            }
            catch (System.Exception ex)
            {
                _log.Error("There is an error while loading the config file.", ex);
            }
        }

        /// <summary>
        /// Returns file mime type by extension.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public string GetMIMETypeByExtension(string extension)
        {
            try
            {
                if (!string.IsNullOrEmpty(extension))
                {
                        // Uses the same normalisation as the loader, so ".Doc" matches a key read
                        // as "doc".
                        extension = extension.TrimStart('.').ToLower();
                        if (this._mimeTypes.ContainsKey(extension))
                        {
                            return this._mimeTypes[extension];
                        }
                }
            }
            catch (System.Exception ex)
            {
                _log.Error("There is an error while retrieving MIME Type from the config.", ex);
            }
            // Null, empty and unknown extensions all yield an empty string. This is
            // indistinguishable from a configured entry whose value is empty.
            return string.Empty;
        }

        /// <summary>
        /// Returns icon url by extension.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public string GetIconUrlByExtension(string extension)
        {
            try
            {
                if (!string.IsNullOrEmpty(extension))
                {
                        extension = extension.TrimStart('.').ToLower();
                        if (this._iconURLs.ContainsKey(extension))
                        {
                            return this._iconURLs[extension];
                        }
                }
            }
            catch (System.Exception ex)
            {
                _log.Error("There is an error while retrieving Icon URL from the config.", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns page URL by extension.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public string GetPageUrlByExtension(string extension)
        {
            try
            {
                if (!string.IsNullOrEmpty(extension))
                {
                    extension = extension.TrimStart('.').ToLower();
                    if (this._pageURLs.ContainsKey(extension))
                    {
                        return this._pageURLs[extension];
                    }
                }
            }
            catch (System.Exception ex)
            {
                _log.Error("There is an error while retrieving Page URL from the config.", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Determines whether [is supported file extension] [the specified extension].
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns></returns>
        public bool IsSupportedFileExtension(string extension)
        {
            try
            {
                if (!string.IsNullOrEmpty(extension))
                {
                        // An extension counts as supported when it has a MIME type entry. This
                        // also implies it has icon and page entries.
                        return this._mimeTypes.ContainsKey(extension.TrimStart('.').ToLower());
                }
            }
            catch (System.Exception ex)
            {
                _log.Error("There is an error while checking supported file type.", ex);
            }
            return false;
        }
        #endregion Methods
    }
}
