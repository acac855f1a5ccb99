using System;
using System.Xml;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Pub.Main.Logic.ImportEngine
{
    /// <summary>
    /// The import an ImportIxp or ImportIxp3 reader works for: the standard document and the
    /// publication being built, and the logic that creates their nodes and handles cancellation.
    /// The reader fills the standard document from the file; the engine then stores its documents,
    /// templates, cover pages, volumes and nodes in the (already saved) publication.
    /// </summary>
    public class ImportEngine
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly DmsFile _dmsFile;
        private ImportType? _importType;

        public ImportEngine(DmsFile dmsFile)
        {
            _dmsFile = dmsFile;
            DocImportType = DocImportType.DOC;
        }

        #region Dependency Injection Functions

        [Dependency]
        public Func<IStandardDoc> CreateStandardDoc { get; set; }

        [Dependency]
        public Func<ImportEngine, DmsFile, ImportIxp> CreateImportIxp { get; set; }

        [Dependency]
        public Func<ImportIxp3> CreateImportIxp3 { get; set; }

        [Dependency]
        public Func<IStandardDoc, XmlDocument, IPublication, ImportType, DocImportType, IIxp3Common> CreateIxp3Common { get; set; }

        #endregion

        public IStandardDoc StandardDoc { get; set; }

        public IPublication Publication { get; set; }

        [Dependency]
        public IImportEngineLogic ImportEngineLogic { get; set; }

        /// <summary>
        /// The kind of file, from its name: eCTD index.xml, IXP, IXP3 (an IXP3 template when the
        /// publication is a template), or None.
        /// </summary>
        public ImportType ImportType
        {
            get
            {
                if (_importType == null)
                    _importType = ImportEngineLogic.GetImportType(_dmsFile, Publication);
                return _importType.Value;
            }
        }

        public DocImportType DocImportType { get; set; }

        /// <summary>
        /// True keeps the name the user gave the publication; false takes the name the file holds.
        /// </summary>
        public bool OverrideIxpName { get; set; }

        public string DocNodeNumber { get; set; }

        public string DocTitle { get; set; }

        public bool UsePDFTitles { get; set; }

        public bool InheritParentNodeNumber { get; set; }

        public bool IsValidImport()
        {
            return _dmsFile != null && ImportType != ImportType.None;
        }

        /// <summary>
        /// Takes the publication of the custom object and starts an empty standard document; the
        /// import type is worked out again now that the publication (template or not) is known.
        /// </summary>
        public void InitializeData(ICustomObject customObject)
        {
            Publication = customObject.Publication;
            StandardDoc = CreateStandardDoc();
            _importType = ImportEngineLogic.GetImportType(_dmsFile, Publication);
        }

        /// <summary>
        /// Reads the file into the standard document and builds the publication from it.
        /// </summary>
        public void Import()
        {
            if (Publication == null || StandardDoc == null)
                throw new InvalidOperationException("The import has not been initialized.");

            ImportEngineLogic.UpdateStatus("Import Start", MessageSeverity.Results);
            IIxp3Common ixp3Common;
            switch (ImportType)
            {
                case ImportType.IxpImport:
                    CreateImportIxp(this, _dmsFile).Initialize(this, _dmsFile);
                    ixp3Common = CreateIxp3Common(StandardDoc, null, Publication, ImportType, DocImportType);
                    var worker = ImportEngineLogic.AttachedWorkerProcess;
                    if (worker != null)
                        worker.AttachToHelperObjects(new IWorkerProcessHelper[] { ixp3Common }, false);
                    break;
                case ImportType.Ixp3Import:
                case ImportType.Ixp3Template:
                    var importIxp3 = CreateImportIxp3();
                    importIxp3.Initialize(this, _dmsFile);
                    ixp3Common = importIxp3.Ixp3Common;
                    // The reader logs its failures; without its IXP3 reader nothing was read.
                    if (ixp3Common == null)
                        throw new InvalidOperationException("The ixp3 file could not be read.");
                    if (!string.IsNullOrEmpty(importIxp3.ErrorString))
                        ImportEngineLogic.UpdateStatus(importIxp3.ErrorString, MessageSeverity.Warning);
                    ixp3Common.DocImportType = DocImportType;
                    break;
                default:
                    throw new NotSupportedException(string.Format("The {0} import type cannot be imported into a publication.", ImportType));
            }
            ImportEngineLogic.HandleProcessCancellation();
            ImportPublication(ixp3Common);
            ImportEngineLogic.UpdateStatus("Import Complete", MessageSeverity.Results);
        }

        /// <summary>
        /// Stores what the standard document holds: its documents and templates first (the nodes
        /// point to them), then cover pages, volumes and the publication settings, then the nodes,
        /// and last the table references, which need the new node IDs.
        /// </summary>
        private void ImportPublication(IIxp3Common ixp3Common)
        {
            var pubNode = StandardDoc.PublicationNode;
            ImportEngineLogic.CreatePublicationType(Publication, StandardDoc);
            var fileName = pubNode.GetAttributeValue("name");
            if (!OverrideIxpName && !string.IsNullOrEmpty(fileName))
                Publication.Name = fileName;

            ixp3Common.ImportDmsObjects();
            ixp3Common.ImportTemplates();
            ixp3Common.ImportCoverPages();
            ixp3Common.ImportVolumes();

            var masterPage = ixp3Common.HtTemplates[pubNode.GetAttributeValue("masterPageKey")] as IMasterPage;
            if (masterPage != null)
                Publication.MasterPage = masterPage;
            var coverPage = ixp3Common.HtCoverPages[pubNode.GetAttributeValue("coverPageKey")] as ICoverPage;
            if (coverPage != null)
                Publication.CoverPage = coverPage;
            var tab = ixp3Common.ImportTab();
            if (tab != null)
                Publication.Tab = tab;
            Publication.UpdateDb();
            ImportEngineLogic.HandleProcessCancellation();

            ImportNodes(StandardDoc.NodesNode, Publication.RootNode, ixp3Common);
            ImportEngineLogic.UpdateStatus("Nodes saved to database", MessageSeverity.Results);

            for (var node = Publication.RootNode.NextNode; node != null; node = node.NextNode)
            {
                var tableNode = node as ITableNode;
                if (tableNode == null || tableNode.TableContent == null) continue;
                tableNode.TableContent.ReferenceObjectKey = ImportEngineLogic.GetNewReferenceObjectKey(
                    tableNode.TableContent.ReferenceObjectKey, tableNode.TableType, Publication);
                tableNode.TableContent.UpdateDb();
            }
            ImportEngineLogic.ImportTablesForImportedPublication(Publication);
        }

        /// <summary>
        /// Creates the nodes of one level of the standard document under parentNode, in file
        /// order (sort order 1, 2, 3 ...), then their children. A node the reader filters out
        /// (by document type or output type) or cannot build is skipped with its children. The
        /// file's node id goes into Tag, where the table references look it up.
        /// </summary>
        private void ImportNodes(XmlNode standardNodes, IPubNode parentNode, IIxp3Common ixp3Common)
        {
            double sortOrder = 0;
            foreach (XmlNode xmlNode in standardNodes.ChildNodes)
            {
                if (xmlNode.NodeType != XmlNodeType.Element || string.CompareOrdinal(xmlNode.Name, "Node") != 0) continue;
                ImportEngineLogic.HandleProcessCancellation();
                if (ixp3Common.FilterNode(xmlNode)) continue;

                var newNode = ImportEngineLogic.CreatePubNode(xmlNode, ixp3Common, Publication);
                if (newNode == null) continue;

                newNode.Name = ImportEngineLogic.GetNodeTitle(xmlNode, DocTitle, UsePDFTitles, DocTitle);
                newNode.NodeNumber = ImportEngineLogic.GetNodeNumber(xmlNode, DocNodeNumber, InheritParentNodeNumber);
                newNode.Publication = Publication;
                long fileId;
                if (long.TryParse(xmlNode.GetAttributeValue("id"), out fileId))
                    newNode.Tag = fileId;
                var volume = ixp3Common.HtVolumes[xmlNode.GetAttributeValue("volumeKey") ?? string.Empty] as IVolume;
                newNode.Volume = volume ?? parentNode.Volume ?? DefaultVolume();
                newNode.SortOrder = sortOrder += 1;

                ((PubNodeCollection)parentNode.ChildNodes).Add(newNode);
                newNode.InsertDb();

                ImportNodes(xmlNode, newNode, ixp3Common);
            }
        }

        private IVolume DefaultVolume()
        {
            foreach (IVolume volume in Publication.Volumes.Values)
                return volume;
            Log.Warn("The imported publication has no volume; a node is stored without one.");
            return null;
        }
    }
}
