/*
 * Groups a submission's index XML document and its regional document so that leaf lookups,
 * duplicate-id checks and checksums run across both. The constructor stores the settings, index
 * and document type. Unity then injects the factory properties and calls
 * InitializeSubmissionDirectory. XmlDocuments, Checksums and IndexXmlDocumentService are built on
 * first access and cached in fields. The lookup methods walk the cached array in order, index
 * first.
 */
using System;
using System.Collections.Generic;
using log4net;

using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base.Exceptions;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    public class Documents : IDocuments
    {
        #region Fields
        // Logger
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // Constructor injection
        private IConfigurationSettings _settings = null;
        private IIndexXmlDocument _indexXmlDocumentService = null;

        // Property(Dependency) injection
        [Dependency]
        public System.Lazy<IDirectory> DirectoryService { get; set; }
        [Dependency]
        public Func<IChecksums> CreateChecksumsInstance { get; set; }
        [Dependency]
        public Func<IDirectory> CreateDmsDirectory { get; set; }

        [Dependency]
        public Func<IIndexXmlDocument> GetIndexXmlDocumentService{ get; set; }

        /// <summary>
        /// Calls the injected factory once and reuses its result; stays null while no factory is
        /// injected, so callers must allow for null.
        /// </summary>
        protected IIndexXmlDocument IndexXmlDocumentService
        {
	        get
	        {
		        if (_indexXmlDocumentService == null && GetIndexXmlDocumentService != null) _indexXmlDocumentService = GetIndexXmlDocumentService();
                return _indexXmlDocumentService;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Built once as {Index, Regional}, with Regional read from Index at that moment. Either
        /// slot can hold null, which is why every loop over this array skips null entries.
        /// </summary>
        public virtual IXmlDocument[] XmlDocuments
        {
            get 
            { 
                if (_xmlDocuments == null) _xmlDocuments = new IXmlDocument[] { Index, Regional };
                return _xmlDocuments; 
            }
        }

        public virtual IIndexXmlDocument Index  
        {
	        get { return _index; }
        }
        public IRegionalXmlDocument Regional     
        {
            get { return Index.Regional; }
        }

        protected IDirectory _submissionDirectory = null;
        protected DocumentType _documentType = null;
        protected IXmlDocument[] _xmlDocuments = null;
        protected IIndexXmlDocument _index = null;
        protected IChecksums _checksums = null;

        #endregion

        public Documents()
        {
        }

        /// <summary>
        /// Rejects a null settings or index with ArgumentNullException; documentType is stored
        /// unchecked and may be null. The parameterless constructor leaves all three null.
        /// </summary>
        public Documents(IConfigurationSettings settings, IIndexXmlDocument index, DocumentType documentType)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            if (index == null) throw new ArgumentNullException("index");
            _settings = settings;
            _index = index;
            _documentType = documentType;
        }

        #region Initialize Method

        /// <summary>
        /// Unity calls this after constructor and property injection. The submission directory is
        /// the parent of the index's DMS file when one exists. Otherwise it is opened through
        /// DirectoryService from the settings and the parent of the index path, so only that path
        /// needs the lazy service and _settings.
        /// </summary>
        [InjectionMethod]
        public void InitializeSubmissionDirectory()
        {
            IFile indexFile = _index.DmsFile;
            if (indexFile != null)
                _submissionDirectory = indexFile.Parent;
            else
                _submissionDirectory = DirectoryService.Value.Open(_settings, _index.DmsPath.Parent);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Get the list of IDs of ILeaf's that are duplicates.
        /// </summary>
        /// <returns>A list of IDs.</returns>
        public virtual string[] GetDuplicateLeafIds()
        {
            // Example: leaf ids A, B, A, A across both documents give ids [A, B] and duplicates
            // [A]. The inner check keeps each duplicate listed once, in the order its second
            // occurrence is met.
            List<string> duplicates = new List<string>();
            List<string> ids = new List<string>();
            foreach (IXmlDocument xmlDocument in XmlDocuments)
            {
                if (xmlDocument == null) continue;
                foreach (ILeafElement leafElement in xmlDocument.LeafElements)
                {
                    string id = leafElement.Id;
                    // Ids that StringHelper.IsNullOrEmpty rejects are never counted, so blank ids
                    // are not reported as duplicates.
                    if (!StringHelper.IsNullOrEmpty(id, true))
                    {
                        if (!ids.Contains(id))
                        {
                            ids.Add(id);
                        }
                        else
                        {
                            if (!duplicates.Contains(id))
                                duplicates.Add(id);
                        }
                    }
                }
            }
            return duplicates.ToArray();
        }

        /// <summary>
        /// Built on the first read by merging the checksums of each non-null document, then cached.
        /// Later reads return the same object even if the documents change, until Dispose clears
        /// it. CreateChecksumsInstance must be injected before that first read.
        /// </summary>
        public virtual IChecksums Checksums
        {
            get
            {
                if (_checksums == null)
                {
                    _checksums = CreateChecksumsInstance();

                    foreach (IXmlDocument xmlDocument in XmlDocuments)
                    {
                        if (xmlDocument != null)
                            _checksums.AddRange(xmlDocument.Checksums);
                    }
                }

                return _checksums;
            }
        }

        /// <summary>
        /// Returns the first leaf, index document before regional, whose normalized href is a
        /// suffix of the normalized file path, or null when none matches; leaves with a null or
        /// empty href are skipped.
        /// </summary>
        public virtual ILeafElement SelectLeaf(IFilePath filePath)
        {
            foreach (IXmlDocument idoc in XmlDocuments)
            {
                if (idoc == null) continue;
                foreach (ILeafElement ele in idoc.LeafElements)
                {
                    string href = ele.HRef;
                    if (href == null || href.Length == 0)
                    {
                        continue;
                    }
                    href = href.Replace(Common.Win.IO.Path.AltDirectorySeparatorChar, Common.Win.IO.Path.DirectorySeparatorChar);
                    // Trimming backslashes and dots at both ends strips a relative prefix: with a
                    // backslash separator, '../m1/doc.pdf' becomes '..\m1\doc.pdf' and then
                    // 'm1\doc.pdf', which EndsWith can match against a full path.
                    href = href.Trim(new char[] { '\\', '.' });
                    string filePathFullName = filePath.FullName.Replace(Common.Win.IO.Path.AltDirectorySeparatorChar, Common.Win.IO.Path.DirectorySeparatorChar);
                    if (filePathFullName.EndsWith(href))
                        return ele;
                }
            }
            return null;
        }

        /// <summary>
        /// Only releases references; none of the referenced objects is disposed here.
        /// </summary>
        public virtual void Dispose()
        {
            _checksums = null;
            _index = null;
            _indexXmlDocumentService = null;
            _settings = null;
            _submissionDirectory = null;
            _xmlDocuments = null;

            this.DirectoryService = null;
            this.CreateChecksumsInstance = null;
            this.CreateDmsDirectory = null;
            this.GetIndexXmlDocumentService = null;
        }
        #endregion
    }
}
