/*
 * Imports an exported publication in two stages. ImportNodesFromXml copies the volumes, the DMS
 * document, version and rendition records, and the nested Node tree from the source XML into the
 * StandardDoc working XML. ImportDmsObjects, ImportTemplates, ImportCoverPages, ImportVolumes,
 * ImportTab and CreateDocument then build objects from StandardDoc entries and store them through
 * InsertDb or the DMS objects' Add methods. Four hashtables keyed by StandardDoc keys carry
 * results from one stage to the next, so ImportDmsObjects must run before the template, cover page
 * and document steps, and ImportTemplates and ImportCoverPages must run before ImportVolumes. The
 * loops send status messages and cancellation checks to an attached worker process.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using Unity;
using System;
using System.Collections;
using System.Security;
using System.Text;
using System.Xml;

namespace VELTATIA.TRS.Pub.Framework.Logic
{
    /// <summary>
    /// Abstract class for all server-side logic
    /// </summary>
    public class Ixp3Common : IIxp3Common, IWorkerProcessHelper
    {
        /// <summary>
        /// Gets the service helper.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Cache for ServiceHelper. It stays null until the first read that finds GetServiceHelper
        /// set.
        /// </summary>
        private IServiceHelper _serviceHelper = null;

        /// <summary>
        /// Gets the service helper.
        /// </summary>
        /// <value>
        /// The service helper.
        /// </value>
        public IServiceHelper ServiceHelper
        {
            get
            {
                // If the factory returns null, the cache stays empty and the next read calls the
                // factory again. With no factory injected, the property returns null.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Gets or sets the get DMS rendition.
        /// </summary>
        /// <value>
        /// The get DMS rendition.
        /// </value>
        [Dependency]
        public Func<IDmsRendition> GetDmsRendition { get; set; }

        /// <summary>
        /// Gets or sets the createConnection.
        /// </summary>
        /// <value>
        /// The createConnection
        /// </value>
        [Dependency]
        public Func<string, string, string, string, DateTime, bool, IDmsDocument> CreateDmsDocumentWithParams { get; set; }

        /// <summary>
        /// Gets or sets the dms version.
        /// </summary>
        /// <value>
        /// The dms version.
        /// </value>
        [Dependency]
        public Func<IDmsVersion> CreateDmsVersion { get; set; }

        private IDmsVersion _dmsVersion = null;

        /// <summary>
        /// Gets the dms version.
        /// </summary>
        /// <value>
        /// The dms version.
        /// </value>
        protected IDmsVersion DmsVersionLogic
        {
            get
            {
                // Uses the same lazy pattern as ServiceHelper. The first non-null IDmsVersion from
                // CreateDmsVersion is kept and reused by ImportDmsObjects for every version lookup
                // and creation.
                if (_dmsVersion == null && CreateDmsVersion != null)
                {
                    _dmsVersion = CreateDmsVersion();
                }
                return _dmsVersion;
            }
        }

        /// <summary>
        /// Gets or sets the createvolume.
        /// </summary>
        /// <value>
        /// The createvolume.
        /// </value>
        [Dependency]
        public Func<IVolume> Createvolume { get; set; }

        /// <summary>
        /// Gets or sets the create document service.
        /// </summary>
        /// <value>
        /// The create document service.
        /// </value>
        [Dependency]
        public Func<IDocument> CreateDocumentService { get; set; }

        /// <summary>
        /// Gets or sets the create master page.
        /// </summary>
        /// <value>
        /// The create master page.
        /// </value>
        [Dependency]
        public Func<IMasterPage> CreateMasterPage { get; set; }

        /// <summary>
        /// Gets or sets the create tab template.
        /// </summary>
        /// <value>
        /// The create tab template.
        /// </value>
        [Dependency]
        public Func<ITabTemplate> CreateTabTemplate { get; set; }

        /// <summary>
        /// Gets or sets the create table template.
        /// </summary>
        /// <value>
        /// The create table template.
        /// </value>
        [Dependency]
        public Func<ITableTemplate> CreateTableTemplate { get; set; }

        /// <summary>
        /// Gets or sets the createCoverPage.
        /// </summary>
        /// <value>
        /// The createCoverPage.
        /// </value>
        [Dependency]
        public Func<ICoverPage> CreateCoverPage { get; set; }

        /// <summary>
        /// Gets or sets the create tab.
        /// </summary>
        /// <value>
        /// The create tab.
        /// </value>
        [Dependency]
        public Func<ITab> CreateTab { get; set; }

        /// <summary>
        /// Maps the StandardDoc key of each DmsRendition element to the IDmsRendition that
        /// ImportDmsObjects attached to a version. ImportTemplates, ImportCoverPages,
        /// CreateDocument, CreateDmsRendition, CreateMasterDocument and FilterNode read it. A key
        /// that was never added reads back as null rather than throwing.
        /// </summary>
        private Hashtable _htDmsRenditions = null;

        /// <summary>
        /// Gets or sets the HT DMS renditions.
        /// </summary>
        /// <value>The HT DMS renditions.</value>
        public Hashtable HtDmsRenditions
        {
            get { return _htDmsRenditions; }
            set { _htDmsRenditions = value; }
        }

        /// <summary>
        /// Maps a StandardDoc template key to the master page, tab template or table template
        /// chosen by ImportTemplates. ImportCoverPages, ImportVolumes and ImportTab read it back
        /// with casts to IMasterPage or ITabTemplate.
        /// </summary>
        private Hashtable _htTemplates = null;

        /// <summary>
        /// Gets or sets the HT templates.
        /// </summary>
        /// <value>The HT templates.</value>
        public Hashtable HtTemplates
        {
            get { return _htTemplates; }
            set { _htTemplates = value; }
        }

        /// <summary>
        /// Maps a StandardDoc cover page key to the ICoverPage inserted by ImportCoverPages.
        /// ImportVolumes looks entries up by each volume's coverPageKey.
        /// </summary>
        private Hashtable _htCoverPages = null;

        /// <summary>
        /// Gets or sets the HT cover pages.
        /// </summary>
        /// <value>The HT cover pages.</value>
        public Hashtable HtCoverPages
        {
            get { return _htCoverPages; }
            set { _htCoverPages = value; }
        }

        /// <summary>
        /// Maps a StandardDoc volume key to the IVolume inserted by ImportVolumes. It is filled
        /// with Add, so a repeated key throws.
        /// </summary>
        private Hashtable _htVolumes = null;
        /// <summary>
        /// Gets or sets the HT volumes.
        /// </summary>
        /// <value>
        /// The HT volumes.
        /// </value>
        public Hashtable HtVolumes
        {
            get { return _htVolumes; }
            set { _htVolumes = value; }
        }

        private IStandardDoc _standardDoc = null;

        /// <summary>
        /// Volume key that CreateNodes stamps on each StandardDoc Node. It starts at "-1". Within
        /// this class, CreateVolumes sets it only when the source has no Volume_ID element, and
        /// GetVolumeKey changes it each time it meets a node whose last child is a Volume_ID.
        /// </summary>
        private string _curVolKey = "-1";

        /// <summary>
        /// Set by AttachWorkerProcess and cleared by DetachWorkerProcess. Every status and
        /// cancellation helper checks it for null first, so the class also works with no process
        /// attached.
        /// </summary>
        private IWorkerProcess _workerProcess = null;

        /// <summary>
        /// Source XML with a velvovo-publication root. StandardDoc.XmlDoc is a separate working
        /// document: the node helpers write into it and the Import methods read from it.
        /// </summary>
        private XmlDocument _xmlDoc = null;

        /// <summary>
        /// Decides how a documentKey is resolved. Append, Create,
        /// Create_New_Version_IDs_And_Versions and Update use it directly as a rendition key; any
        /// other value sends it through GetDmsRenditionKey.
        /// </summary>
        private ImportType _importType;

        /// <summary>
        /// Within this class, only FilterNode reads it. DOC skips the document-format checks;
        /// ORIGINAL and PDF apply them.
        /// </summary>
        private DocImportType _docImportType;

        private IPublication _publication;

        /// <summary>
        /// First volume inserted by ImportVolumes.
        /// </summary>
        private IVolume _defaultVolume;


        /// <summary>
        /// Initializes a new instance of the <see cref="Ixp3Common"/> class.
        /// </summary>
        /// <param name="standardDoc">The standard doc.</param>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="publication">The publication.</param>
        /// <param name="importType">Type of the import.</param>
        /// <param name="docImportType">Type of the doc import.</param>
        public Ixp3Common(IStandardDoc standardDoc, XmlDocument xmlDoc, IPublication publication, ImportType importType, DocImportType docImportType)
        {
            _standardDoc = standardDoc;
            _xmlDoc = xmlDoc;
            _importType = importType;
            _docImportType = docImportType;
            _publication = publication;
            // All four tables are created here, so the Import and Create methods can index them
            // and Add to them without null checks.
            HtCoverPages = new Hashtable();
            HtDmsRenditions = new Hashtable();
            HtTemplates = new Hashtable();
            HtVolumes = new Hashtable();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ixp3Common"/> class.
        /// </summary>
        /// <param name="standardDoc">The standard doc.</param>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="publication">The publication.</param>
        public Ixp3Common(IStandardDoc standardDoc, XmlDocument xmlDoc, IPublication publication)
        {
            _standardDoc = standardDoc;
            _xmlDoc = xmlDoc;
            // This overload leaves _docImportType at the enum's zero value.
            // GetDocumentTypeImportType or the DocImportType setter can set it later.
            _importType = ImportType.Append;
            _publication = publication;
            HtCoverPages = new Hashtable();
            HtDmsRenditions = new Hashtable();
            HtTemplates = new Hashtable();
            HtVolumes = new Hashtable();
        }

        /// <summary>
        /// Gets or sets the current volume key.
        /// </summary>
        /// <value>The current volume key.</value>
        public string CurVolKey
        {
            get { return _curVolKey; }
            set { _curVolKey = value; }
        }

        /// <summary>
        /// Gets or sets the standard doc.
        /// </summary>
        /// <value>The standard doc.</value>
        public IStandardDoc StandardDoc
        {
            get { return _standardDoc; }
            set { _standardDoc = value; }
        }

        /// <summary>
        /// Gets or sets the XML doc.
        /// </summary>
        /// <value>The XML doc.</value>
        public XmlDocument XmlDoc
        {
            get { return _xmlDoc; }
            set { _xmlDoc = value; }
        }

        /// <summary>
        /// Gets or sets the import type.
        /// </summary>
        /// <value>The import type.</value>
        public ImportType ImportType
        {
            get { return _importType; }
            set { _importType = value; }
        }

        /// <summary>
        /// Gets or sets the type of the doc import.
        /// </summary>
        /// <value>The type of the doc import.</value>
        public DocImportType DocImportType
        {
            get { return _docImportType; }
            set { _docImportType = value; }
        }

        /// <summary>
        /// Gets or sets the publication.
        /// </summary>
        /// <value>The publication.</value>
        public IPublication Publication
        {
            get { return _publication; }
            set { _publication = value; }
        }


        /// <summary>
        /// Imports the nodes from XML.
        /// </summary>
        public void ImportNodesFromXml()
        {
            // Volumes go into StandardDoc first. GetVolumeKey, called for each node during
            // CreateNodes, looks volume keys up by name and needs them to exist already.
            CreateVolumes();
            // Only DmsDocument elements directly under /velvovo-publication/Documents are read.
            // Each one adds a document, with its versions and renditions, to StandardDoc.
            XmlNodeList dmsDocumentList = XmlDoc.SelectNodes("/velvovo-publication/Documents/DmsDocument");
            foreach (XmlNode nodeDmsDocument in dmsDocumentList)
            {
                // A DmsDocument that throws, for example because a required attribute is missing,
                // is skipped and the loop moves on to the next one. Anything it had already added
                // to StandardDoc stays there.
                try
                {
                    CreateDmsDocument(nodeDmsDocument);
                }
                catch
                {
                    //Since this is currently in the Windows Publisher and not Logic, it doesn't have full access to the
                    //ErrorLogicManager.  The only way to see these errors would be through Eventviewer or a debugger.
                }

                // The cancellation check sits outside the try, so whatever CheckCancellationFlag
                // raises is not swallowed by the empty catch.
                HandleProcessCancellation();
            }

            // Without a RootNode element the node tree is left unchanged. With one, its Node
            // children become Node children of StandardDoc.NodesNode.
            XmlNode topNode = XmlDoc.SelectSingleNode("/velvovo-publication/RootNode");
            if (topNode != null)
            {
                CreateNodes(topNode, this.StandardDoc.NodesNode);
            }

        }

        /// <summary>
        /// Creates the DMS document.
        /// </summary>
        /// <param name="xmlNode">The XML node.</param>
        /// <returns></returns>
        private string CreateDmsDocument(XmlNode xmlNode)
        {
            //Break the DmsDocument node into attributes present in DB
            string dmsType = xmlNode.Attributes["Dms"].Value;
            // Dms, Volume, InitialId, ReferencePath and CreationDate are required. If one is
            // missing, the indexer returns null and .Value throws before anything is written; the
            // caller's catch absorbs the exception.
            string volume = xmlNode.Attributes["Volume"].Value;
            string initialId = xmlNode.Attributes["InitialId"].Value;
            string referencePath = xmlNode.Attributes["ReferencePath"].Value;
            string creationDate = xmlNode.Attributes["CreationDate"].Value;

            // The DMS manager decides, per DMS type, whether paths are rewritten. If it agrees and
            // the volume starts with a drive letter, the drive is replaced by the local host's UNC
            // root. Then, for a reference path whose first ']' comes after its first character,
            // everything up to one character past the bracket is dropped. Example: on host HOST,
            // volume D:\Vol becomes \\HOST\Vol, and reference path "[Root] a\b.doc" becomes
            // "a\b.doc".
            bool cleanSlashProblems = GetServiceHelper().DmsManager.AdjustReferencePathOnDmsDriver(dmsType);

            //If the volume is on the local machine, and it is an xp3's machine fix the pathname to have the local host name
            if (volume.IndexOf(":") == 1 && cleanSlashProblems)
            {
                // IndexOf(":") == 1 means the second character is a colon, so the first two
                // characters form the drive, such as "D:". Replace swaps every occurrence of it in
                // both strings, not only the leading one.
                string localDrive = volume.Substring(0, 2);
                string UNCentry = @"\\" + System.Net.Dns.GetHostName();

                //Switch volume and reference path to work on the local machine.
                volume = volume.Replace(localDrive, UNCentry);
                referencePath = referencePath.Replace(localDrive, UNCentry);
            }

            //Strip off folder root for LiveServer
            if (referencePath.IndexOf("]") > 0) referencePath = referencePath.Substring(referencePath.IndexOf("]") + 2);

            //Add Document Node
            string dmsDocumentKey = this.StandardDoc.CreateDmsDocument(dmsType, volume, initialId, referencePath, creationDate);

            //Add Version Node

            XmlNodeList dmsVersionList = xmlNode.SelectNodes("DmsVersions/DmsVersion");

            // An exception from this point on leaves the document, and any versions or renditions
            // already created, in StandardDoc, because the caller only catches and continues.
            foreach (XmlNode nodeDmsVersion in dmsVersionList)
            {
                // VersionId and VersionLabel are required. UpdatedDate may be absent and is then
                // passed as an empty string.
                string versionId = nodeDmsVersion.Attributes["VersionId"].Value;
                string versionLabel = nodeDmsVersion.Attributes["VersionLabel"].Value;
                string updatedDate = string.Empty;
                if (nodeDmsVersion.Attributes["UpdatedDate"] != null)
                    updatedDate = nodeDmsVersion.Attributes["UpdatedDate"].Value;
                // Each version is created with the document key that StandardDoc returned, and
                // each rendition below with its version's key. ImportDmsObjects later finds
                // versions and renditions by their DmsDocumentKey and DmsVersionKey attributes.
                string dmsVersionKey = this.StandardDoc.CreateDmsVersion(dmsDocumentKey, versionId, versionLabel, updatedDate);

                //Add Rendition Node
                XmlNodeList dmsRenditionList = nodeDmsVersion.SelectNodes("DmsRenditions/DmsRendition");

                foreach (XmlNode nodeDmsRendition in dmsRenditionList)
                {
                    // All four rendition attributes are required and are passed on as strings.
                    // ImportDmsObjects converts PageCount and IsPrimaryRendition later.
                    string contentType = nodeDmsRendition.Attributes["ContentType"].Value;
                    string pageCount = nodeDmsRendition.Attributes["PageCount"].Value;
                    string isPrimaryRendition = nodeDmsRendition.Attributes["IsPrimaryRendition"].Value;
                    string id = nodeDmsRendition.Attributes["id"].Value;

                    string dmsRenditionKey = this.StandardDoc.CreateDmsRendition(dmsVersionKey, contentType, pageCount, isPrimaryRendition, id);
                }
            }

            return dmsDocumentKey;
        }

        /// <summary>
        /// Imports the DMS objects.
        /// </summary>
        public void ImportDmsObjects()
        {

            // Used for both the creation-date and the updated-date parsing below. The catches
            // there handle only FormatException; any other exception from a conversion leaves the
            // method.
            ConvertHelper convert = new ConvertHelper();
            XmlNodeList dmsDocumentList;
            // With no source document, the DmsDocument elements are looked for under the same path
            // in StandardDoc's own XML. Each one found is passed to CreateDmsDocument first, with
            // failures skipped as in ImportNodesFromXml.
            if (XmlDoc == null)
            {
                dmsDocumentList = this.StandardDoc.XmlDoc.SelectNodes("/velvovo-publication/Documents/DmsDocument");
            }
            else
            {
                dmsDocumentList = XmlDoc.SelectNodes("/velvovo-publication/Documents/DmsDocument");
            }

            foreach (XmlNode nodeDmsDocument in dmsDocumentList)
            {
                try
                {
                    CreateDmsDocument(nodeDmsDocument);
                }
                catch
                {
                    //Since this is currently in the Windows Publisher and not Logic, it doesn't have full access to the
                    //ErrorLogicManager.  The only way to see these errors would be through Eventviewer or a debugger.
                }

                HandleProcessCancellation();
            }

            // StandardDoc's working XML must contain /Publication/DmsDocuments. Its ChildNodes are
            // used without a null check, so a missing element ends the import with an exception.
            XmlNode dmsDocumentsNode = StandardDoc.XmlDoc.SelectSingleNode("/Publication/DmsDocuments");
            int rowsDone = 0;
            // One flag covers the whole run, so the foreign-date warning is posted at most once,
            // whether the bad value is a creation date or a version's updated date.
            bool fBADDATE = false;
            foreach (XmlNode dmsDoc in dmsDocumentsNode.ChildNodes)
            {
                DateTime cDate;
                // Every DmsDocuments child must have a CreationDate attribute. An empty value
                // means the current time. An unparsable value also falls back to the current time,
                // after the one-time warning.
                if (dmsDoc.Attributes["CreationDate"].Value != "")
                {
                    try
                    {
                        cDate = convert.ToDateTime(dmsDoc.Attributes["CreationDate"].Value);
                    }
                    catch (FormatException)
                    {
                        if (!fBADDATE)
                        {
                            _workerProcess?.SetStatusMessage("Since this ixp3 was created in another ClientRegion, the document will be added to the database using the current time, but will keep the actual document's timestamp intact.", MessageSeverity.Warning);
                            fBADDATE = true;
                        }
                        cDate = DateTime.Now;
                    }

                }
                else
                {
                    cDate = DateTime.Now;
                }
                IDmsDocument dms = null;
                try
                {
                    dms = CreateDmsDocumentWithParams(dmsDoc.Attributes["Dms"].Value,
                                                 dmsDoc.Attributes["Volume"].Value,
                                                 dmsDoc.Attributes["InitialId"].Value,
                                                 dmsDoc.Attributes["ReferencePath"].Value,
                                                 cDate, false);
                }
                catch
                {
                    // If the factory throws for any reason, it is called once more with InitialId
                    // and ReferencePath passed through SecurityElement.Escape, which replaces <,
                    // >, &, the double quote and the apostrophe with XML entities. A failure on
                    // this second call is not caught and stops the import.
                    string sxml = dmsDoc.Attributes["InitialId"].Value;
                    string xml = SecurityElement.Escape(sxml);
                    string sxml2 = dmsDoc.Attributes["ReferencePath"].Value;
                    string xml2 = SecurityElement.Escape(sxml2);

                    dms = CreateDmsDocumentWithParams(dmsDoc.Attributes["Dms"].Value,
                                                 dmsDoc.Attributes["Volume"].Value,
                                                 xml,
                                                 xml2,
                                                 cDate, false);
                }

                //Cycle through all of the DmsDocument Nodes to find the
                string dmsDocumentKey = dmsDoc.Attributes["key"].Value;
                StringBuilder sbDocumentKey = new StringBuilder("//*[@");
                sbDocumentKey.Append("DmsDocumentKey".ToString());
                sbDocumentKey.Append("='");
                sbDocumentKey.Append(dmsDocumentKey.ToString());
                sbDocumentKey.Append("']");
                // If the factory returned null, the versions and the fallback version below are
                // skipped. The cancellation check still runs for this row.
                if (dms != null)
                {
                    foreach (XmlNode dmsVersion in _standardDoc.DmsVersionsNode.SelectNodes(sbDocumentKey.ToString()))
                    {
                        // An existing version with the same label on this DMS document is reused
                        // as it is. Only when none exists is a new one built from the StandardDoc
                        // attributes and added.
                        IDmsVersion version =
                            DmsVersionLogic.GetByDocumentWithLabel(dms.ID, dmsVersion.Attributes["VersionLabel"].Value);
                        if (version == null)
                        {
                            version = DmsVersionLogic.CreateDmsVersion();
                            version.DmsDocumentKey = dms.ID;
                            // VersionId and UpdatedDate must exist as attributes. An empty value
                            // for either leaves that property of the new version unset.
                            if (dmsVersion.Attributes["VersionId"].Value != "")
                                version.VersionId = dmsVersion.Attributes["VersionId"].Value;
                            version.VersionLabel = dmsVersion.Attributes["VersionLabel"].Value;
                            if (dmsVersion.Attributes["UpdatedDate"].Value != "")
                            {
                                try
                                {
                                    // A parsable UpdatedDate is wrapped in NullableDateTime and
                                    // its Value is assigned. A FormatException gives the current
                                    // time instead, after the shared one-time warning.
                                    NullableDateTime uDate = new NullableDateTime(convert.ToDateTime(dmsVersion.Attributes["UpdatedDate"].Value));
                                    version.UpdatedDate = uDate.Value;
                                }
                                catch (FormatException)
                                {
                                    if (!fBADDATE)
                                    {
                                        _workerProcess?.SetStatusMessage("Since this ixp3 was created in another ClientRegion, the document will be added to the database using the current time, but will keep the actual document's timestamp intact.", MessageSeverity.Warning);
                                        fBADDATE = true;
                                    }
                                    NullableDateTime uDate = new NullableDateTime(DateTime.Now);
                                    version.UpdatedDate = uDate.Value;
                                }
                            }
                            // The version returned by AddVersion replaces the local one, so the
                            // renditions below use the returned instance and its ID.
                            version = dms.AddVersion(version);
                        }

                        //Cycle through all of the DmsRendition Nodes to find the 
                        string dmsVersionKey = dmsVersion.Attributes["key"].Value;
                        // Same whole-document XPath pattern, this time matching DmsVersionKey
                        // against the StandardDoc version key.
                        sbDocumentKey = new StringBuilder("//*[@");
                        sbDocumentKey.Append("DmsVersionKey".ToString());
                        sbDocumentKey.Append("='");
                        sbDocumentKey.Append(dmsVersionKey.ToString());
                        sbDocumentKey.Append("']");

                        foreach (XmlNode dmsRendition in _standardDoc.DmsRenditionsNode.SelectNodes(sbDocumentKey.ToString()))
                        {
                            // Each StandardDoc rendition becomes a new IDmsRendition on the
                            // version. IsPrimaryRendition goes through Convert.ToBoolean, so it
                            // must read True or False in any case, and PageCount goes through
                            // Convert.ToInt32. A value that fails either conversion is not caught
                            // and stops the import.
                            IDmsRendition rend = GetDmsRendition();
                            rend.InitializeDmsRendition(dmsRendition.Attributes["ContentType"].Value,
                                                        version.ID,
                                                        Convert.ToBoolean(
                                                                dmsRendition.Attributes["IsPrimaryRendition"].Value),
                                                        Convert.ToInt32(dmsRendition.Attributes["PageCount"].Value));
                            // As with AddVersion, the instance returned by AddRendition is the one
                            // stored in the table.
                            rend = version.AddRendition(rend);
                            // The table is keyed by the StandardDoc rendition key. If the same key
                            // comes up again, the first rendition stays in the table; later ones
                            // are only added to their versions.
                            if (!_htDmsRenditions.ContainsKey(dmsRendition.Attributes["key"].Value))
                            {
                                _htDmsRenditions.Add(dmsRendition.Attributes["key"].Value, rend);
                            }
                        }
                    }
                    // If the DMS document still has no version, for example because StandardDoc
                    // lists none for it, a collection is created and one version built from the
                    // document's retrieved DMS file is added. Nothing from this branch goes into
                    // _htDmsRenditions.
                    if (dms.DmsVersions == null || dms.DmsVersions.Count == 0)
                    {
                        dms.DmsVersions = new DmsVersionCollection();
                        IDmsVersion version = DmsVersionLogic.CreateDmsVersionWithDmsFile(dms.RetrieveDmsFile(), dms.ID, true);
                        ((DmsVersionCollection)dms.DmsVersions).Add(version);
                    }
                }

                rowsDone++;
                // Cancellation is checked once per DmsDocuments child, after its versions and
                // renditions are done.
                HandleProcessCancellation();

            }
        }

        /// <summary>
        /// Creates the nodes.
        /// </summary>
        /// <param name="XmlNode">The XML node.</param>
        /// <param name="standardNode">The standard node.</param>
        private void CreateNodes(XmlNode XmlNode, XmlNode standardNode)
        {
            // Walks the source tree depth first. Each element child named Node becomes a new Node
            // element in StandardDoc: it is typed by its type attribute, given nodeNumber, title
            // and volumeKey, appended under standardNode, and then used as the parent for its own
            // children. Non-element nodes and elements with other names, such as Volume_ID, are
            // skipped.
            foreach (XmlNode n in XmlNode.ChildNodes)
            {
                if (n.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                // The element is created before the name check, but it is appended only when the
                // source element is named Node.
                XmlNode nNode = this.StandardDoc.XmlDoc.CreateNode(XmlNodeType.Element, "Node", "");
                if (string.Compare(n.Name, "Node") == 0)
                {
                    if (n.Attributes["type"] != null)
                    {
                        // Only the seven listed type values add a type attribute and type-specific
                        // attributes. A Node with any other type, or none, is still appended, with
                        // only nodeNumber, title and volumeKey.
                        switch (n.Attributes["type"].Value)
                        {
                            case "Outline":
                                CreateOutlineNode(n, nNode);
                                break;
                            case "Document":
                                CreateDocumentNode(n, nNode);
                                break;
                            case "NodeCoverPage":
                                CreateNodeCover(n, nNode);
                                break;
                            case "Table":
                                CreateTableNode(n, nNode);
                                break;
                            case "Tab":
                                CreateTabNode(n, nNode);
                                break;
                            case "Slipsheet":
                                CreateSlipNode(n, nNode);
                                break;
                            case "Placeholder":
                                CreatePlaceholderNode(n, nNode);
                                break;
                        }
                    }
                }
                else
                {
                    continue;
                }

                string nodeNumber = string.Empty;
                // node-number and name are stored as nodeNumber and title. Either one is left out
                // when absent from the source.
                if (n.Attributes["node-number"] != null)
                {
                    this.StandardDoc.CreateAttribute(nNode, "nodeNumber", n.Attributes["node-number"].Value);
                }

                if (n.Attributes["name"] != null)
                {
                    this.StandardDoc.CreateAttribute(nNode, "title", n.Attributes["name"].Value);
                }

                // Every appended Node gets a volumeKey. CurVolKey carries over in walk order, so a
                // node without its own Volume_ID takes the key last set anywhere earlier in the
                // walk. That key can come from a previous sibling's subtree rather than from the
                // node's parent.
                this.StandardDoc.CreateAttribute(nNode, "volumeKey", this.GetVolumeKey(n));


                // The node is appended before the recursion, so its children are added under it in
                // source order.
                standardNode.AppendChild(nNode);

                // Cancellation is checked after each Node's whole subtree.
                CreateNodes(n, nNode);
                HandleProcessCancellation();
            }
        }

        /// <summary>
        /// Copies Outline attributes without checking their values. When missing, omitFromTable,
        /// isSplit, bookmarkOptions, isScale and bookmarkType default to false, false, 0, inherited
        /// and inheritfrompublication. Unlike Document nodes, startPage and endPage are copied only
        /// if present and never get defaults.
        /// </summary>
        private void CreateOutlineNode(XmlNode XmlNode, XmlNode standardNode)
        {
            this.StandardDoc.CreateAttribute(standardNode, "type", "Outline");

            if (XmlNode.Attributes["id"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "id", XmlNode.Attributes["id"].Value.ToString());
            }

            if (XmlNode.Attributes["omitFromTable"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", XmlNode.Attributes["omitFromTable"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", "false");
            }

            if (XmlNode.Attributes["shortTitle"] != null)
            {
                string shortTitle = XmlNode.Attributes["shortTitle"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "shortTitle", shortTitle);
            }

            if (XmlNode.Attributes["outputMapping"] != null)
            {
                string outputMapping = XmlNode.Attributes["outputMapping"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "outputMapping", outputMapping);
            }

            if (XmlNode.Attributes["startPage"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "startPage", XmlNode.Attributes["startPage"].Value);
            }

            if (XmlNode.Attributes["endPage"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "endPage", XmlNode.Attributes["endPage"].Value);
            }

            if (XmlNode.Attributes["isSplit"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "isSplit", XmlNode.Attributes["isSplit"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "isSplit", "false");
            }

            if (XmlNode.Attributes["bookmarkOptions"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkOptions", XmlNode.Attributes["bookmarkOptions"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkOptions", "0");
            }

            if (XmlNode.Attributes["masterId"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterId", XmlNode.Attributes["masterId"].Value);
            }

            if (XmlNode.Attributes["masterName"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterName", XmlNode.Attributes["masterName"].Value);
            }

            // dmsRenditionKey is stored under the name documentKey, which CreateDocument,
            // CreateDmsRendition and FilterNode read later. masterDmsRenditionKey keeps its name
            // for CreateMasterDocument.
            if (XmlNode.Attributes["dmsRenditionKey"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "documentKey", XmlNode.Attributes["dmsRenditionKey"].Value);
            }

            if (XmlNode.Attributes["masterDmsRenditionKey"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterDmsRenditionKey", XmlNode.Attributes["masterDmsRenditionKey"].Value);
            }

            if (XmlNode.Attributes["mergeTarget"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "mergeTarget", XmlNode.Attributes["mergeTarget"].Value);
            }

            if (XmlNode.Attributes["isScale"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "isScale", XmlNode.Attributes["isScale"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "isScale", "inherited");
            }

            if (XmlNode.Attributes["bookmarkType"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkType", XmlNode.Attributes["bookmarkType"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkType", "inheritfrompublication");
            }

            if (XmlNode.Attributes["outputPDFVersion"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "outputPDFVersion", XmlNode.Attributes["outputPDFVersion"].Value);
            }
        }

        /// <summary>
        /// Document nodes share the Outline defaults for omitFromTable, isScale, bookmarkType and
        /// bookmarkOptions. They also normalise the page range and always write outputPDFVersion,
        /// empty when the source has none.
        /// </summary>
        private void CreateDocumentNode(XmlNode XmlNode, XmlNode standardNode)
        {
            this.StandardDoc.CreateAttribute(standardNode, "type", "Document");

            if (XmlNode.Attributes["id"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "id", XmlNode.Attributes["id"].Value.ToString());
            }

            if (XmlNode.Attributes["omitFromTable"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", XmlNode.Attributes["omitFromTable"].Value);

            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", "false");
            }

            if (XmlNode.Attributes["shortTitle"] != null)
            {
                string shortTitle = XmlNode.Attributes["shortTitle"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "shortTitle", shortTitle);
            }

            if (XmlNode.Attributes["outputMapping"] != null)
            {
                string outputMapping = XmlNode.Attributes["outputMapping"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "outputMapping", outputMapping);
            }

            if (XmlNode.Attributes["isScale"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "isScale", XmlNode.Attributes["isScale"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "isScale", "inherited");
            }

            if (XmlNode.Attributes["bookmarkType"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkType", XmlNode.Attributes["bookmarkType"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkType", "inheritfrompublication");
            }

            // isSplit counts as true only when it reads true, in any case. A split node keeps its
            // startPage and endPage, with -1 for a missing one; CreateDocument later replaces -1
            // with 1 or the PDF page count. Example: a split node with startPage 3 and no endPage,
            // on a 12-page PDF, ends up covering pages 3 to 12.
            if (XmlNode.Attributes["isSplit"] != null && XmlNode.Attributes["isSplit"].Value.ToLower() == "true")
            {
                this.StandardDoc.CreateAttribute(standardNode, "isSplit", "true");

                if (XmlNode.Attributes["startPage"] != null)
                {
                    this.StandardDoc.CreateAttribute(standardNode, "startPage", XmlNode.Attributes["startPage"].Value);
                }
                else
                {
                    this.StandardDoc.CreateAttribute(standardNode, "startPage", "-1");
                }

                if (XmlNode.Attributes["endPage"] != null)
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", XmlNode.Attributes["endPage"].Value);
                }
                else
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", "-1");
                }
            }
            else
            {
                // A node that is not split covers the whole file: pages 1 to page-count, or 1 to 1
                // if page-count is missing.
                this.StandardDoc.CreateAttribute(standardNode, "isSplit", "false");
                this.StandardDoc.CreateAttribute(standardNode, "startPage", "1");

                if (XmlNode.Attributes["page-count"] != null)
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", XmlNode.Attributes["page-count"].Value);
                }
                else
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", "1");
                }
            }

            if (XmlNode.Attributes["bookmarkOptions"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkOptions", XmlNode.Attributes["bookmarkOptions"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkOptions", "0");
            }

            if (XmlNode.Attributes["masterId"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterId", XmlNode.Attributes["masterId"].Value);
            }

            if (XmlNode.Attributes["masterName"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterName", XmlNode.Attributes["masterName"].Value);
            }

            if (XmlNode.Attributes["dmsRenditionKey"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "documentKey", XmlNode.Attributes["dmsRenditionKey"].Value);
            }

            if (XmlNode.Attributes["masterDmsRenditionKey"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterDmsRenditionKey", XmlNode.Attributes["masterDmsRenditionKey"].Value);
            }

            if (XmlNode.Attributes["mergeTarget"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "mergeTarget", XmlNode.Attributes["mergeTarget"].Value);
            }

            if (XmlNode.Attributes["outputPDFVersion"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "outputPDFVersion", XmlNode.Attributes["outputPDFVersion"].Value);
            }
            else
            {
                // The empty value still passes CreateDocument's presence check, so CreateDocument
                // assigns an empty string to OutputPDFVersion.
                this.StandardDoc.CreateAttribute(standardNode, "outputPDFVersion", "");
            }
        }

        /// <summary>
        /// Node cover pages follow the same page-range rules as Document nodes but get no
        /// outputPDFVersion or mergeTarget. countAsPage is written only when the source has
        /// count-as-page.
        /// </summary>
        private void CreateNodeCover(XmlNode XmlNode, XmlNode standardNode)
        {
            this.StandardDoc.CreateAttribute(standardNode, "type", "NodeCoverPage");
            if (XmlNode.Attributes["id"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "id", XmlNode.Attributes["id"].Value.ToString());
            }

            if (XmlNode.Attributes["omitFromTable"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", XmlNode.Attributes["omitFromTable"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", "false");
            }

            if (XmlNode.Attributes["count-as-page"] != null)
            {
                // If writing the source value throws, countAsPage is written as true instead.
                try
                {
                    this.StandardDoc.CreateAttribute(standardNode, "countAsPage", XmlNode.Attributes["count-as-page"].Value);
                }
                catch
                {
                    this.StandardDoc.CreateAttribute(standardNode, "countAsPage", "true");
                }
            }

            if (XmlNode.Attributes["shortTitle"] != null)
            {
                string shortTitle = XmlNode.Attributes["shortTitle"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "shortTitle", shortTitle);
            }

            if (XmlNode.Attributes["outputMapping"] != null)
            {
                string outputMapping = XmlNode.Attributes["outputMapping"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "outputMapping", outputMapping);
            }

            if (XmlNode.Attributes["isScale"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "isScale", XmlNode.Attributes["isScale"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "isScale", "inherited");
            }

            if (XmlNode.Attributes["bookmarkType"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkType", XmlNode.Attributes["bookmarkType"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkType", "inheritfrompublication");
            }

            if (XmlNode.Attributes["isSplit"] != null && XmlNode.Attributes["isSplit"].Value.ToLower() == "true")
            {
                this.StandardDoc.CreateAttribute(standardNode, "isSplit", "true");

                if (XmlNode.Attributes["startPage"] != null)
                {
                    this.StandardDoc.CreateAttribute(standardNode, "startPage", XmlNode.Attributes["startPage"].Value);
                }
                else
                {
                    this.StandardDoc.CreateAttribute(standardNode, "startPage", "-1");
                }

                if (XmlNode.Attributes["endPage"] != null)
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", XmlNode.Attributes["endPage"].Value);
                }
                else
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", "-1");
                }
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "isSplit", "false");
                this.StandardDoc.CreateAttribute(standardNode, "startPage", "1");

                if (XmlNode.Attributes["page-count"] != null)
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", XmlNode.Attributes["page-count"].Value);
                }
                else
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", "1");
                }
            }

            if (XmlNode.Attributes["bookmarkOptions"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkOptions", XmlNode.Attributes["bookmarkOptions"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "bookmarkOptions", "0");
            }

            if (XmlNode.Attributes["masterId"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterId", XmlNode.Attributes["masterId"].Value);
            }

            if (XmlNode.Attributes["masterName"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterName", XmlNode.Attributes["masterName"].Value);
            }

            if (XmlNode.Attributes["dmsRenditionKey"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "documentKey", XmlNode.Attributes["dmsRenditionKey"].Value);
            }

            if (XmlNode.Attributes["masterDmsRenditionKey"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterDmsRenditionKey", XmlNode.Attributes["masterDmsRenditionKey"].Value);
            }
        }

        /// <summary>
        /// Placeholder nodes get the type, id, the omitFromTable default, the titles, a
        /// Document-style page range and the master and rendition keys. They get none of isScale,
        /// bookmarkType, bookmarkOptions, mergeTarget or outputPDFVersion.
        /// </summary>
        private void CreatePlaceholderNode(XmlNode XmlNode, XmlNode standardNode)
        {
            this.StandardDoc.CreateAttribute(standardNode, "type", "Placeholder");
            if (XmlNode.Attributes["id"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "id", XmlNode.Attributes["id"].Value.ToString());
            }

            if (XmlNode.Attributes["omitFromTable"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", XmlNode.Attributes["omitFromTable"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", "false");
            }

            if (XmlNode.Attributes["shortTitle"] != null)
            {
                string shortTitle = XmlNode.Attributes["shortTitle"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "shortTitle", shortTitle);
            }

            if (XmlNode.Attributes["outputMapping"] != null)
            {
                string outputMapping = XmlNode.Attributes["outputMapping"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "outputMapping", outputMapping);
            }

            if (XmlNode.Attributes["isSplit"] != null && XmlNode.Attributes["isSplit"].Value.ToLower() == "true")
            {
                this.StandardDoc.CreateAttribute(standardNode, "isSplit", "true");

                if (XmlNode.Attributes["startPage"] != null)
                {
                    this.StandardDoc.CreateAttribute(standardNode, "startPage", XmlNode.Attributes["startPage"].Value);
                }
                else
                {
                    this.StandardDoc.CreateAttribute(standardNode, "startPage", "-1");
                }

                if (XmlNode.Attributes["endPage"] != null)
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", XmlNode.Attributes["endPage"].Value);
                }
                else
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", "-1");
                }
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "isSplit", "false");
                this.StandardDoc.CreateAttribute(standardNode, "startPage", "1");

                if (XmlNode.Attributes["page-count"] != null)
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", XmlNode.Attributes["page-count"].Value);
                }
                else
                {
                    this.StandardDoc.CreateAttribute(standardNode, "endPage", "1");
                }
            }

            if (XmlNode.Attributes["masterId"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterId", XmlNode.Attributes["masterId"].Value);
            }

            if (XmlNode.Attributes["masterName"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterName", XmlNode.Attributes["masterName"].Value);
            }

            if (XmlNode.Attributes["dmsRenditionKey"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "documentKey", XmlNode.Attributes["dmsRenditionKey"].Value);
            }

            if (XmlNode.Attributes["masterDmsRenditionKey"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "masterDmsRenditionKey", XmlNode.Attributes["masterDmsRenditionKey"].Value);
            }
        }

        /// <summary>
        /// Slipsheets carry only a sheet colour, White when slip-color is absent, plus shortTitle
        /// and outputMapping.
        /// </summary>
        private void CreateSlipNode(XmlNode XmlNode, XmlNode standardNode)
        {
            string sheetColor = "White";
            if (XmlNode.Attributes["slip-color"] != null)
            {
                sheetColor = XmlNode.Attributes["slip-color"].Value;
            }

            // Stored as Slip, not Slipsheet. FilterNode matches this name when it drops slipsheets
            // from plain PDF output.
            this.StandardDoc.CreateAttribute(standardNode, "type", "Slip");
            this.StandardDoc.CreateAttribute(standardNode, "sheetColor", sheetColor);

            if (XmlNode.Attributes["shortTitle"] != null)
            {
                string shortTitle = XmlNode.Attributes["shortTitle"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "shortTitle", shortTitle);
            }

            if (XmlNode.Attributes["outputMapping"] != null)
            {
                string outputMapping = XmlNode.Attributes["outputMapping"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "outputMapping", outputMapping);
            }
        }

        /// <summary>
        /// Besides their type, Tab nodes keep only shortTitle and outputMapping.
        /// </summary>
        private void CreateTabNode(XmlNode XmlNode, XmlNode standardNode)
        {
            this.StandardDoc.CreateAttribute(standardNode, "type", "Tab");

            if (XmlNode.Attributes["shortTitle"] != null)
            {
                string shortTitle = XmlNode.Attributes["shortTitle"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "shortTitle", shortTitle);
            }

            if (XmlNode.Attributes["outputMapping"] != null)
            {
                string outputMapping = XmlNode.Attributes["outputMapping"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "outputMapping", outputMapping);
            }
        }

        /// <summary>
        /// Each table-* attribute is copied under its hyphenated source name, only when present.
        /// omitFromTable defaults to false.
        /// </summary>
        private void CreateTableNode(XmlNode XmlNode, XmlNode standardNode)
        {
            this.StandardDoc.CreateAttribute(standardNode, "type", "Table");
            if (XmlNode.Attributes["id"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "id", XmlNode.Attributes["id"].Value.ToString());
            }

            if (XmlNode.Attributes["table-type"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "table-type", XmlNode.Attributes["table-type"].Value.ToString());
            }

            if (XmlNode.Attributes["table-content-type"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "table-content-type", XmlNode.Attributes["table-content-type"].Value.ToString());
            }

            if (XmlNode.Attributes["table-levels"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "table-levels", XmlNode.Attributes["table-levels"].Value.ToString());
            }

            if (XmlNode.Attributes["table-levels"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "table-levels", XmlNode.Attributes["table-levels"].Value.ToString());
            }

            if (XmlNode.Attributes["table-goto-levels"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "table-goto-levels", XmlNode.Attributes["table-goto-levels"].Value.ToString());
            }

            if (XmlNode.Attributes["table-match-rules"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "table-match-rules", XmlNode.Attributes["table-match-rules"].Value.ToString());
            }

            if (XmlNode.Attributes["table-reference-object-key"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "table-reference-object-key", XmlNode.Attributes["table-reference-object-key"].Value.ToString());
            }

            if (XmlNode.Attributes["shortTitle"] != null)
            {
                string shortTitle = XmlNode.Attributes["shortTitle"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "shortTitle", shortTitle);
            }

            if (XmlNode.Attributes["outputMapping"] != null)
            {
                string outputMapping = XmlNode.Attributes["outputMapping"].Value;
                this.StandardDoc.CreateAttribute(standardNode, "outputMapping", outputMapping);
            }

            if (XmlNode.Attributes["omitFromTable"] != null)
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", XmlNode.Attributes["omitFromTable"].Value);
            }
            else
            {
                this.StandardDoc.CreateAttribute(standardNode, "omitFromTable", "false");
            }
        }

        /// <summary>
        /// Returns the volume key for a source Node by checking only its last child node. If that
        /// child is a Volume_ID element, its Name is resolved through StandardDoc.GetVolumeKey and
        /// becomes the new CurVolKey; otherwise the current key is returned unchanged. A trailing
        /// text or comment node after the Volume_ID therefore hides it.
        /// </summary>
        private string GetVolumeKey(XmlNode XmlNode)
        {
            if (XmlNode.ChildNodes.Count == 0)
                return CurVolKey;

            XmlNode lastChild = XmlNode.ChildNodes[XmlNode.ChildNodes.Count - 1];
            if (lastChild.Name != "Volume_ID")
                return CurVolKey;

            // The Volume_ID must have a Name attribute. The key found here also becomes the
            // default for every node visited after this one.
            CurVolKey = this.StandardDoc.GetVolumeKey(lastChild.Attributes["Name"].Value);
            return CurVolKey;
        }


        /// <summary>
        /// Creates the volumes.
        /// </summary>
        private void CreateVolumes()
        {
            // //Volume_ID matches Volume_ID elements at any depth of the source.
            XmlNodeList volList = _xmlDoc.SelectNodes("//Volume_ID");

            string volKey;
            string volName = "Volume-1";
            string isLocked = "false";
            string coverPageKey = "-1";
            string masterPageKey = "-1";
            string outputLocation = "-1";

            // With no Volume_ID anywhere, one volume named Volume-1 is created, and its key
            // becomes the current key for all nodes. The "-1" strings are passed as the cover
            // page, master page and output location keys, and isLocked is passed as false.
            if (volList.Count == 0)
            {
                _curVolKey = this.StandardDoc.CreateVolume(volName, isLocked, coverPageKey, masterPageKey, outputLocation);
            }
            else
            {
                // Otherwise, CreateVolume is called once per Volume_ID element, in document order.
                // CurVolKey stays "-1" until GetVolumeKey meets the first node whose last child is
                // a Volume_ID, so nodes before that point get "-1".
                foreach (XmlNode volNode in volList)
                {
                    volName = volNode.Attributes["Name"].Value;
                    volKey = this.StandardDoc.CreateVolume(volName, isLocked, coverPageKey, masterPageKey, outputLocation);
                }
            }
        }

        /// <summary>
        /// Creates the document.
        /// </summary>
        /// <param name="documentNode">The document node.</param>
        /// <returns></returns>
        public IDocument CreateDocument(XmlNode documentNode)
        {
            // Builds and inserts the IDocument for a StandardDoc Node. It returns null, without
            // inserting, when the node has no documentKey or the key resolves to no rendition in
            // the table; for that reason ImportDmsObjects must have run first.
            if (documentNode.Attributes["documentKey"] == null)
                return null;

            IDocument doc = CreateDocumentService();
            // isSplit is required here and must read True or False, in any case. The node helpers
            // write it for Outline, Document, NodeCoverPage and Placeholder nodes.
            doc.IsSplit = Convert.ToBoolean(documentNode.Attributes["isSplit"].Value);
            if (documentNode.Attributes["outputPDFVersion"] != null)
                doc.OutputPDFVersion = documentNode.Attributes["outputPDFVersion"].Value;
            if (documentNode.Attributes["bookmarkType"] != null)
            {
                // Matched case-insensitively. The four known names map to their BookmarkType, and
                // any other value falls back to InheritFromPublication. With no bookmarkType
                // attribute, the property is not set.
                switch (documentNode.Attributes["bookmarkType"].Value.ToLower())
                {
                    case "vlmbookmarksonly":
                        doc.BookmarkType = BookmarkType.VlmOnly;
                        break;
                    case "vlmbookmarksifpresent":
                        doc.BookmarkType = BookmarkType.VlmIfPresent;
                        break;
                    case "acrobatbookmarksonly":
                        doc.BookmarkType = BookmarkType.AcrobatOnly;
                        break;
                    case "inheritfrompublication":
                        doc.BookmarkType = BookmarkType.InheritFromPublication;
                        break;
                    default:
                        doc.BookmarkType = BookmarkType.InheritFromPublication;
                        break;
                }
            }
            // For these four import types, documentKey is the rendition key itself. For any other
            // type, it is treated as a DMS document key and turned into a rendition key by
            // GetDmsRenditionKey.
            if (ImportType == ImportType.Append || ImportType == ImportType.Create || ImportType == ImportType.Create_New_Version_IDs_And_Versions || ImportType == ImportType.Update)
                doc.DmsRendition = (IDmsRendition)_htDmsRenditions[documentNode.Attributes["documentKey"].Value];
            else
                doc.DmsRendition = (IDmsRendition)_htDmsRenditions[GetDmsRenditionKey(documentNode.Attributes["documentKey"].Value)];
            if (doc.DmsRendition == null)
            {
                return null;
            }

            //If the document is not a pdf, convert it to pdf to get the page count
            IDmsRendition pdfRendition = doc.DmsRendition.PdfDmsRendition;

            // Page numbers are resolved only when a PDF rendition with at least one page exists;
            // otherwise both are set to -1.
            if (pdfRendition != null && pdfRendition.PageCount > 0)
            {
                try
                {
                    // startPage and endPage are parsed as integers. A negative start becomes 1 and
                    // a negative end becomes the PDF page count. A missing attribute or
                    // non-numeric value resets both to the full range. For a 12-page PDF, start
                    // "-1" with end "5" gives pages 1 to 5, while end "x" gives pages 1 to 12.
                    doc.StartPage = Convert.ToInt32(documentNode.Attributes["startPage"].Value);
                    doc.EndPage = Convert.ToInt32(documentNode.Attributes["endPage"].Value);

                    if (doc.StartPage < 0)
                    {
                        doc.StartPage = 1;
                    }

                    if (doc.EndPage < 0)
                    {
                        doc.EndPage = (int)(pdfRendition.PageCount);
                    }
                }
                catch
                {
                    doc.StartPage = 1;
                    doc.EndPage = (int)(pdfRendition.PageCount);
                }

                // The resolved numbers are written back into the StandardDoc node, so later
                // readers of that node see real page numbers instead of -1.
                if (documentNode.Attributes["startPage"] != null)
                {
                    documentNode.Attributes["startPage"].Value = doc.StartPage.ToString();
                }

                if (documentNode.Attributes["endPage"] != null)
                {
                    documentNode.Attributes["endPage"].Value = doc.EndPage.ToString();
                }
            }
            else
            {
                doc.StartPage = -1;
                doc.EndPage = -1;
            }

            if (documentNode.Attributes["mergeTarget"] != null)
            {
                // When present, mergeTarget must be a 64-bit integer string. A bad value is not
                // caught here.
                doc.MergeTarget = Convert.ToInt64(documentNode.Attributes["mergeTarget"].Value);
            }

            XmlDocument xdMain = new XmlDocument();
            // Publication.DataModel.Options is parsed as XML on every call and must contain an
            // OutputType element. Its text is parsed case-sensitively as an OutputType name or
            // number, and a failed parse leaves type at the enum's zero value.
            xdMain.LoadXml(Publication.DataModel.Options);

            OutputType type;
            Enum.TryParse(xdMain.SelectSingleNode("//OutputType").InnerText, out type);
            // Plain PDF output gets no master page on the document.
            if (type == OutputType.Plain_PDF)
            {
                doc.MasterPageType = MasterPageType.None;
            }

            // The document is inserted only after all its properties are set, and the caller
            // receives the inserted instance.
            doc.InsertDb();
            return doc;
        }

        /// <summary>
        /// Creates the DMS rendition.
        /// </summary>
        /// <param name="nodeCover">The node cover.</param>
        /// <returns></returns>
        public IDmsRendition CreateDmsRendition(XmlNode nodeCover)
        {
            // Like CreateDocument, this returns null for nodes without a rendition key. A key that
            // is not in the table gives null, which is returned as it is.
            if (nodeCover.Attributes["documentKey"] == null)
                return null;

            IDmsRendition coverDoc = GetDmsRendition();
            if (ImportType == ImportType.Append || ImportType == ImportType.Create || ImportType == ImportType.Create_New_Version_IDs_And_Versions || ImportType == ImportType.Update)
                coverDoc = (IDmsRendition)_htDmsRenditions[nodeCover.Attributes["documentKey"].Value];
            else
                coverDoc = (IDmsRendition)_htDmsRenditions[GetDmsRenditionKey(nodeCover.Attributes["documentKey"].Value)];

            IDmsRendition coverDocPDF = coverDoc?.PdfDmsRendition;
            return coverDoc;
        }

        /// <summary>
        /// Creates the master document.
        /// </summary>
        /// <param name="documentNode">The document node.</param>
        /// <returns></returns>
        public IDmsRendition CreateMasterDocument(XmlNode documentNode)
        {
            // Resolves the master page rendition with the same import-type rule as CreateDocument,
            // but from masterDmsRenditionKey. Returns null when the attribute is absent or the key
            // is not in the table.
            if (documentNode.Attributes["masterDmsRenditionKey"] == null)
                return null;

            IDmsRendition masterDoc = GetDmsRendition();

            if (ImportType == ImportType.Append || ImportType == ImportType.Create || ImportType == ImportType.Create_New_Version_IDs_And_Versions || ImportType == ImportType.Update)
                masterDoc = (IDmsRendition)_htDmsRenditions[documentNode.Attributes["masterDmsRenditionKey"].Value];
            else
                masterDoc = (IDmsRendition)_htDmsRenditions[GetDmsRenditionKey(documentNode.Attributes["masterDmsRenditionKey"].Value)];
            return masterDoc;
        }

        /// <summary>
        /// Gets the DMS rendition key.
        /// </summary>
        /// <param name="dmsDocumentKey">The DMS document key.</param>
        /// <returns></returns>
        public string GetDmsRenditionKey(string dmsDocumentKey)
        {
            // Finds the rendition key for a StandardDoc DMS document key. It visits every version
            // whose DmsDocumentKey matches, then every rendition whose DmsVersionKey matches that
            // version. Each match overwrites the result, so the last rendition of the last version
            // in document order wins: versions v1 with r1 and r2 and v2 with r3 give r3. With no
            // match it returns string.Empty.
            string dmsRenditionKey = string.Empty;

            string dmsDocumentXPath = string.Format("//*[@{0}='{1}']", "DmsDocumentKey", dmsDocumentKey);
            foreach (XmlNode dmsVersion in this.StandardDoc.DmsVersionsNode.SelectNodes(dmsDocumentXPath.ToString()))
            {
                string dmsVersionKey = dmsVersion.Attributes["key"].Value;

                string dmsRenditionXPath = string.Format("//*[@{0}='{1}']", "DmsVersionKey", dmsVersionKey);
                foreach (XmlNode dmsRendition in this._standardDoc.DmsRenditionsNode.SelectNodes(dmsRenditionXPath))
                {
                    dmsRenditionKey = dmsRendition.Attributes["key"].Value;
                }
            }

            return dmsRenditionKey;

        }

        /// <summary>
        /// Imports the volumes.
        /// </summary>
        public void ImportVolumes()
        {
            // Turns each StandardDoc volume into an IVolume, adds it to the publication's volume
            // collection, inserts it and records it in _htVolumes. sortOrder numbers the volumes
            // 1, 2, 3 and so on in document order. Cover pages and templates must be imported
            // first, because their keys are looked up here.
            double sortOrder = 0;

            foreach (XmlNode volumeNode in this.StandardDoc.VolumesNode.ChildNodes)
            {
                IVolume volume = Createvolume();
                // name and isLocked are required, and isLocked must read True or False, in any
                // case.
                volume.Name = volumeNode.Attributes["name"].Value;
                volume.Publication = this.Publication;
                volume.IsLocked = Convert.ToBoolean(volumeNode.Attributes["isLocked"].Value);
                // An optional key that is missing from its table assigns null.
                if (volumeNode.Attributes["coverPageKey"] != null)
                    volume.CoverPage = (ICoverPage)_htCoverPages[volumeNode.Attributes["coverPageKey"].Value];

                if (volumeNode.Attributes["masterPageKey"] != null)
                    volume.MasterPage = (IMasterPage)_htTemplates[volumeNode.Attributes["masterPageKey"].Value];

                if (volumeNode.Attributes["outputLocation"] != null)
                    volume.OutputLocation = volumeNode.Attributes["outputLocation"].Value;

                // The compound assignment increments first and assigns the new value, so the first
                // volume gets 1.
                volume.SortOrder = sortOrder += 1;

                // Publication.Volumes must actually be a VolumeCollection; otherwise the cast
                // throws.
                VolumeCollection vc = (VolumeCollection)Publication.Volumes;
                vc.Add(volume);
                volume.InsertDb();
                // key must be present and unique. Hashtable.Add throws on a repeated key, after
                // this volume has already been inserted.
                _htVolumes.Add(volumeNode.Attributes["key"].Value, volume);
                if (_defaultVolume == null)
                    _defaultVolume = volume;
                HandleProcessCancellation();
            }
        }


        /// <summary>
        /// Imports the cover pages.
        /// </summary>
        public void ImportCoverPages()
        {
            // Creates and inserts one ICoverPage per StandardDoc cover page. documentKey is used
            // directly as the rendition key whatever the import type, and a key missing from the
            // table sets Document to null. Templates must be imported first for masterPageKey to
            // resolve.
            foreach (XmlNode coverNode in this.StandardDoc.CoverPagesNode.ChildNodes)
            {
                ICoverPage cp = CreateCoverPage();
                cp.Document = (IDmsRendition)_htDmsRenditions[coverNode.Attributes["documentKey"].Value];
                if (coverNode.Attributes["masterPageKey"] != null)
                    cp.MasterPage = (IMasterPage)_htTemplates[coverNode.Attributes["masterPageKey"].Value];
                // countAsPage and key are required. A repeated key makes Add throw after the cover
                // page has already been inserted.
                cp.CountAsPage = Convert.ToBoolean(coverNode.Attributes["countAsPage"].Value);
                cp.InsertDb();
                _htCoverPages.Add(coverNode.Attributes["key"].Value, cp);
            }
        }

        /// <summary>
        /// Imports the templates.
        /// </summary>
        public void ImportTemplates()
        {
            MasterPageCollection masterPages = null;
            TabTemplateCollection tabTemplates = null;
            TableTemplateCollection tableTemplates = null;

            //Perform this lookup outside of the next loop to prevent having to execute many may queries.  This will save a lot of time on first import, when no templates exist.
            if (_standardDoc.TemplatesNode.ChildNodes.Count > 0)
            {
                // These lists are fetched once, and only when at least one template node exists.
                // The loop iterates them for each template.
                masterPages = (MasterPageCollection)CreateMasterPage().GetMasterPageList();
                tabTemplates = (TabTemplateCollection)CreateTabTemplate().GetTabTemplateList();
                tableTemplates = (TableTemplateCollection)CreateTableTemplate().GetTableTemplateList();
            }

            foreach (XmlNode tmpNode in _standardDoc.TemplatesNode.ChildNodes)
            {
                bool found = false;
                IPubTemplate template = null;
                // type is required. MasterPage, Tab and TOC map to master pages, tab templates and
                // table templates. Any other type leaves template null, and the node is skipped
                // entirely, with no table entry.
                switch (tmpNode.Attributes["type"].Value)
                {
                    case "MasterPage":
                        template = CreateMasterPage();
                        foreach (IMasterPage masterPage in masterPages)
                        {
                            // An existing template whose document's ReferencePath matches the
                            // imported rendition's, ignoring case, is reused instead of the fresh
                            // instance. When documentKey is not in the rendition table, the test
                            // fails for every candidate, so a new template is made.
                            if (_htDmsRenditions[tmpNode.Attributes["documentKey"].Value] is IDmsRendition && string.Compare(masterPage.Document.ReferencePath, ((IDmsRendition)_htDmsRenditions[tmpNode.Attributes["documentKey"].Value]).ReferencePath, true) == 0)
                            {
                                found = true;
                                template = masterPage;
                                break;
                            }
                        }
                        break;
                    case "Tab":
                        template = CreateTabTemplate();
                        foreach (ITabTemplate tabTemplate in tabTemplates)
                        {
                            if (_htDmsRenditions[tmpNode.Attributes["documentKey"].Value] is IDmsRendition && string.Compare(tabTemplate.Document.ReferencePath, ((IDmsRendition)_htDmsRenditions[tmpNode.Attributes["documentKey"].Value]).ReferencePath, true) == 0)
                            {
                                found = true;
                                template = tabTemplate;
                                break;
                            }
                        }
                        break;
                    case "TOC":
                        template = CreateTableTemplate();
                        foreach (ITableTemplate tableTemplate in tableTemplates)
                        {
                            if (_htDmsRenditions[tmpNode.Attributes["documentKey"].Value] is IDmsRendition && string.Compare(tableTemplate.Document.ReferencePath, ((IDmsRendition)_htDmsRenditions[tmpNode.Attributes["documentKey"].Value]).ReferencePath, true) == 0)
                            {
                                found = true;
                                template = tableTemplate;
                                break;
                            }
                        }
                        break;
                }

                if (template != null)
                {
                    // Only new templates get a name and a document and are inserted; a reused
                    // template is stored as it is. A new template whose documentKey is missing
                    // from the rendition table is inserted with a null Document.
                    if (!found)
                    {
                        template.Name = tmpNode.Attributes["name"].Value;
                        template.Document = (IDmsRendition)_htDmsRenditions[tmpNode.Attributes["documentKey"].Value];
                        template.InsertDb();
                    }
                    // key must be unique; Add throws on a repeated key.
                    _htTemplates.Add(tmpNode.Attributes["key"].Value, template);

                }
            }
        }

        /// <summary>
        /// Filters the node.
        /// </summary>
        /// <param name="xmlNode">The XML node.</param>
        /// <returns></returns>
        public bool FilterNode(XmlNode xmlNode)
        {
            //Page Level Pub
            if (DocImportType != DocImportType.DOC)
            {
                // Returns true when a StandardDoc node should be left out. For any import type
                // other than DOC, a Document node is kept if it has no documentKey or its key
                // resolves to no rendition. Otherwise ORIGINAL drops the node when the rendition
                // is not a PDF. PDF first switches to the rendition's PDF rendition if there is
                // one, then drops the node if the result is still not a PDF. Other DocImportType
                // values keep every Document node.
                if ((xmlNode.Attributes["type"] != null) && string.Compare(xmlNode.Attributes["type"].Value, "Document") == 0)
                {
                    string doc_key = string.Empty;

                    if (xmlNode.Attributes["documentKey"] != null)
                    {
                        // This list of import types matches the lookups in CreateDocument,
                        // CreateDmsRendition and CreateMasterDocument.
                        if (ImportType == ImportType.Append || ImportType == ImportType.Create || ImportType == ImportType.Create_New_Version_IDs_And_Versions || ImportType == ImportType.Update)
                            doc_key = xmlNode.Attributes["documentKey"].Value;
                        else
                            doc_key = GetDmsRenditionKey(xmlNode.Attributes["documentKey"].Value);
                    }
                    else
                    {
                        return false;
                    }


                    // A missing key and an entry that is not an IDmsRendition both keep the node.
                    if (_htDmsRenditions[doc_key] != null)
                    {
                        IDmsRendition dmsd = _htDmsRenditions[doc_key] as IDmsRendition;

                        if (dmsd == null)
                        {
                            return false;
                        }

                        if (DocImportType == DocImportType.ORIGINAL)
                        {
                            if (!dmsd.IsPdf)
                                return true;
                        }
                        else if (DocImportType == DocImportType.PDF)
                        {
                            //If the document is not a pdf currently, but a rendered pdf exists, use that
                            if (!dmsd.IsPdf && dmsd.PdfDmsRendition != null)
                                dmsd = dmsd.PdfDmsRendition;

                            //If there is still a non-pdf file, then its not a valid pdf, discard it
                            //This is necessary for proprietary file formats whose byte structure cannot
                            //be read without the corresponding application (ex: Microsoft Word dlls).
                            if (!dmsd.IsPdf)
                                return true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            //Exclude Slipsheet, Tab and Cover Documents if Plain PDF is the outputtype for the publciation
            if (Publication.PubOptions.OutputType == OutputType.Plain_PDF && xmlNode.Attributes["type"] != null)
            {
                // With Plain_PDF output, Slip, Tab, Cover and NodeCoverPage nodes are dropped,
                // using a case-sensitive comparison. Document nodes kept above also reach this
                // check but never match it.
                if (string.Compare(xmlNode.Attributes["type"].Value, "Slip") == 0 ||
                    string.Compare(xmlNode.Attributes["type"].Value, "Tab") == 0 ||
                    string.Compare(xmlNode.Attributes["type"].Value, "Cover") == 0 ||
                    string.Compare(xmlNode.Attributes["type"].Value, "NodeCoverPage") == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Imports the tab.
        /// </summary>
        /// <returns></returns>
        public ITab ImportTab()
        {
            // The publication node must have tabTemplateKey, tabMasterPageKey, tabIsFaceOut and
            // tabUseNodeNumber, and both flags must parse with bool.Parse. A template key of "-1"
            // means no tab, and null is returned before anything is created; a tabMasterPageKey of
            // "-1" leaves the master page unset. Templates must be imported first for the lookups
            // to resolve.
            string tabKey = this.StandardDoc.PublicationNode.Attributes["tabTemplateKey"].Value;

            if (tabKey == "-1")
                return null;

            ITab tabData = CreateTab();
            // A key missing from the template table leaves TabTemplate null.
            tabData.TabTemplate = (ITabTemplate)_htTemplates[tabKey];

            string tabMasterPageKey = this.StandardDoc.PublicationNode.Attributes["tabMasterPageKey"].Value;
            if (tabMasterPageKey != "-1")
                tabData.MasterPage = (IMasterPage)_htTemplates[tabMasterPageKey];

            tabData.IsFaceOut = bool.Parse(this.StandardDoc.PublicationNode.Attributes["tabIsFaceOut"].Value);
            tabData.UseNodeNumber = bool.Parse(this.StandardDoc.PublicationNode.Attributes["tabUseNodeNumber"].Value);

            tabData.InsertDb();
            return tabData;
        }

        #region IWorkerProcessHelper Members

        /// <summary>
        /// Detaches the worker process.
        /// </summary>
        public void DetachWorkerProcess()
        {
            ((IDisposable)_workerProcess)?.Dispose();
            // A null process is skipped. A non-null one is cast straight to IDisposable, so it
            // must implement that interface. The field is cleared afterwards, which turns the
            // status and cancellation helpers into no-ops.
            _workerProcess = null;
        }

        /// <summary>
        /// Gets the attached worker process.
        /// </summary>
        /// <value>
        /// The attached worker process.
        /// </value>
        public IWorkerProcess AttachedWorkerProcess
        {
            get
            {
                return _workerProcess;
            }
        }

        /// <summary>
        /// Attaches the worker process.
        /// </summary>
        /// <param name="proc">The proc.</param>
        public void AttachWorkerProcess(IWorkerProcess proc)
        {
            // Replaces any attached process without disposing it.
            _workerProcess = proc;
        }

        /// <summary>
        /// Handles the process cancellation.
        /// </summary>
        public void HandleProcessCancellation()
        {
            // Delegates to the attached process and does nothing when none is attached. The import
            // loops call it after each document, each node subtree and each volume.
            if (AttachedWorkerProcess != null)
                AttachedWorkerProcess.CheckCancellationFlag();
        }

        /// <summary>
        /// Sets the process cancellable.
        /// </summary>
        /// <param name="isCancellable">if set to <c>true</c> [is cancellable].</param>
        /// <param name="showMessage">if set to <c>true</c> [show message].</param>
        public void SetProcessCancellable(bool isCancellable, bool showMessage)
        {
            // Forwards to the attached process, or does nothing when none is attached.
            if (AttachedWorkerProcess != null)
                AttachedWorkerProcess.SetCancellable(isCancellable, showMessage);
        }

        /// <summary>
        /// Updates the status.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <param name="severity">The severity.</param>
        public void UpdateStatus(string msg, MessageSeverity severity)
        {
            // Uses the same null guard. ImportDmsObjects posts its date warning through
            // _workerProcess directly rather than through this method.
            if (AttachedWorkerProcess != null)
                AttachedWorkerProcess.SetStatusMessage(msg, severity);
        }

        #endregion

        /// <summary>
        /// Despite the Get prefix, this sets both the document import type and the import type,
        /// which drive FilterNode and the documentKey lookups.
        /// </summary>
        public void GetDocumentTypeImportType(DocImportType docImportType, ImportType importType)
        {
            _docImportType = docImportType;
            _importType = importType;
        }

    }
}
