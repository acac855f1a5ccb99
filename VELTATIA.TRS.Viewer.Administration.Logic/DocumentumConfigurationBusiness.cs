/*
 * Reads and writes the Documentum part of the viewer configuration, an XML string kept under the
 * "VELTATIA.Documentum.Config" entry with a Configuration root holding a documentum section of
 * volume elements. GetDmsConfigureElement creates that entry the first time it is missing, then
 * parses it into a fresh document on every call. SaveSetting finds or creates the volume, sets its
 * Webtop Server, Port and Url values, and writes the whole owning document back through
 * UpdateConfig. GetWebtopInformation reads a per-volume string through the database access object
 * instead of the XML.
 */
namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    using VELTATIA.TRS.Viewer.Administration.Interface;
    using VELTATIA.TRS.Viewer.Common.DataAccess;
    using VELTATIA.TRS.Viewer.Entity;
    using VELTATIA.TRS.Viewer.UserManagement.Entity;
    using VELTATIA.TRS.Viewer.Utilities;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using System.Xml.XPath;
    /// <summary>
    /// DocumentumConfigurationBusiness
    /// </summary>
    public class DocumentumConfigurationBusiness : BaseConfig, IDocumentumConfigurationBusiness
    {
        /// <summary>
        /// _dmsVolume
        /// </summary>
        private List<XElement> _dmsVolume = null;
        /// <summary>
        /// _dBAccess
        /// </summary>
        private IConfigDBAccess _dBAccess = null;
        /// <summary>
        /// DocumentumConfigurationBusiness
        /// </summary>
        /// <param name="dbAccess"></param>
        /// <param name="user"></param>
        public DocumentumConfigurationBusiness(IConfigDBAccess dbAccess, TrsVwrUser user) : base(dbAccess, user)
        {
            _dmsVolume = GetDmsConfig();
            _dbAccess = dbAccess;
        }
        /// <summary>
        /// CreateDocbaseSetting
        /// </summary>
        /// <param name="docBase"></param>
        /// <param name="dmsSectionElement"></param>
        /// <returns></returns>
        private XElement CreateDocbaseSetting(string docBase, XElement dmsSectionElement)
        {
            // Builds a volume with value=docBase holding Webtop with Server, Port and Url
            // children, each with an empty value attribute, so SaveSetting's Webtop/Server and
            // Webtop/Port lookups always find a target. Adding it to the section ties it to that
            // section's parsed document, which SaveSetting later saves through
            // volumeElement.Document.
            XElement volumeElement = new XElement("volume");
            XAttribute attribute = new XAttribute("value", docBase);
            volumeElement.Add(attribute);
            dmsSectionElement.Add(volumeElement);
            XElement webtopElement = new XElement("Webtop");
            volumeElement.Add(webtopElement);
            XElement serverElement = new XElement("Server");
            webtopElement.Add(serverElement);
            attribute = new XAttribute("value", string.Empty);
            serverElement.Add(attribute);
            XElement portElement = new XElement("Port");
            attribute = new XAttribute("value", string.Empty);
            portElement.Add(attribute);
            webtopElement.Add(portElement);
            XElement urlElement = new XElement("Url");
            attribute = new XAttribute("value", string.Empty);
            urlElement.Add(attribute);
            webtopElement.Add(urlElement);
            return volumeElement;
        }
        /// <summary>
        /// GetWebtopInformation
        /// </summary>
        /// <param name="volume"></param>
        /// <returns></returns>
        public string GetWebtopInformation(string volume)
        {
            // An empty string, not null, is returned when no matching VELVOVOConfig row exists;
            // otherwise the stored StringValue is returned unchanged.
            string xmlString = string.Empty;
            VELVOVOConfig velvovoConfig = _dbAccess.GetVELVOVOConfigByNameAndValue(volume, "VELTATIA.Documentum.Config");
            if (velvovoConfig != null)
            {
                xmlString = velvovoConfig.StringValue;
            }
            return xmlString;

        }
        /// <summary>
        /// GetDmsConfig
        /// </summary>
        /// <returns></returns>
        private List<XElement> GetDmsConfig()
        {
            List<XElement> dmsVolume = new List<XElement>();
            XElement dmsConfigureElement = GetDmsConfigureElement();
            // Null here means the missing entry could not be added, and the constructor stores
            // that null in _dmsVolume.
            if (dmsConfigureElement == null)
            {
                return null;
            }

            // Only direct volume children of the documentum section are collected, in document
            // order.
            IEnumerable<XElement> volumeElements = dmsConfigureElement.XPathSelectElements("volume");
            foreach (XElement ele in volumeElements)
            {
                dmsVolume.Add(ele);
            }
            return dmsVolume;
        }
        /// <summary>
        /// GetDmsConfigByVolumeName
        /// </summary>
        /// <param name="volumeName"></param>
        /// <param name="dmsConfigureElement"></param>
        /// <returns></returns>
        private XElement GetDmsConfigByVolumeName(string volumeName, XElement dmsConfigureElement)
        {
            XElement dmsElement = null;
            IEnumerable<XElement> volumeElements = dmsConfigureElement.XPathSelectElements("volume");
            foreach (XElement ele in volumeElements)
            {
                // The match on the value attribute is exact and case-sensitive, and the first
                // match wins, so "Docs" and "docs" count as different volumes.
                string name = VELTATIA.TRS.Viewer.Utilities.Util.GetAttributeValueInXmlNode(ele, "value");
                if (name.Equals(volumeName))
                {
                    dmsElement = ele;
                    break;
                }
            }
            // An unknown volume name is not an error: a blank volume is added to the section, so
            // saving settings for a new name creates its entry.
            if (dmsElement == null)
            {
                dmsElement = CreateDocbaseSetting(volumeName, dmsConfigureElement);
            }
            return dmsElement;
        }

        /// <summary>
        /// GetDmsConfigureElement
        /// </summary>
        /// <returns></returns>
        public XElement GetDmsConfigureElement()
        {
            // The entry is created on first use with an empty documentum section, so later XPath
            // lookups have a section to search.
            ConfigEntity cfg = GetConfigByConfigEntry("VELTATIA.Documentum.Config");
            if (cfg == null)
            {
                cfg = new ConfigEntity();
                cfg.ConfigEntry = "VELTATIA.Documentum.Config";
                cfg.ConfigType = ConfigType.XmlString;
                cfg.ConfigValue = "<Configuration><documentum></documentum></Configuration>";
                bool added = AddConfig(cfg);
                // If the default entry cannot be stored, callers get null. SaveSetting passes that
                // null straight into GetDmsConfigByVolumeName.
                if (!added)
                {
                    return null;
                }
            }
            string dmsConfig = cfg.ConfigValue;
            // The stored string is parsed again on every call, so each caller gets its own
            // document, and edits are kept only if that document is passed to UpdateConfig.
            XDocument dmsDoc = XDocument.Parse(dmsConfig);
            // XContainer.Element returns null when the root has no documentum child.
            XElement dmsSectionElement = dmsDoc.Root.Element("documentum");
            return dmsSectionElement;
        }
        /// <summary>
        /// SaveSetting
        /// </summary>
        /// <param name="webtopServer"></param>
        /// <param name="webtopPort"></param>
        /// <param name="webtopUrl"></param>
        /// <param name="volumeName"></param>
        /// <returns></returns>
        public bool SaveSetting(string webtopServer, string webtopPort, string webtopUrl, string volumeName)
        {
            // The section must be read first, because the volume must belong to it for
            // volumeElement.Document to reach the whole configuration when it is saved.
            XElement dmsConfigElement = GetDmsConfigureElement();
            XElement volumeElement = GetDmsConfigByVolumeName(volumeName, dmsConfigElement);
            volumeElement.XPathSelectElement("Webtop/Server").Attribute("value").Value = webtopServer;
            volumeElement.XPathSelectElement("Webtop/Port").Attribute("value").Value = webtopPort;
            // Volume entries stored without a Url element get one created with the given value.
            // Entries that already have one have only its value attribute overwritten.
            XElement urlElement = volumeElement.XPathSelectElement("Webtop/Url");
            if (urlElement == null)
            {
                XElement webtopElement = volumeElement.XPathSelectElement("Webtop");
                urlElement = new XElement("Url");
                XAttribute attribute = new XAttribute("value", webtopUrl);
                urlElement.Add(attribute);
                webtopElement.Add(urlElement);
                volumeElement.Add(webtopElement);
            }
            else
            {
                urlElement.Attribute("value").Value = webtopUrl;
            }

            // The whole document is serialized, so every volume in the section is rewritten
            // together with the one just edited.
            return UpdateConfig(volumeElement.Document);
        }

        private bool UpdateConfig(XDocument dmsConfig)
        {
            // The entry is read again so that an existing row is updated through the base class
            // rather than added a second time.
            ConfigEntity cfg = GetConfigByConfigEntry("VELTATIA.Documentum.Config");
            if (cfg == null)
            {
                cfg = new ConfigEntity();
                cfg.ConfigEntry = "GARVANEX.Caching.Interval";
                cfg.ConfigType = ConfigType.XmlString;
                cfg.ConfigValue = dmsConfig.ToString();
                return AddConfig(cfg);
            }
            else
            {
                cfg.ConfigType = ConfigType.XmlString;
                cfg.ConfigValue = dmsConfig.ToString();
                return base.UpdateConfig(cfg);
            }
        }
    }
}
