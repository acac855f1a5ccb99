/*
 * Holds hybrid publishing option values and finds their XML nodes under a HybridOptions container
 * element.
 */
using System;
using System.Xml;

namespace VELTATIA.TRS.Job.Logic.Automation
{
    public class AutoHybridOptions
    {
        public static readonly string ContainerName = "HybridOptions";

        public string Priority { get; set; }

        public string PrefixNumber { get; set; }

        public string ShortNodeTitles { get; set; }

        public string OutputMapping { get; set; }

        public string AttributeMapping { get; set; }


        /// <summary>
        /// Queries only when no container is selected or when HybridOptions is selected (an exact,
        /// case-sensitive match). For example, parentName "//PublishingOptions" with name
        /// "Priority" queries //PublishingOptions/HybridOptions/Priority.
        /// </summary>
        public XmlNode GetXmlNode(XmlDocument xmlDocument, string name, string parentName, string selectedContainer)
        {
            return ((string.IsNullOrEmpty(selectedContainer) || string.Equals(ContainerName, selectedContainer)) ? xmlDocument.SelectSingleNode(parentName + "/" + ContainerName + "/" + name) : null);
        }
    }
}
