using System.Xml;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Imports an eCTD submission and reconciles its regional XML with the main eCTD document.
    /// </summary>
    public interface IImportEctdLogic
    {
        /// <summary>
        ///  Get the xml file name
        /// </summary>
        /// <returns>xml file name</returns>
        string GetXMLFileName();

        /// <summary>
        /// Get refional meta description by code
        /// </summary>
        /// <param name="metaDataType">meta data type</param>
        /// <param name="code">regional code,A.</param>
        /// <returns></returns>
        string GetRegionalMetaDescriptionByCode(string metaDataType, string code);
        /// <summary>
        /// Reconciliation the regional nodes between ectd and regional
        /// </summary>
        /// <param name="regionalDoc">regional xml document</param>
        /// <returns>Xml document</returns>
        XmlDocument ReconciliationRegionalNodes(XmlDocument regionalDoc);

        /// <summary>
        /// Get countrylang from title
        /// </summary>
        /// <param name="ectdNode">the ectd node</param>
        /// <param name="ectdAttr">the ectd attribute</param>
        /// <param name="title">title</param>
        /// <returns>return</returns>
        string GetCountryLang(XmlNode ectdNode, XmlAttribute ectdAttr, string title);

        /// <summary>
        /// Get xml document for ectd
        /// </summary>
        /// <returns>XmlDocument xmlDocument</returns>
        XmlDocument GetXMLDocument();

        /// <summary>
        /// Change the ectd node with regional
        /// </summary>
        /// <param name="m1Node">The m1 node in ectd xml document.</param>
        /// <param name="regionalDoc">Regional xml document.</param>
        /// <param name="copyRegNode">The corresponded regional node.</param>
        /// <param name="ectdDoc">The ectd xml document.</param>
        /// <param name="regSubDir">the regional sub directory</param>
        /// <param name="targetNS">target namespace</param>
        void ChangeNodeByRegional(XmlNode m1Node, XmlDocument regionalDoc, XmlNode copyRegNode, XmlDocument ectdDoc, string regSubDir, string targetNS);

        /// <summary>
        /// Get href value by regional
        /// </summary>
        /// <param name="href">href</param>
        /// <returns>record href value</returns>
        string GetHrefByregional(string href);

    }
}
