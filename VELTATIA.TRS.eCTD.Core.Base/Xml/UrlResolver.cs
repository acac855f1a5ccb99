using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using log4net;
using Unity;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
	/// <summary>
	/// This interface allows sub class to resolve the reference file for the XSL transformation and validation
	/// </summary>
	public class UrlResolver : XmlUrlResolver, IDisposable
    {
		/// <summary>
		/// Get the file service
		/// </summary>
		[Dependency]
		public Func<IFile> GetFileService { get; set; }

		/// <summary>
		/// The file service
		/// </summary>
		private IFile _fileService;

		/// <summary>
		/// Gets the file service
		/// </summary>
		protected IFile FileService
		{
			get
			{
				if (this.GetFileService == null)
				{
					if (Log.IsDebugEnabled)
					{
						Log.Debug("GetFileService is not injected");
					}
				}

				if (_fileService == null && GetFileService != null)
					_fileService = GetFileService();

				return _fileService;
			}
		}

		/// <summary>
		/// The xml document
		/// </summary>
		private IXmlDocument _document = null;

		/// <summary>
		/// The schema cache
		/// </summary>
		private Hashtable _files = new Hashtable();

		/// <summary>
		/// The document type
		/// </summary>
		private DocumentType _documentType = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="UrlResolver"/> class.
		/// </summary>
		/// <param name="document">The document</param>
		/// <param name="documentType">The document type</param>
		public UrlResolver(IXmlDocument document, DocumentType documentType)
        {
            _document = document;
            _documentType = documentType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlResolver"/> class.
        /// </summary>
        /// <param name="document">The document</param>
        public UrlResolver(IXmlDocument document)
        {
            _document = document;
        }

		/// <summary>
		/// This method Resolves an absolute URI based on a base URI and a relative URI
		/// </summary>
		/// <param name="baseUri">The base URI</param>
		/// <param name="relativeUri">The relative URI</param>
		public override Uri ResolveUri(Uri baseUri, string relativeUri)
		{
			Uri uri = base.ResolveUri(baseUri, relativeUri);

			// Only references that are not already local files are fetched from the document
			// store.
			if (!System.IO.File.Exists(uri.LocalPath))
			{
				IFile file = null;

				// Relative to the folder of the fetched file that made the reference, or to the
				// document's own folder. The cache key is that store path, so the same relative
				// reference from a different folder is fetched separately.
				IDirectoryPath directory = GetDirectoryPath(baseUri);
				IFilePath filePath = directory.Combine(relativeUri, true, _documentType);
				string key = filePath.FullName;
				if (_files.Contains(key)) file = (IFile)_files[key];
				else
				{
					if (FileService.Exist(_document.Settings, filePath))
					{
						file = FileService.Open(_document.Settings, filePath);
						// References that were not found are not cached and are looked up again on
						// each call.
						_files.Add(key, file);
					}
				}

				if (file != null)
					uri = new Uri(file.LocalCopy.FullName);
			}

			return uri;
		}

		/// <summary>
		/// This method retrives the document path reference
		/// </summary>
		/// <param name="baseUri">The base URI</param>
		protected virtual IDirectoryPath GetDirectoryPath(Uri baseUri)
		{
			foreach (IFile file in this._files.Values)
				if (file.LocalCopy.FullName == baseUri.LocalPath)
					return file.Parent.Path;

			return this._document.DmsPath.Parent;
		}

		/// <inheritdoc/>
		public virtual void Dispose()
		{
			if (this._files != null)
			{
				// Purging removes the local copies that earlier returned URIs point to, so
				// resolved URIs are unusable after Dispose.
				foreach (IFile file in this._files.Values)
					file.Purge(false);

				this._files.Clear();
			}
		}

		/// <summary>
		/// The Logger
		/// </summary>
		private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
