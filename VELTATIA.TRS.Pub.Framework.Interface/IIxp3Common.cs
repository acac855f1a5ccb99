using System.Collections;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;

namespace VELTATIA.TRS.Pub.Framework.Interface
{
    /// <summary>
    /// Interface to define the IXP3 common methods such as generation and import from IXP3.
    /// </summary>
    public interface IIxp3Common : IWorkerProcessHelper
	{
        /// <summary>
        /// Hashtable to hold the DMS renditions.
        /// </summary>
		Hashtable HtDmsRenditions { get; set; }

        /// <summary>
        /// Hashtable to hold the templates.
        /// </summary>
		Hashtable HtTemplates { get; set; }

        /// <summary>
        /// Hashtable to hold the cover pages.
        /// </summary>
		Hashtable HtCoverPages { get; set; }

        /// <summary>
        /// Hashtable to hold the volumes.
        /// </summary>
		Hashtable HtVolumes { get; set; }

        /// <summary>
        /// Holds the current volume key.
        /// </summary>
		string CurVolKey { get; set; }

        /// <summary>
        /// Property XmlDocument.
        /// </summary>
		XmlDocument XmlDoc { get; set; }

        /// <summary>
        /// Property ImportType.
        /// </summary>
		ImportType ImportType { get; set; }

        /// <summary>
        /// Property DocImportType.
        /// </summary>
		DocImportType DocImportType { get; set; }

        /// <summary>
        /// IPublication publication property.
        /// </summary>
        IPublication Publication { get; set; }

        /// <summary>
        /// Method to import nodes from the IXP3 xml.
        /// </summary>
        void ImportNodesFromXml();

        /// <summary>
        /// Method to import the DMS Renditions.
        /// </summary>
        void ImportDmsObjects();

        /// <summary>
        /// Method to create a document.
        /// </summary>
        /// <param name="documentNode">The document node.</param>
        /// <returns>Created document.</returns>
        IDocument CreateDocument(XmlNode documentNode);

        /// <summary>
        /// Method to create the dms rendition.
        /// </summary>
        /// <param name="nodeCover">Node cover page node.</param>
        /// <returns>IDmsRendition object.</returns>
        IDmsRendition CreateDmsRendition(XmlNode nodeCover);

        /// <summary>
        /// Method to create the master document.
        /// </summary>
        /// <param name="documentNode">The xml node.</param>
        /// <returns>IDmsRendition.</returns>
        IDmsRendition CreateMasterDocument(XmlNode documentNode);

        /// <summary>
        /// Method to get the DMS rendition key.
        /// </summary>
        /// <param name="dmsDocumentKey">DMS document key.</param>
        /// <returns>The dms rendition key.</returns>
        string GetDmsRenditionKey(string dmsDocumentKey);

        /// <summary>
        /// Method to import the volumes from IXP3.
        /// </summary>
        void ImportVolumes();

        /// <summary>
        /// Method to import the cover pages from IXP3.
        /// </summary>
        void ImportCoverPages();

        /// <summary>
        /// Method to import the templates from IXP3.
        /// </summary>
        void ImportTemplates();

        /// <summary>
        /// Method to filter node. such as Link node, etc.
        /// </summary>
        /// <param name="xmlNode">The XML node.</param>
        /// <returns>True if node is valid.</returns>
        bool FilterNode(XmlNode xmlNode);

        /// <summary>
        /// This method imports the Tab Node from IXP3.
        /// </summary>
        /// <returns>Created ITab Object.</returns>
        ITab ImportTab();

        /// <summary>
        /// This method sets the document type and the import type.
        /// </summary>
        /// <param name="docImportType">The document import type.</param>
        /// <param name="importType">The import type.</param>
        void GetDocumentTypeImportType(DocImportType docImportType, ImportType importType);
    }
}
