using System.Xml;

namespace VELTATIA.TRS.Pub.Framework.Interface
{
    /// <summary>
    /// Interface to define standard document methods.
    /// </summary>
    public interface IStandardDoc
    {
        /// <summary>
        /// Property to get the XML document object.
        /// </summary>
        XmlDocument XmlDoc { get; }

        /// <summary>
        /// Property to get the cover pages node.
        /// </summary>
        XmlNode CoverPagesNode { get; }

        /// <summary>
        /// Property to get the documents node.
        /// </summary>
        XmlNode DocumentsNode { get; }

        /// <summary>
        /// Property to get the DMS documents node.
        /// </summary>
        XmlNode DmsDocumentsNode { get; }

        /// <summary>
        /// Property to get the DMS versions node.
        /// </summary>
        XmlNode DmsVersionsNode { get; }

        /// <summary>
        /// Property to get the DMS renditions node.
        /// </summary>
        XmlNode DmsRenditionsNode { get; }

        /// <summary>
        /// Property to get the nodes.count.
        /// </summary>
        int NodesCount { get; }

        /// <summary>
        /// Property to get the nodes node.
        /// </summary>
        XmlNode NodesNode { get; }

        /// <summary>
        /// Property to get the publication node.
        /// </summary>
        XmlNode PublicationNode { get; }

        /// <summary>
        /// Property to get the templates node.
        /// </summary>
        XmlNode TemplatesNode { get; }

        /// <summary>
        /// Property to get the TOCs node.
        /// </summary>
        XmlNode TOCsNode { get; }

        /// <summary>
        /// Property to get the volumes node.
        /// </summary>
        XmlNode VolumesNode { get; }

        /// <summary>
        /// Method to define an attribute.
        /// </summary>
        /// <param name="standardNode">The xml node object.</param>
        /// <param name="attrName">The attribute's name.</param>
        /// <param name="attrValue">The attribute's value.</param>
        void CreateAttribute(XmlNode standardNode, string attrName, string attrValue);

        /// <summary>
        /// Method to define a document.
        /// </summary>
        /// <param name="dms">The DMS repository.</param>
        /// <param name="volume">Volume name.</param>
        /// <param name="fileID">The file name.</param>
        /// <param name="contentType">Content type.</param>
        /// <param name="referencePath">The reference path.</param>
        /// <param name="bindVersion">Bind version.</param>
        /// <param name="pageCount">The number of pages.</param>
        /// <param name="createDate">The creation date.</param>
        /// <param name="updateDate">The last update date</param>
        /// <returns>Created xml node object.</returns>
        string CreateDocument(string dms, string volume, string fileID, string contentType, string referencePath,
            string bindVersion, string pageCount, string createDate, string updateDate);

        /// <summary>
        /// This method creates a DMS document node.
        /// </summary>
        /// <param name="dms">The DMS repository</param>
        /// <param name="volume">Volume name.</param>
        /// <param name="fileID">The file id.</param>
        /// <param name="referencePath">The path to document.</param>
        /// <param name="createDate">Creation date.</param>
        /// <returns>Created xml node object.</returns>
        string CreateDmsDocument(string dms, string volume, string fileID, string referencePath, string createDate);

        /// <summary>
        /// Method to create a Dms Version.
        /// </summary>
        /// <param name="dmsDocumentKey">Document key.</param>
        /// <param name="versionId">Version id.</param>
        /// <param name="versionLabel">Version label.</param>
        /// <param name="updatedDate">Last updated date.</param>
        /// <returns>A xml node</returns>
        string CreateDmsVersion(string dmsDocumentKey, string versionId, string versionLabel, string updatedDate);

        /// <summary>
        /// Method to create a Dms Rendition.
        /// </summary>
        /// <param name="dmsVersionKey">Dms version key.</param>
        /// <param name="contentType">Content type.</param>
        /// <param name="pageCount">The number of pages.</param>
        /// <param name="isPrimaryRendition">True if primary rendition; false otherwise.</param>
        /// <param name="id">Id.</param>
        /// <returns>Created node.</returns>
        string CreateDmsRendition(string dmsVersionKey, string contentType, string pageCount, string isPrimaryRendition,
            string id);

        /// <summary>
        /// Method to create Dms Rendition.
        /// </summary>
        /// <param name="dmsVersionKey">Version key.</param>
        /// <param name="contentType">Content type.</param>
        /// <param name="pageCount">The number of pages.</param>
        /// <param name="isPrimaryRendition">True if primary rendition; false otherwise.</param>
        /// <returns>New version node.</returns>
        string CreateDmsRendition(string dmsVersionKey, string contentType, string pageCount, string isPrimaryRendition);


        /// <summary>
        /// Method to create a Volume.
        /// </summary>
        /// <param name="name">The volume name.</param>
        /// <param name="isLocked">True if is locked; false otherwise.</param>
        /// <param name="coverPageKey">The cover page key.</param>
        /// <param name="masterPageKey">The master page key.</param>
        /// <param name="outputLocationKey">The output location key.</param>
        /// <returns>A new volume.</returns>

        string CreateVolume(string name, string isLocked, string coverPageKey, string masterPageKey, string outputLocationKey);

        /// <summary>
        /// Method to return the volume key.
        /// </summary>
        /// <param name="volumeName">The volume name.</param>
        /// <returns>Xml node.</returns>
        string GetVolumeKey(string volumeName);

        /// <summary>
        /// Method to create a Template.
        /// </summary>
        /// <param name="name">The template name.</param>
        /// <param name="type">The template type.</param>
        /// <returns>A new template.</returns>
        XmlNode CreateTemplate(string name, string type);

        /// <summary>
        /// Method to create a cover page.
        /// </summary>
        /// <param name="countAsPage">True to count as a page; false otherwise.</param>
        /// <returns>Xml node cover page.</returns>
        XmlNode CreateCoverPage(bool countAsPage);

        /// <summary>
        /// Method to create a table node.
        /// </summary>
        /// <param name="tocType">Table Type.</param>
        /// <param name="tableContentType">The table content type.</param>
        /// <param name="tableMatchRules">The table valid document node logic.</param>
        /// <param name="formatString">Format string.</param>
        /// <param name="useNodeNumber">True to use node number; false otherwise.</param>
        /// <returns>The created table node.</returns>
        XmlNode CreateTable(string tocType, string tableContentType, string tableMatchRules, string formatString,
            bool useNodeNumber);
    }
}
