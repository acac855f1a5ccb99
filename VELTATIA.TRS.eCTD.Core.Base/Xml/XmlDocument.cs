/*
 * Wraps a System.Xml.XmlDocument read from a DMS file and exposes it through cached, element-level
 * views for submission processing. Unity fills the factory properties and then calls Initialize,
 * which loads the file through Load and LoadDocument. Both retry without an XML resolver when
 * fetching external references fails with a WebException. Leaf, elneren, node-extension, lifecycle
 * and validation queries read Handle and cache their results in fields; Dispose is the only place
 * that clears the leaf and document caches. SelectElement maps DMS folders to XML elements by
 * scoring child elements, and keeps the results in a per-folder cache. AddXmlMainElement,
 * FindXPath and FindDuplicatedXmlNode edit or inspect the document's prolog and structure
 * directly.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using IXmlDocument = VELTATIA.TRS.eCTD.Core.Interface.Xml.IXmlDocument;
using DocumentType = VELTATIA.TRS.WCF.DMS.Domain.DocumentType;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using IXmlFolder = VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder;
using INodeExtension = VELTATIA.TRS.eCTD.Core.Interface.Xml.INodeExtension;
using IFolderNodeExtension = VELTATIA.TRS.eCTD.Core.Interface.INodeExtension;
using TrsException = VELTATIA.TRS.Common.Data.Logic.TrsException;
using Unity;
using Unity;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    public class XmlDocument : IXmlDocument, IDisposable
    {
        /// <summary>
        /// Used by GetLifeCycleElement to open the document named in a modified-file attribute with
        /// this document's settings; the caller then copies this document's DMS document type onto
        /// the result.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IConfigurationSettings, IFile, IXmlDocument> CreateXmlDocument2ParamsSettingFileDocumentType { get; set; }
        /// <summary>
        /// Invoked once per attribute in FindXPath to decide whether that attribute goes into the
        /// generated XPath predicate.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IMetaData> CreateMetaData { get; set; }

        [global::Unity.Dependency]
        public Func<ISchemaService> GetSchemaService { get; set; }

        /// <summary>
        /// Filled on the first read of AttributeNameConverter and reused after that.
        /// </summary>
        private IAttributeNameConverter _attributeNameConverter;
        [global::Unity.Dependency]
        public Func<IAttributeNameConverter> GetAttributeNameConverter { get; set; }
        /// <summary>
        /// Calls the factory only once and returns the cached converter afterwards; when the
        /// factory was not injected the result is null, and RemoveAllAttributes would then fail
        /// when it builds its XPath.
        /// </summary>
        protected IAttributeNameConverter AttributeNameConverter
        {
            get
            {
                if (GetAttributeNameConverter == null)
                    if (Log.IsDebugEnabled) Log.Debug("GetAttributeNameConverter is not injected");

                if (_attributeNameConverter == null && GetAttributeNameConverter != null) _attributeNameConverter = GetAttributeNameConverter();
                return _attributeNameConverter;
            }
        }
        /// <summary>
        /// Every call to GetXmlElement goes through this factory, so DocumentElement, Childs and
        /// LastChild invoke it again on each access instead of caching a wrapper.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IXmlDocument, System.Xml.XmlElement, IXmlElement> CreateXmlElementInstance { get; set; }

        /// <summary>
        /// Filled on the first read of FileService; GetLifeCycleElement uses it to test for and
        /// open the modified file.
        /// </summary>
        private IFile _fileService;
        [global::Unity.Dependency]
        public Func<IFile> GetFileService { get; set; }
        /// <summary>
        /// Returns null when the factory is missing, after a debug log entry; otherwise the first
        /// created instance is reused.
        /// </summary>
        protected IFile FileService
        {
            get
            {
                if (GetFileService == null)
                    if (Log.IsDebugEnabled) Log.Debug("GetFileService is not injected");

                if (_fileService == null && GetFileService != null)
                {
                    _fileService = GetFileService();
                }
                return _fileService;
            }
        }
        /// <summary>
        /// Optional here: SetTypeAttribute writes no type attribute when this factory is not
        /// injected.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IAttributeNames> GetAttributeNames { get; set; }

        [global::Unity.Dependency]
        public Func<IFolder> CreateFolderInstance { get; set; }
        IFolder _folder;
        /// <summary>
        /// Supplies the folder service whose Match and GetMaxScoreObjects rank candidate child
        /// elements in SelectElement; once a non-null instance is stored it is returned on every
        /// later access.
        /// </summary>
        protected IFolder GetFolderInstance
        {
            get
            {
                if (_folder == null && CreateFolderInstance() != null)
                {
                    _folder = CreateFolderInstance();
                }
                return _folder;
            }
        }
        /// <summary>
        /// Chosen by Resolver when a DMS document type is known, so the document type travels with
        /// the resolver.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IXmlDocument, DocumentType, UrlResolver> CreateResolverWithDocumentType { get; set; }
        [global::Unity.Dependency]
        public Func<IXmlDocument, UrlResolver> CreateResolver { get; set; }
        /// <summary>
        /// Wraps each element matched by the //leaf query in LeafElements.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IXmlElement, ILeafElement> CreateLeafElementInstance { get; set; }

        /// <summary>
        /// Filled from DocumentElement on the first read of Node and kept after that.
        /// </summary>
        INode _node;

        /// <summary>
        /// Builds one INodeExtension per node-extension element found by NodeExtensions, using this
        /// document's Settings.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IConfigurationSettings, IXmlElement, INodeExtension> CreateNodeExtension { get; set; }
        /// <summary>
        /// Template calls this factory's Create with Schema once and caches the template.
        /// </summary>
        [global::Unity.Dependency]
        public Func<ITemplate> AgentTemplateService { get; set; }

        /// <summary>
        /// Load uses StrDocEnv/StrDocEnvXml and StrDocM1/StrDocM1Xml as search and replacement
        /// pairs over the loaded XML text. In the base class they are null, so Load makes no
        /// replacement unless a derived class overrides both members of a pair.
        /// </summary>
        protected virtual string StrDocEnv { get; }
        protected virtual string StrDocEnvXml { get; }
        protected virtual string StrDocM1 { get; }
        protected virtual string StrDocM1Xml { get; }

        #region private members
        /// <summary>
        /// Null only after the parameterless constructor or Dispose; in that state the next read of
        /// Handle creates an empty document and calls Load.
        /// </summary>
        private System.Xml.XmlDocument _xmlDocument = null;

        private IConfigurationSettings _settings = null;
        private DocumentType _documentType = null;

        /// <summary>
        /// Holds folders registered by AddFolder(IXmlFolder), keyed by the raw System.Xml element
        /// of the folder's XML element; GetFolder reads it.
        /// </summary>
        private Hashtable _folders = new Hashtable();
        /// <summary>
        /// Maps a DMS folder ID to the element SelectElement chose for it. A stored null reads back
        /// as a miss, so folders without a match are searched again on each call.
        /// </summary>
        private Hashtable _folders2 = new Hashtable();

        /// <summary>
        /// Set only by the constructors that take a submission; while it is null, CanSkipValidation
        /// and CanSkipValidationIfFinalized always return false.
        /// </summary>
        protected IXmlSubmission XmlSubmission;
        protected ITemplate _template;

        /// <summary>
        /// Used by Unity; the document gets its content only through properties and Initialize, or
        /// lazily through Handle.
        /// </summary>
        [global::Unity.InjectionConstructor]
        public XmlDocument()
        {
        }

        /// <summary>
        /// Chains to the submission constructor first so settings and document type are set, then
        /// takes an already loaded document and strips the xml:lang attribute that System.Xml adds
        /// to its root.
        /// </summary>
        public XmlDocument(IXmlSubmission xmlSubmission, System.Xml.XmlDocument xmlDocument, ISchema schema) : this(xmlSubmission)
        {
            _xmlDocument = xmlDocument;
            RemoveXmlLangAttributeFromRoot();
            _schema = schema;
        }

        /// <summary>
        /// Leaves settings, submission and document type null, so members that read Settings,
        /// Resolver or DmsPath need them set some other way.
        /// </summary>
        public XmlDocument(System.Xml.XmlDocument xmlDocument)
        {
            _xmlDocument = xmlDocument;
        }

        /// <summary>
        /// Reads Settings and Application.DocumentType from the submission, so neither the
        /// submission nor its Application may be null.
        /// </summary>
        public XmlDocument(IXmlSubmission xmlSubmission)
        {
            XmlSubmission = xmlSubmission;
            _settings = XmlSubmission.Settings;
            _documentType = xmlSubmission.Application.DocumentType;
        }

        /// <summary>
        /// Starts from an empty document; the file content is read later by Initialize, because
        /// _dmsFile is now set.
        /// </summary>
        public XmlDocument(IXmlSubmission xmlSubmission, IFile file) : this(xmlSubmission)
        {
            _xmlDocument = new System.Xml.XmlDocument();
            _dmsFile = file;
        }

        /// <summary>
        /// Same as the file constructor, but also records the DMS document type, which makes
        /// Resolver use the document-type-aware resolver factory.
        /// </summary>
        public XmlDocument(IConfigurationSettings settings, IFile file, DocumentType documentType)
        {
            _xmlDocument = new System.Xml.XmlDocument();
            _settings = settings;
            _documentType = documentType;
            _dmsFile = file;
        }

        public XmlDocument(IConfigurationSettings settings, IFile file)
        {
            _xmlDocument = new System.Xml.XmlDocument();
            _settings = settings;
            _dmsFile = file;
        }

        /// <summary>
        /// When set before Initialize, the file is loaded; DmsPath prefers this file's path over a
        /// path built from settings.
        /// </summary>
        protected IFile _dmsFile = null;
        /// <summary>
        /// Element name that NodeExtensions turns into the XPath //node-extension.
        /// </summary>
        protected string NodeExtensionAttributeName = "node-extension";
        /// <summary>
        /// Created on first use by Resolver and shared by the document, the reader and the retry
        /// paths.
        /// </summary>
        protected UrlResolver _resolver = null;
        public virtual Hashtable ElementsIsEmpty { get; private set; } = new Hashtable();
        /// <summary>
        /// One logger for all instances, named after the declaring type.
        /// </summary>
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Handle
        /// <summary>
        /// Runs after Unity has injected the factory properties, because Resolver needs
        /// CreateResolver or CreateResolverWithDocumentType. On a WebException the load is repeated
        /// with the document's resolver cleared, so external references are not fetched, and the
        /// resolver is put back afterwards.
        /// </summary>
        [global::Unity.InjectionMethod]
        public void Initialize()
        {
            // Reading Handle here also creates and loads a document when none exists yet, as after
            // the parameterless constructor.
            Handle.XmlResolver = Resolver;
            if (_dmsFile != null)
            {
                try
                {
                    Load();
                }
                catch (WebException ex)
                {
                    Log.Error("Exception occurred in Initialize function", ex);
                    Handle.XmlResolver = null;
                    Load();
                    Handle.XmlResolver = Resolver;
                }
            }
        }

        protected virtual UrlResolver Resolver
        {
            get
            {
                // The resolver is built only once, so changing DmsDocumentType after the first
                // access does not change which resolver is used.
                if (_resolver == null)
                {
                    _resolver = _documentType != null
                        ? CreateResolverWithDocumentType(this, _documentType)
                        : CreateResolver(this);
                }
                return _resolver;
            }
        }

        protected virtual XmlTextReader Reader
        {
            get
            {
                // Returns null when the DMS file is missing; Load checks Exists before calling
                // LoadDocument, so that path never passes a null reader to Handle.Load.
                if (!DmsFile.Exists)
                {
                    return null;
                }
                // Reads the file's local copy and attaches the shared resolver, so DTD and entity
                // references go through UrlResolver. The caller owns the reader and must dispose
                // it.
                XmlTextReader reader = new XmlTextReader(DmsFile.LocalCopy.FullName);
                reader.XmlResolver = Resolver;
                return reader;
            }
        }
        #endregion

        #region Load
        /// <summary>
        /// Loads the DMS file into Handle, then applies the two optional text replacements and
        /// reparses the document only when needed. A missing file leaves the document unchanged and
        /// no error is raised. An XmlException is rethrown as a TrsException that carries the file
        /// path. A WebException or DirectoryNotFoundException becomes a message about the
        /// referenced DTD or stylesheet, and any other failure becomes a general load error.
        /// </summary>
        public virtual void Load()
        {
            try
            {
                if (DmsFile == null || !DmsFile.Exists) return;

                LoadDocument();

                // The replacements work on the serialized document, so they can touch element
                // names, attribute values and text alike.
                string innerXml = Handle.InnerXml;
                bool isReplaced = false;
                if (!string.IsNullOrEmpty(StrDocEnv) && !string.IsNullOrEmpty(StrDocEnvXml))
                {
                    innerXml = innerXml.Replace(StrDocEnv, StrDocEnvXml);
                    // The flag depends on whether the replacement text is present after replacing,
                    // so a document that already held the replacement text is also reparsed, even
                    // when nothing was replaced.
                    if (innerXml.Contains(StrDocEnvXml))
                    {
                        isReplaced = true;
                    }
                }
                if (!string.IsNullOrEmpty(StrDocM1) && !string.IsNullOrEmpty(StrDocM1Xml))
                {
                    innerXml = innerXml.Replace(StrDocM1, StrDocM1Xml);
                    if (innerXml.Contains(StrDocM1Xml))
                    {
                        isReplaced = true;
                    }
                }
                if (isReplaced)
                {
                    // LoadXml replaces the whole content and resolves external references again
                    // with Handle's current XmlResolver.
                    Handle.LoadXml(innerXml);
                }
            }
            catch (XmlException ex)
            {
                Log.Error("Load throws exception", ex);
                TrsException trsException = new TrsException(ex);
                // The file path is added so the error shows which document failed to parse;
                // reading DmsPath here may itself throw if neither a file nor a FileName is
                // available.
                trsException.AddArgument("File Name", DmsPath.FullName);
                throw trsException;
            }
            catch (Exception ex)
            {
                Log.Error("Load throws exception", ex);
                if (ex is WebException || ex is DirectoryNotFoundException)
                {
                    throw new Exception("The referenced DTD and/or stylesheet file is not exists");
                }
                throw new Exception("An error occurs while loading Xml file.");
            }
        }

        /// <summary>
        /// On a WebException the first reader has already been disposed by its using block, so a
        /// second reader is opened and loaded with no resolver. The xml:lang attribute added to the
        /// root is then removed after either path.
        /// </summary>
        public virtual void LoadDocument()
        {
            try
            {
                using (XmlTextReader reader = Reader)
                {
                    Handle.Load(reader);
                }
            }
            catch (WebException ex)
            {
                Log.Error("Exception occurred in LoadDocument function", ex);
                using (XmlTextReader reader = Reader)
                {
                    reader.XmlResolver = null;
                    Handle.Load(reader);
                }
            }
            RemoveXmlLangAttributeFromRoot();
        }
        #endregion

        #region Svc options
        /// <summary>
        /// Reads the boolean "Supported" value under the given key of the user registry in the
        /// settings context; a missing key yields defaultValue. Convert.ToBoolean accepts boolean
        /// values and the strings "True" or "False" in any case, and throws a FormatException for
        /// other text.
        /// </summary>
        protected bool GetSupported(IConfigurationSettings settings, string registryKeyName, bool defaultValue)
        {
            string valueName = "Supported";
            IRegistryKey registryKey = GetRegistryKey(settings, registryKeyName);
            if (registryKey == null) return defaultValue;
            return Convert.ToBoolean(registryKey.GetValue(valueName, defaultValue));
        }

        /// <summary>
        /// With no overrides this reads FileName under ECTD\Validation\ICH and falls back to
        /// "index.xml".
        /// </summary>
        public virtual string GetBackboneFile(IConfigurationSettings settings)
        {
            string defaultValue = "index.xml";
            return GetBackboneFile(settings, defaultValue);
        }

        public virtual string GetBackboneFile(IConfigurationSettings settings, string defaultValue)
        {
            string registryKeyName = "ECTD\\Validation\\ICH";
            return GetBackboneFile(settings, registryKeyName, defaultValue);
        }

        /// <summary>
        /// Derived classes can pass a region-specific key; the stored value is converted with
        /// ToString, so a non-string registry value is returned as text.
        /// </summary>
        protected virtual string GetBackboneFile(IConfigurationSettings settings, string registryKeyName, string defaultValue)
        {
            string valueName = "FileName";
            IRegistryKey registryKey = GetRegistryKey(settings, registryKeyName);
            if (registryKey == null) return defaultValue;
            return registryKey.GetValue(valueName, defaultValue).ToString();
        }

        /// <summary>
        /// Opens the key read-only, because the second argument is false. A null LocalUser yields
        /// null, which the callers treat as "use the default".
        /// </summary>
        protected static IRegistryKey GetRegistryKey(IConfigurationSettings settings, string registryKeyName)
        {
            IRegistryKey localUser = settings.Context.Registry.LocalUser;
            if (localUser == null) return null;
            return localUser.OpenSubKey(registryKeyName, false);
        }
        #endregion

        #region XPath
        public string FindXPath(XmlNode node)
        {
            StringBuilder builder = new StringBuilder();
            while (node != null)
            {
                switch (node.NodeType)
                {
                    case XmlNodeType.Element:
                        bool hasNamespace = false;
                        // Each step gets the ns: prefix when the document has a target namespace;
                        // FindDuplicatedXmlNode registers that same prefix before evaluating the
                        // path.
                        string targetNamespace = Extensions.TargetNamespace(node.OwnerDocument);
                        if (!string.IsNullOrEmpty(targetNamespace)) hasNamespace = true;

                        string part = string.Format("/{0}{1}", hasNamespace ? "ns:" : "", node.Name);
                        // Steps are inserted at the front because the walk goes upward, so each
                        // ancestor's step must come before the steps already built for its
                        // descendants.
                        builder.Insert(0, part);
                        // The root element never gets a predicate; only its name is written.
                        if (node.ParentNode.NodeType != XmlNodeType.Document)
                        {
                            List<XmlAttribute> attributes = new List<XmlAttribute>();
                            foreach (XmlAttribute attribute in node.Attributes)
                            {
                                if (CreateMetaData().IsAttribute(attribute.Name))
                                    attributes.Add(attribute);
                                else if (node.Name.Contains("node-extension"))
                                    attributes.Add(attribute);
                            }
                            int count = attributes.Count;
                            // The predicate goes right after the step just inserted, that is,
                            // before the descendant steps that already follow it in the builder.
                            int position = part.Length;
                            if (count > 0)
                            {
                                builder.Insert(position, "[");
                                position++;
                                for (int index = 0; index < attributes.Count; index++)
                                {
                                    XmlAttribute attribute = attributes[index];
                                    // A default namespace declaration is not written as a
                                    // predicate, because namespaced steps are matched through the
                                    // ns prefix.
                                    if (hasNamespace && attribute.Name.Equals("xmlns"))
                                    {
                                        continue;
                                    }
                                    // Values are written inside single quotes, and each attribute
                                    // is compared for equality with its current value.
                                    part = string.Format("@{0}='{1}'", attribute.Name, attribute.Value);
                                    builder.Insert(position, part);
                                    position += part.Length;
                                    // The " and " joiner goes between attributes and not after the
                                    // last one in the list.
                                    if (index < count - 1)
                                    {
                                        part = " and ";
                                        builder.Insert(position, part);
                                        position += part.Length;
                                    }
                                }
                                builder.Insert(position, "]");
                            }
                        }
                        node = node.ParentNode;
                        break;
                    case XmlNodeType.Document:
                        return builder.ToString();
                    default:
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Evaluates FindXPath's path against the owner document and looks among the matches for
        /// another node like newNode; a single match, which is newNode itself, means no duplicate.
        /// Without compareAttribute it returns the first match whose OuterXml equals newNode's,
        /// ignoring case, once a second equal match is seen. Because newNode matches itself, the
        /// result can be newNode when it comes first in document order. With compareAttribute it
        /// returns the first match other than newNode that has the same number of attributes.
        /// </summary>
        public XmlNode FindDuplicatedXmlNode(XmlNode newNode, bool compareAttribute = false)
        {
            if (newNode == null) return null;

            System.Xml.XmlDocument ownerDocument = newNode.OwnerDocument;
            if (ownerDocument == null) return null;

            string xPath = FindXPath(newNode);
            if (StringHelper.IsNullOrEmpty(xPath, true)) return null;

            // Registers the root's default namespace and every prefix that appears in the path, so
            // steps such as @xlink:href can be resolved.
            XmlNamespaceManager namespaceManager = GetNamespaceManager(ownerDocument, xPath);
            string targetNamespace = Extensions.TargetNamespace(newNode.OwnerDocument);
            if (!string.IsNullOrEmpty(targetNamespace))
            {
                namespaceManager.AddNamespace("ns", targetNamespace);
            }

            XmlNodeList nodes;
            try
            {
                // Any failure to evaluate the expression, such as an unresolved prefix, is
                // reported as "no duplicate" instead of an exception.
                nodes = ownerDocument.SelectNodes(xPath, namespaceManager);
            }
            catch
            {
                return null;
            }
            if (nodes == null || nodes.Count <= 1) return null;

            XmlNode duplicated = null;
            foreach (XmlNode node in nodes)
            {
                if (!compareAttribute)
                {
                    if (string.Equals(node.OuterXml, newNode.OuterXml, StringComparison.OrdinalIgnoreCase))
                    {
                        if (duplicated != null)
                        {
                            return duplicated;
                        }
                        duplicated = node;
                    }
                }
                else if (node != newNode && node.Attributes.Count == newNode.Attributes.Count)
                {
                    return node;
                }
            }
            return null;
        }

        private static XmlNamespaceManager GetNamespaceManager(System.Xml.XmlDocument xmlDoc, string xPath)
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
            string defaultNamespace = xmlDoc.DocumentElement.GetNamespaceOfPrefix(string.Empty);
            if (defaultNamespace != null && defaultNamespace.Length > 0)
                namespaceManager.AddNamespace(string.Empty, defaultNamespace);

            foreach (Match match in Regex.Matches(xPath, "[a-zA-Z0-9]+:"))
            {
                string prefix = match.Value.TrimEnd(':');
                if (StringHelper.IsNullOrEmpty(prefix, true) || prefix.StartsWith("xml"))
                {
                    continue;
                }
                if (!namespaceManager.HasNamespace(prefix))
                {
                    // GetNamespaceOfPrefix returns an empty string for a prefix the root does not
                    // declare, and that value is registered as it stands.
                    string namespaceUri = xmlDoc.DocumentElement.GetNamespaceOfPrefix(prefix);
                    namespaceManager.AddNamespace(prefix, namespaceUri);
                }
            }
            return namespaceManager;
        }
        #endregion

        #region Dynamic folder
        public virtual IXmlFolder GetFolder(IXmlElement element)
        {
            // Returns null when no value is stored under the given element or when the stored
            // value is not an IXmlFolder.
            return _folders[element] as IXmlFolder;
        }

        public virtual void AddFolder(IXmlFolder folder)
        {
            _folders[folder.XmlElement.Handle] = folder;
        }

        /// <summary>
        /// Maps a DMS folder to the XML element it stands for, and caches the result by folder ID.
        /// It climbs from the folder past any dynamic or node-extension ancestors to the first
        /// other folder, here called selecting, and resolves selecting's parent recursively. A null
        /// folder ends the recursion at GetDefaultSelectElement. The children of that parent
        /// element are scored against selecting, and the first of the highest scores wins. Then,
        /// for each node-extension folder in the climbed chain, from the outermost down, the node
        /// extension with that folder's title is chosen under the current element.
        /// </summary>
        public virtual IXmlElement SelectElement(IFolder folder, bool compile)
        {
            try
            {
                if (folder == null)
                {
                    return GetDefaultSelectElement();
                }

                long id = folder.Handle.ID;
                IXmlElement element = _folders2[id] as IXmlElement;
                if (element != null)
                {
                    return element;
                }

                List<IFolder> dynamicFolders = new List<IFolder>();
                IFolder selecting = folder;
                // Folders are inserted at index 0, so the list runs from the one nearest selecting
                // down to the requested folder. For Root > A (static) > B (dynamic) > C (node
                // extension), a request for C gives [B, C] with selecting = A.
                for (; selecting.Handle.FolderType == FolderType.Dynamic || selecting is IFolderNodeExtension; selecting = selecting.ParentFolder)
                {
                    dynamicFolders.Insert(0, selecting);
                }

                // This recursion fills the cache for ancestor folders as well, so sibling lookups
                // reuse the parent's result.
                element = SelectElement(selecting.ParentFolder, compile);
                if (element == null)
                {
                    return AddFolder(id, element);
                }

                ILookup<byte, IXmlElement> scores = element.ChildElements
                    .ToLookup(child => GetFolderInstance.Match(_settings, selecting.Handle, child, compile));
                IXmlElement selected = SelectFirstElement(GetFolderInstance.GetMaxScoreObjects<IXmlElement>(scores));
                if (selected == null)
                {
                    return AddFolder(id, selected);
                }

                foreach (IFolder dynamicFolder in dynamicFolders)
                {
                    // Dynamic folders that are not node extensions do not move the selection; only
                    // node-extension folders narrow it, by title.
                    if (dynamicFolder is IFolderNodeExtension)
                    {
                        selected = SelectFirstElement(selected.SelectNodeExtensions(dynamicFolder.Title));
                        if (selected == null)
                        {
                            // When a node-extension title has no match, the loop stops and null is
                            // cached and returned for the requested folder.
                            break;
                        }
                    }
                }
                return AddFolder(id, selected);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("XmlDocument.SelectElement threw exception: ", ex);
                // The exception is logged and rethrown with its original stack trace.
                throw;
            }
        }
        #endregion

        #region Main Documents
        /// <summary>
        /// Makes sure the document has an XML declaration, a document type that matches the schema,
        /// and a stylesheet processing instruction, in that order before the root. It first finds
        /// the existing ones among the document's top-level nodes.
        /// </summary>
        public virtual void AddXmlMainElement(ISchema schema)
        {
            try
            {
                XmlDeclaration declaration = null;
                XmlDocumentType documentType = null;
                XmlProcessingInstruction processingInstruction = null;
                XmlNode[] childNodes = Handle.ChildNodes.Cast<XmlNode>().ToArray();
                Parallel.ForEach(childNodes, new ParallelOptions { MaxDegreeOfParallelism = 10 }, node =>
                {
                    if (node is XmlDeclaration)
                        declaration = (XmlDeclaration)node;
                    else if (node is XmlDocumentType)
                        documentType = (XmlDocumentType)node;
                    else if (node is XmlProcessingInstruction)
                        processingInstruction = (XmlProcessingInstruction)node;
                });

                if (declaration == null)
                {
                    // InsertAfter with a null reference node inserts at the start, so a new
                    // declaration becomes the first node.
                    declaration = CreateXmlDeclaration();
                    XmlNode insertedDeclaration = Handle.InsertAfter(declaration, null);
                    if (insertedDeclaration is XmlDeclaration) declaration = (XmlDeclaration)insertedDeclaration;
                }

                string systemId = schema.SystemId;
                // A document type is written only when the schema has a system ID. If one already
                // exists it is rebuilt from the schema and replaces the old one in place;
                // otherwise the new one goes right after the declaration.
                if (!StringHelper.IsNullOrEmpty(systemId, true))
                {
                    string documentTypeName = schema.DocumentTypeName;
                    XmlDocumentType existingDocumentType = documentType;
                    try
                    {
                        // Creating the document type can make the resolver fetch the DTD; on a
                        // WebException it is created again with no resolver, and the resolver is
                        // restored after that.
                        documentType = Handle.CreateDocumentType(documentTypeName, null, systemId, null);
                    }
                    catch (WebException ex)
                    {
                        Log.Error("Exception occurred in AddXmlMainElement function", ex);
                        Handle.XmlResolver = null;
                        documentType = Handle.CreateDocumentType(documentTypeName, null, systemId, null);
                        Handle.XmlResolver = Resolver;
                    }

                    XmlNode insertedDocumentType = existingDocumentType == null
                        ? Handle.InsertAfter(documentType, declaration)
                        : Handle.ReplaceChild(documentType, existingDocumentType);
                    if (insertedDocumentType is XmlDocumentType) documentType = (XmlDocumentType)insertedDocumentType;
                }

                // Any existing processing instruction, whatever its target, stops a stylesheet
                // instruction from being added. A new one uses schema.StyleSheet as its href and
                // goes after the document type when there is one, otherwise after the declaration.
                if (processingInstruction == null)
                {
                    string styleSheet = schema.StyleSheet;
                    string target = "xml-stylesheet";
                    string data = string.Format("type=\"text/xsl\" href=\"{0}\"", styleSheet);
                    processingInstruction = Handle.CreateProcessingInstruction(target, data);
                    XmlNode referenceNode = documentType != null ? documentType : declaration;
                    XmlNode insertedInstruction = Handle.InsertAfter(processingInstruction, referenceNode);
                    if (insertedInstruction is XmlProcessingInstruction) processingInstruction = (XmlProcessingInstruction)insertedInstruction;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the prolog may be left partly updated.
                Log.Error("Exception occurred in AddXmlMainElement function", ex);
            }
        }
        #endregion

        #region Document properties
        /// <summary>
        /// Returns or sets the root element.
        /// </summary>
        /// <returns>
        /// </returns>
        public virtual System.Xml.XmlDocument Handle
        {
            // A null document is created and loaded on first access. Load reads Handle again, but
            // by then the field is set, so there is no recursion; without a DMS file the new
            // document stays empty.
            get
            {
                if (_xmlDocument == null)
                {
                    _xmlDocument = new System.Xml.XmlDocument();

                    Load();

                    RemoveXmlLangAttributeFromRoot();
                }

                return _xmlDocument;
            }
        }

        /// <summary>
        /// Expects the document's last top-level node to be an element, or no node at all; an empty
        /// document yields null through GetXmlElement.
        /// </summary>
        public virtual IXmlElement LastChild => GetXmlElement((System.Xml.XmlElement)Handle.LastChild);

        /// <summary>
        /// Only element nodes among the top-level children are returned, so the declaration,
        /// document type and processing instructions are skipped, which normally leaves just the
        /// root.
        /// </summary>
        public virtual IXmlElement[] Childs
        {
            get
            {
                var childs = new List<IXmlElement>(Handle.ChildNodes.Count);
                foreach (var child in Handle.ChildNodes)
                {
                    if (child is System.Xml.XmlElement) childs.Add(GetXmlElement((System.Xml.XmlElement)child));
                }
                return childs.ToArray();
            }
        }

        /// <summary>
        /// Filled on the first read of LeafElements, or through its setter; Dispose disposes the
        /// leaves' DMS files and clears it.
        /// </summary>
        ILeafElement[] _leaves = null;
        /// <summary>
        /// Returns leaf elements
        /// </summary>
        public virtual ILeafElement[] LeafElements
        {
            // Computed once from the //leaf elements under the root, each wrapped by
            // CreateLeafElementInstance. A document with no root gives an empty array, and later
            // edits to the XML are not reflected until the cache is set again.
            get
            {
                if (_leaves == null)
                {
                    var leafElementsList = new List<ILeafElement>();
                    IXmlElement documentElement = DocumentElement; ;
                    if (documentElement != null)
                    {
                        IEnumerable<IXmlElement> leafElements = documentElement.SelectElements("//leaf");
                        foreach (IXmlElement element in leafElements)
                        {
                            leafElementsList.Add(CreateLeafElementInstance(element));
                        }
                    }
                    _leaves = leafElementsList.ToArray();
                }
                return _leaves;
            }
            set
            {
                _leaves = value;
            }
        }

        protected IElnerenElement[] _elnerenElements;
        public virtual IElnerenElement[] ElnerenElements
        {
            get
            {
                // Keeps only leaves that can convert to a leaf and are marked elneren, opening
                // each through OpenElnerenElement; the base version of that method throws, so only
                // derived classes that override it get a result.
                if (_elnerenElements == null)
                {
                    List<IElnerenElement> elnerenElements = new List<IElnerenElement>();
                    ILeafElement[] leaves = LeafElements;
                    foreach (ILeafElement leaf in leaves)
                    {
                        if (!leaf.CanConvertToLeaf())
                        {
                            continue;
                        }
                        if (leaf.IsElneren)
                        {
                            elnerenElements.Add(OpenElnerenElement(leaf));
                        }
                    }
                    _elnerenElements = elnerenElements.ToArray();
                }
                return _elnerenElements;
            }
        }


        private IDictionary<string, IDocContentElement> _elnerenDocContentHrefs = null;
        public virtual IDictionary<string, IDocContentElement> ElnerenDocContentDictionary
        {
            get
            {
                // Keyed by href: blank hrefs are skipped, and when several doc-content elements
                // share an href, the first one in ElnerenDocContentElements is kept.
                if (_elnerenDocContentHrefs == null)
                {
                    _elnerenDocContentHrefs = new Dictionary<string, IDocContentElement>();
                    var docContents = ElnerenDocContentElements;
                    if (docContents != null)
                    {
                        foreach (var doc in docContents)
                        {
                            var href = doc.HRef;
                            if (StringHelper.IsNullOrEmpty(href, true))
                                continue;
                            if (!_elnerenDocContentHrefs.ContainsKey(href))
                            {
                                _elnerenDocContentHrefs.Add(href, doc);
                            }
                        }
                    }
                }
                return _elnerenDocContentHrefs;
            }
        }

        IDocContentElement[] _elnerenDocContents;
        public virtual IList<IDocContentElement> ElnerenDocContentElements
        {
            get
            {
                if (_elnerenDocContents == null)
                {
                    // Flattens the doc-content elements of all elneren elements into one array,
                    // computed once and cached.
                    _elnerenDocContents = ElnerenElements?.SelectMany(x => x.DocContentElements)
                        .ToList()?
                        .ToArray();
                }
                return _elnerenDocContents;
            }
        }

        public virtual IChecksums Checksums
        {
            get
            {
                // A new Checksums object is built on each access from LeafElements. It is keyed by
                // each leaf's submission-relative href, and leaves whose operation is Delete are
                // left out.
                VELTATIA.TRS.eCTD.Core.Base.Checksums checksums = new VELTATIA.TRS.eCTD.Core.Base.Checksums();
                foreach (ILeafElement leaf in LeafElements)
                {
                    if (leaf.Operation == Operation.Delete)
                    {
                        continue;
                    }

                    checksums.Add(leaf.HRefToSubmission, leaf.Checksum);
                }
                return checksums;
            }
        }
        /// <summary>
        /// Returns whether the Xml document has stylesheet reference
        /// </summary>
        public virtual bool HasStyleSheet
        {
            get
            {
                // A stylesheet processing instruction has xml-stylesheet as its Name, so this
                // compares the name of each top-level node, ignoring case.
                bool hasStyleSheet = false;
                foreach (XmlNode node in Handle.ChildNodes)
                    if (string.Equals(node.Name, "xml-stylesheet", StringComparison.CurrentCultureIgnoreCase))
                    {
                        hasStyleSheet = true;
                        break;
                    }
                return hasStyleSheet;
            }
        }

        /// <summary>
        /// Returns whether the Xml document has document type declaration.
        /// </summary>
        public virtual bool HasDocumentType => Handle.DocumentType != null;

        public virtual IFile DmsFile
        {
            get
            {
                return _dmsFile;
            }
            set
            {
                _dmsFile = value;
            }
        }
        /// <summary>
        /// Returns whether whether the Document is Regional.
        /// </summary>
        public virtual bool IsRegional => false;
        /// <summary>
        /// Returns Regional name.
        /// </summary>
        public virtual string RegionalName => string.Empty;

        /// <summary>
        /// Wraps the root element again on every access; it yields null when the document has no
        /// root.
        /// </summary>
        public virtual IXmlElement DocumentElement => GetXmlElement(Handle.DocumentElement);


        /// <summary>
        /// Returns whether the document contains node-extension elements.
        /// </summary>
        public virtual bool HasNodeExtension => DocumentElement.SelectElements("//node-extension").Any();

        public virtual string SchemaVersionName => "dtd-version";

        public virtual string SchemaVersion
        {
            get
            {
                // Reads and writes the dtd-version attribute on the root element; the setter needs
                // a root element to exist.
                return DocumentElement.GetAttribute(SchemaVersionName);
            }
            set
            {
                DocumentElement.Handle.SetAttribute(SchemaVersionName, value);
            }
        }
        public virtual string Type => throw new NotImplementedException("override at derived classes");

        public virtual IConfigurationSettings Settings
        {
            get
            {
                return _settings;
            }
            protected set
            {
                _settings = value;
            }
        }
        public virtual string FileName => throw new NotSupportedException();


        private IFilePath _dmsPath = null;
        public virtual VELTATIA.TRS.eCTD.Core.Interface.Dms.IFilePath DmsPath
        {
            get
            {
                // Computed once: from the DMS file's path when a file is set, otherwise by joining
                // FileName to the settings' working submission directory. The base FileName throws
                // NotSupportedException, so a document without a file relies on a derived
                // override. A later change to DmsFile does not update the cached path.
                if (_dmsPath == null)
                {
                    if (_dmsFile == null)
                    {
                        IDirectoryPath directoryPath = Settings.DmsWorkingSubmissionDirectory.Path;
                        _dmsPath = directoryPath.Combine(FileName, true, _documentType);
                    }
                    else _dmsPath = _dmsFile.Path;
                }
                return _dmsPath;
            }
        }
        /// <summary>
        /// Returns node extensions
        /// </summary>
        private INodeExtension[] _nodeExtensions = null;
        public virtual INodeExtension[] NodeExtensions
        {
            get
            {
                // Built once from every node-extension element anywhere under the root, in
                // document order.
                if (_nodeExtensions == null)
                {
                    string nodeExtensionPath = string.Format("//{0}", NodeExtensionAttributeName);
                    IEnumerable<IXmlElement> xmls = DocumentElement.SelectElements(nodeExtensionPath);
                    List<INodeExtension> nodeExtensions = new List<INodeExtension>();
                    foreach (IXmlElement xml in xmls)
                    {
                        nodeExtensions.Add(CreateNodeExtension(Settings, xml));
                    }
                    _nodeExtensions = nodeExtensions.ToArray();
                }
                return _nodeExtensions;
            }
        }

        protected ISchema _schema = null;
        public virtual ISchema Schema => throw new NotImplementedException("Override in devired classes");

        public virtual ITemplate Template
        {
            get
            {
                // Requires the AgentTemplateService factory and a Schema from a derived class; the
                // template is created once.
                if (_template == null) _template = AgentTemplateService().Create(Schema);
                return _template;
            }
        }

        public virtual DocumentType DmsDocumentType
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

        public virtual ISubmissionBase Submission => XmlSubmission;

        public virtual INode Node
        {
            get
            {
                // Caches the root wrapper the first time; replacing the root later does not
                // refresh Node.
                if (_node == null) _node = DocumentElement;
                return _node;
            }
        }

        /// <summary>
        /// Removes elements other than title that have no children, no attributes and no value.
        /// </summary>
        public virtual void RemoveUnusedElements()
        {
            // Title elements are kept even when empty. For an element node, System.Xml reports
            // Value as null, so the value test always passes and removal depends on having no
            // child nodes and no attributes.
            foreach (IXmlElement element in DocumentElement.SelectElements("//*"))
            {
                if (!StringHelper.Equals(element.Name, "title", true, true, true)
                    && element.ChildNodes.Count <= 0
                    && element.Handle.Attributes.Count <= 0
                    && string.IsNullOrEmpty(element.Handle.Value))
                {
                    element.ParentElement.RemoveChild(element);
                }
            }
        }

        /// <summary>
        /// Returns whether a leaf references a file whose href ends with the given href.
        /// </summary>
        public virtual bool HasLeaf(string href)
        {
            // Matches on the end of the href, so "m1/cover.pdf" matches a leaf with href
            // "../0001/m1/cover.pdf"; "cover.pdf" would also match "xcover.pdf".
            if (LeafElements == null) return false;

            foreach (ILeafElement leaf in LeafElements)
            {
                string leafHRef = leaf.HRef;
                if (StringHelper.IsNullOrEmpty(leafHRef, true))
                {
                    continue;
                }
                if (leafHRef.EndsWith(href)) return true;
            }
            return false;
        }

        public virtual IXmlElement[] GetNoneLeafBackboneElements()
        {
            List<IXmlElement> elements = new List<IXmlElement>();
            // Collects the results of each top-level element's GetNoneLeafBackboneElements into
            // one array, running up to ten elements in parallel.
            Parallel.ForEach(Childs, new ParallelOptions { MaxDegreeOfParallelism = 10 }, child =>
            {
                elements.AddRange(child.GetNoneLeafBackboneElements());
            });
            return elements.ToArray();
        }

        public virtual IXmlElement[] GetInvalidElements()
        {
            List<IXmlElement> elements = new List<IXmlElement>();
            // Collects the results of each top-level element's GetInvalidElements into one array,
            // running up to ten elements in parallel.
            Parallel.ForEach(Childs, new ParallelOptions { MaxDegreeOfParallelism = 10 }, child =>
            {
                elements.AddRange(child.GetInvalidElements());
            });
            return elements.ToArray();
        }

        /// <summary>
        /// Returns the element referenced by the modified-file attribute of the given element, or null.
        /// </summary>
        public virtual IXmlElement GetLifeCycleElement(IXmlElement element)
        {
            // The modified-file value must be exactly "path#id", with one '#'. For
            // "../0000/index.xml#abc", the path is resolved against this file's directory and
            // opened as a new document. Any failure while opening gives null.
            IXmlElement lifeCycleElement = null;
            string modifiedFile = element.GetAttribute(AttributeName.ModifiedFile);
            if (modifiedFile == null)
            {
                return null;
            }

            string[] parts = modifiedFile.Split('#');
            if (parts.Length == 2)
            {
                IXmlDocument modifiedDocument = null;
                try
                {
                    IFilePath modifiedPath = DmsPath.Parent.Combine(parts[0], true, _documentType);
                    if (FileService.Exist(_settings, modifiedPath))
                    {
                        IFile modifiedDmsFile = FileService.Open(_settings, modifiedPath);
                        modifiedDocument = CreateXmlDocument2ParamsSettingFileDocumentType(_settings, modifiedDmsFile);
                        modifiedDocument.DmsDocumentType = _documentType;
                    }
                }
                catch (Exception)
                {
                    modifiedDocument = null;
                }

                if (modifiedDocument != null)
                {
                    // Schema is supplied by derived classes; version 3.0 documents are searched by
                    // leaf href, other versions by ID attribute.
                    bool isVersion30 = Schema.Version == "3.0";
                    Match sequenceMatch = Regex.Match(modifiedFile, "/[0-9]{4}/");
                    if (!isVersion30)
                    {
                        // For other versions, the part after '#' is looked up as an element with a
                        // matching ID attribute anywhere in the modified document.
                        string id = parts[1];
                        lifeCycleElement = modifiedDocument.DocumentElement.SelectSingleElement("//*[@ID='" + id + "']");
                    }
                    else
                    {
                        // The search text starts five characters into the first /NNNN/ match,
                        // which keeps the slash after the four digits. For "../0000/index.xml#abc"
                        // the match is at index 2, so the search text is "/index.xml#abc". It is
                        // compared exactly with each leaf's xlink:href.
                        string searchId = modifiedFile.Substring(sequenceMatch.Index + 5);
                        return modifiedDocument.DocumentElement.SelectElements("//leaf")
                            .FirstOrDefault(leafElement => string.Equals(leafElement.GetAttribute("xlink:href"), searchId, StringComparison.InvariantCulture));
                    }
                }
            }
            return lifeCycleElement;
        }
        #endregion

        #region  Validation
        /// <summary>
        /// Filled on the first read of ValidatingLeaves and never refreshed.
        /// </summary>
        private IEnumerable<ILeafElement> _validatingLeaves = null;

        /// <summary>
        /// Returns ITrsLeafElement array for validation, if exists.
        /// </summary>
        public virtual IEnumerable<ILeafElement> ValidatingLeaves
        {
            // Starts from LeafElements and drops every leaf for which CanSkipValidation returns
            // true; the list is kept for the life of the object.
            get
            {
                if (_validatingLeaves == null)
                {
                    List<ILeafElement> validatingLeaves = new List<ILeafElement>();
                    foreach (ILeafElement leaf in LeafElements)
                    {
                        if (CanSkipValidation(leaf))
                        {
                            continue;
                        }
                        validatingLeaves.Add(leaf);
                    }
                    _validatingLeaves = validatingLeaves;
                }
                return _validatingLeaves;
            }
        }

        /// <summary>
        /// Filled by SelectSingleLeaf from LeafElements, keyed by leaf ID; an empty dictionary is
        /// rebuilt on the next call.
        /// </summary>
        Dictionary<string, ILeaf> _leafDictionary = null;

        /// <summary>
        /// Needs an auxiliary compiler on the submission and at least one of IncrementalCompilation
        /// or SkipValidationForFinalized; otherwise the leaf is validated. A leaf the compiler has
        /// compiled is always validated. When both settings are on, every other leaf is skipped.
        /// Otherwise finalized leaves are skipped only under SkipValidationForFinalized, and
        /// non-finalized leaves only under IncrementalCompilation. For example, with incremental
        /// compilation alone, a leaf that is neither compiled nor finalized is skipped, and a
        /// finalized one is validated.
        /// </summary>
        public virtual bool CanSkipValidation(ILeafElement leaf)
        {
            bool isFinalized = false;
            IBaseCompiler compiler = XmlSubmission?.AuxiliarySubmission as IBaseCompiler;
            if (compiler == null) return false;
            if (!Settings.IncrementalCompilation && !Settings.SkipValidationForFinalized) return false;

            string leafId = leaf.Id;
            if (compiler.IsCompiled(leafId)) return false;
            if (_settings.IncrementalCompilation && _settings.SkipValidationForFinalized) return true;

            isFinalized = compiler.IsFinalized(leafId);
            return (!isFinalized && Settings.IncrementalCompilation) || (isFinalized && Settings.SkipValidationForFinalized);
        }

        /// <summary>
        /// The narrower test: it is true only when SkipValidationForFinalized is on and the leaf is
        /// finalized but not compiled, whatever IncrementalCompilation says.
        /// </summary>
        public virtual bool CanSkipValidationIfFinalized(ILeafElement leaf)
        {
            IBaseCompiler compiler = XmlSubmission?.AuxiliarySubmission as IBaseCompiler;
            if (compiler == null) return false;

            string leafId = leaf.Id;
            return Settings.SkipValidationForFinalized && compiler.IsFinalized(leafId) && !compiler.IsCompiled(leafId);
        }
        #endregion

        #region MergeLeafs
        public virtual void ImportNodes(XmlNodeList nodes)
        {
            // Each node is deep-copied into this document and then appended as the last child of
            // the root, in list order; the source nodes are not changed.
            foreach (XmlNode node in nodes)
            {
                XmlNode importedNode = Handle.ImportNode(node, true);
                Handle.DocumentElement.AppendChild(importedNode);
            }
        }
        #endregion        

        /// <summary>
        /// Returns ILeaf given its id or null if it does not exist
        /// </summary>
        public ILeaf SelectSingleLeaf(string leafId)
        {
            // The ID lookup is built from LeafElements on first use; when two leaves share an ID,
            // the later one in document order wins. Leaves added after that are not seen while the
            // dictionary is non-empty.
            if (_leafDictionary == null || _leafDictionary.Count == 0)
            {
                _leafDictionary = new Dictionary<string, ILeaf>();
                foreach (ILeafElement leafElement in this.LeafElements)
                    _leafDictionary[leafElement.Id] = leafElement;
            }
            if (_leafDictionary.ContainsKey(leafId))
            {
                return _leafDictionary[leafId];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Removes all attribute values of XML document.
        /// Example name: removes ID and xlink:href of all elements has ID and xlink:href attributes.
        /// </summary>
        /// <param name="name"></param>
        public void RemoveAllAttributes(AttributeName name)
        {
            // The attribute name comes from AttributeNameConverter, which must be injected; each
            // matching element then removes the attribute through its own AttributeName overload.
            string xpath = "//*[@" + this.AttributeNameConverter.ToString(name) + "]";

            var elements = DocumentElement.SelectElements(xpath);
            foreach (var element in elements)
            {
                element.RemoveAttribute(name);
            }
            // Writes the whole document back to the local path in its BaseURI, that is, where it
            // was read from; an empty BaseURI makes the Uri constructor throw.
            Handle.Save(new Uri(Handle.BaseURI).LocalPath);
        }

        #region utility functions
        public virtual IXmlElement GetXmlElement(System.Xml.XmlElement element)
        {
            // A null element gives null without calling the factory, which lets callers pass the
            // root of an empty document.
            if (element == null) return null;
            return CreateXmlElementInstance(this, element);
        }
        /// <summary>
        /// Checks (equality of full name)  whether the file is exist
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual bool Contains(IFile file)
        {
            // Compares the path of each leaf's DMS file with the given file's path. A leaf whose
            // file cannot be opened is logged and skipped, so one bad leaf does not stop the
            // search.
            foreach (ILeafElement element in LeafElements)
            {
                try
                {
                    IFile leafFile = element.OpenDmsFile();
                    if (leafFile != null)
                    {
                        if (leafFile.Path.Equals(file.Path)) return true;
                    }
                }
                #pragma warning disable RCS1075
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Contains eating exception: ", ex);
                    }
                }
                #pragma warning restore RCS1075
            }
            return false;
        }

        #endregion

        #region Common elements (title, leaf)
        /// <summary>
        /// These names and the namespace URI feed CreateLeafElement, CreateTitleElement,
        /// AppendTitleElement and SetTypeAttribute. A null NamespaceURI creates the elements with
        /// no namespace, and derived classes can override both the names and what is required.
        /// </summary>
        protected virtual string LeafQualifiedName => "leaf";
        protected virtual string NamespaceURI => null;
        protected string TitleQualifiedName => "title";
        protected virtual bool IsTitleRequired => true;
        protected virtual bool IsTypeRequired => true;
        #endregion

        #region Pattern
        public virtual string Pattern => @"(DD/)*[0-9]{4}/indexDxml#[A-Za-z0-9]*";


        #endregion

        #region Dispose
        public virtual void Dispose()
        {
            // Only leaves already cached by LeafElements have their DMS files disposed; leaves
            // never read are not opened just to be disposed.
            if (_leaves != null && _leaves.Any())
            {
                foreach (var leaf in _leaves)
                {
                    leaf.DmsFile?.Dispose();
                }
            }
            _leaves = null;
            DmsFile?.Dispose();
            // The document is emptied and dropped; a later read of Handle would create a fresh
            // document and run Load again.
            _xmlDocument?.RemoveAll();
            _xmlDocument = null;
        }
        #endregion

        #region override for master file
        /// <summary>
        /// Builds the XPath for a mapping element: ("m1", true, true) gives //m1//leaf, which
        /// matches leaves at any depth; ("m1", true, false) gives //m1/leaf, which matches direct
        /// children only; and with isLeaf false the result is //m1, whatever isLeafSearch is.
        /// </summary>
        protected virtual string GetXPath(string mappingElementName, bool isLeaf, bool isLeafSearch)
        {
            string template;
            if (isLeaf)
            {
                if (isLeafSearch)
                {
                    template = "//{0}//leaf";
                }
                else
                {
                    template = "//{0}/leaf";
                }
            }
            else
            {
                template = "//{0}";
            }
            return string.Format(template, mappingElementName);
        }
        #endregion
        #region Eliminate xml:lang attribute that created by System.Xml.XmlDocument.
        /// <summary>
        /// Remove the 'xml:lang' attribute of the root element that created by the System.Xml.XmlDocument class.
        /// </summary>
        /// <remarks>
        /// When the System.Xml.XmlDocument class load some xml file(for example, index.xml) that contains the DocumentType element,
        /// this class always automatically create 'xml:lang' attribute on the root element.
        /// Nothing is removed when:
        /// (1) The _xmlDocument is null
        /// (2) Root element is null
        /// (3) Root element doesn't have 'xml:lang' attribute.
        /// </remarks>
        protected virtual void RemoveXmlLangAttributeFromRoot()
        {
            // Called after every load path and by the constructor that takes a loaded document, so
            // the root never keeps the xml:lang attribute that System.Xml adds.
            if (_xmlDocument == null) return;
            System.Xml.XmlElement documentElement = _xmlDocument.DocumentElement;
            if (documentElement == null) return;
            string attrName = "xml:lang";
            if (documentElement.HasAttribute(attrName))
            {
                documentElement.RemoveAttribute(attrName);
            }
        }
        #endregion

        #region Inserting
        public virtual System.Xml.XmlElement CreateLeafElement()
        {
            // The element is owned by this document but not attached; the caller must append it.
            return Handle.CreateElement(LeafQualifiedName, NamespaceURI);
        }

        public virtual System.Xml.XmlElement CreateTitleElement()
        {
            return Handle.CreateElement(TitleQualifiedName, NamespaceURI);
        }

        public virtual void AppendTitleElement(System.Xml.XmlElement leafElement, string leafTitle)
        {
            // A title element is added when titles are required or text is given; a required title
            // with no text becomes an empty title element.
            bool hasTitle = !StringHelper.IsNullOrEmpty(leafTitle, false);
            if (IsTitleRequired || hasTitle)
            {
                System.Xml.XmlElement titleElement = CreateTitleElement();
                if (hasTitle)
                {
                    XmlText titleText = Handle.CreateTextNode(leafTitle);
                    titleElement.AppendChild(titleText);
                }
                leafElement.AppendChild(titleElement);
            }
        }

        public virtual void SetTypeAttribute(System.Xml.XmlElement leafElement)
        {
            // Writes the type attribute, set to "simple", in the schema's XLink namespace when
            // types are required and attribute names are available; Schema must come from a
            // derived class.
            IAttributeNames attributeNames = GetAttributeNames != null ? GetAttributeNames() : null;
            if (IsTypeRequired && attributeNames != null)
            {
                leafElement.SetAttribute(attributeNames.Type, Schema.XLinkNamespace, "simple");
            }
        }
        #endregion

        #region elneren
        /// <summary>
        /// Opens elneren as IElnerenDocument given leaf element.
        /// </summary>
        public virtual IElnerenElement OpenElnerenElement(ILeafElement xmlElement) => throw new NotImplementedException("OpenElnerenElement should be override in derived classes");
        #endregion
        #region virtual members
        protected virtual XmlDeclaration CreateXmlDeclaration()
        {
            // Declares version 1.0 with UTF-8 encoding and leaves out the standalone flag.
            return Handle.CreateXmlDeclaration("1.0", "UTF-8", null);
        }
        protected virtual IXmlElement GetDefaultSelectElement()
        {
            // SelectElement's starting point for a null folder: the root element, which derived
            // classes may replace.
            return DocumentElement;
        }

        /// <summary>
        /// Adds the selected element to cache if not exists
        /// </summary>
        /// <param name="id"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        protected virtual IXmlElement AddFolder(long id, IXmlElement folder)
        {
            // Returns its argument so callers can store and return the result in one statement.
            _folders2[id] = folder;

            return folder;
        }

        /// <summary>
        /// Selects first element from selected elements
        /// </summary>
        /// <param name="elements"></param>
        /// <returns></returns>
        protected virtual IXmlElement SelectFirstElement(IEnumerable<IXmlElement> elements)
        {
            // Breaks ties among equally scored elements by taking the first; a null sequence gives
            // null.
            return elements?.FirstOrDefault();
        }

        public virtual string GetValueFromNode(string xPath)
        {
            // The XPath is evaluated with the root element as context. A missing root or an
            // unmatched path gives an empty string, while a matched element gives null, because
            // element nodes have no Value; use it for attribute or text nodes.
            var node = this.DocumentElement?.Handle?.SelectSingleNode(xPath);
            if (node != null)
            {
                return node.Value;
            }
            return string.Empty;
        }
        #endregion
    }
}
