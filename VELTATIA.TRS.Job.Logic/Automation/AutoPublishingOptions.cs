/*
 * Groups publishing options with nested hybrid and CTD option objects, both created in the
 * constructor so lookups never meet a null child. Node lookup and node creation each try the
 * PublishingOptions container first, then the hybrid container, then the CTD options. Each returns
 * the first non-null result.
 */
using System;
using System.Xml;

namespace VELTATIA.TRS.Job.Logic.Automation
{

    /// <summary>
    /// Publishing option for document check in
    /// </summary>
    public class AutoPublishingOptions
    {
        public static readonly string ContainerName = "PublishingOptions";

        public string PublishingCluster { get; set; }

        public AutoHybridOptions HybridOptions { get; set; }

        public AutoCtdOptions CtdOptions { get; set; }

        public AutoPublishingOptions()
        {
            HybridOptions = new AutoHybridOptions();

            CtdOptions = new AutoCtdOptions();
        }

        /// <summary>
        /// An empty selectedContainer searches every container in order, while a named one makes
        /// the other containers return null. For example, name "Priority" with no selection first
        /// tries //PublishingOptions/Priority, and only if that is absent tries
        /// //PublishingOptions/HybridOptions/Priority.
        /// </summary>
        public XmlNode GetXmlNode(XmlDocument xmlDocument, string name, string selectedContainer)
        {
            //Current Container
            XmlNode currentNode = ((string.IsNullOrEmpty(selectedContainer) || string.Equals(ContainerName, selectedContainer)) ? xmlDocument.SelectSingleNode("//" + ContainerName + "/" + name) : null);
            if (currentNode != null)
                return currentNode;
            
            //Hybrid node
            currentNode = HybridOptions.GetXmlNode(xmlDocument, name, "//" + ContainerName, selectedContainer);
            if (currentNode != null)
                return currentNode;

            //CTD node
            return CtdOptions.GetXmlNode(xmlDocument, name, "//" + ContainerName, selectedContainer);
        }

        /// <summary>
        /// Follows the same container order as GetXmlNode, giving the hybrid step the hybrid
        /// container name and the //PublishingOptions parent path.
        /// </summary>
        public XmlNode CreateNewNode(XmlDocument xmlDocument, string name, string value, string selectedContainer)
        {
            //Current Container
            XmlNode currentNode = AutoPublishingOptionsUtil.CreateNewNode(this, ContainerName, xmlDocument, name, value, "//", selectedContainer);
            if (currentNode != null)
                return currentNode;

            //Hybrid Container
            currentNode = AutoPublishingOptionsUtil.CreateNewNode(HybridOptions, AutoHybridOptions.ContainerName, xmlDocument, name, value, "//" + ContainerName, selectedContainer);
            if (currentNode != null)
                return currentNode;

            //Ctd node
            return CtdOptions.CreateNewNode(xmlDocument, name, value, "//" + ContainerName, selectedContainer);
        }


    }
}
