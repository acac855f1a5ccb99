using System;
using System.Linq;
using System.Xml;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Names of the regional metadata that link a submission to FirstDoc R&amp;D, and the region's
    /// FDRD metadata map, the file FdrdMetadataMap_{region}{version without dots}.xml of the region
    /// package (for example FdrdMetadataMap_us201.xml):
    /// <code>
    /// &lt;fdrd-metadata submission-type="..." submission-date="..."&gt;
    ///   &lt;submission-type value="..." fd-value="..."/&gt;
    ///   &lt;additional-metadata name="..." value-map="..." fd-field="..."/&gt;
    ///   &lt;value-map name="..."&gt;&lt;value value="..." fd-value="..."/&gt;&lt;/value-map&gt;
    /// &lt;/fdrd-metadata&gt;
    /// </code>
    /// </summary>
    public class FdrdMetadataVariable : IFdrdMetadataVariable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FdrdMetadataVariable));

        [Dependency]
        public Func<IXmlMetadataRepository> GetXmlMetadataRepository { get; set; }

        public string Docbase => "FdrdDocbase";
        public string ProductCode => "FdrdProductCode";
        public string Market => "FdrdMarket";
        public string HealthAuthority => "FdrdHealthAuthority";
        public string ApplicationType => "FdrdApplicationType";
        public string ApplicationNumber => "FdrdApplicationNumber";
        public string ApplicationNumberCode => "FdrdApplicationNumberCode";
        public string ApplicationDescription => "FdrdApplicationDescription";

        /// <summary>
        /// The FDRD submission type for the region's submission type; the region's own value when
        /// the map lists none.
        /// </summary>
        public string GetFdrdSubmissionType(string subType, string region, string version)
        {
            var map = GetMap(region, version)?.DocumentElement;
            var entry = map?.SelectNodes("submission-type").OfType<XmlElement>()
                .FirstOrDefault(e => string.Equals(e.GetAttribute("value"), subType, StringComparison.OrdinalIgnoreCase));
            return entry != null ? entry.GetAttribute("fd-value") : subType;
        }

        /// <summary>
        /// Name of the regional metadata that holds the submission type; null without a map.
        /// </summary>
        public string GetSubmissionTypeVariable(string region, string version)
        {
            return GetMap(region, version)?.DocumentElement?.GetAttribute("submission-type");
        }

        public string GetSubmissionTypeVariable(INodeGroup regionalNodeGroup)
        {
            return GetSubmissionTypeVariable(regionalNodeGroup.Template.Type, regionalNodeGroup.Template.Version);
        }

        /// <summary>
        /// Name of the regional metadata that holds the submission date; null without a map.
        /// </summary>
        public string GetSubmissionDateVariable(INodeGroup regionalNodeGroup)
        {
            return GetMap(regionalNodeGroup.Template.Type, regionalNodeGroup.Template.Version)?.DocumentElement?.GetAttribute("submission-date");
        }

        /// <summary>
        /// The metadata sent to FDRD besides the fixed attributes; null without a map.
        /// </summary>
        public XmlNodeList GetFdrdAdditionalMetadata(string region, string version)
        {
            return GetMap(region, version)?.DocumentElement?.SelectNodes("additional-metadata");
        }

        /// <summary>
        /// The FDRD value for a metadata value through the named value map; the value itself when
        /// the map has no entry for it.
        /// </summary>
        public string GetFdrdMetadata(string metadataMapValue, string metadataValue, string region, string version)
        {
            var map = GetMap(region, version)?.DocumentElement;
            var entry = map?.SelectNodes("value-map").OfType<XmlElement>()
                .Where(m => m.GetAttribute("name") == metadataMapValue)
                .SelectMany(m => m.SelectNodes("value").OfType<XmlElement>())
                .FirstOrDefault(v => string.Equals(v.GetAttribute("value"), metadataValue, StringComparison.OrdinalIgnoreCase));
            return entry != null ? entry.GetAttribute("fd-value") : metadataValue;
        }

        private XmlDocument GetMap(string region, string version)
        {
            string fileName = $"FdrdMetadataMap_{region?.ToLower()}{version?.Replace(".", string.Empty)}.xml";
            try
            {
                return GetXmlMetadataRepository().GetTemplateXml(fileName);
            }
            catch (Exception ex)
            {
                // A region without FDRD support has no map.
                if (Log.IsDebugEnabled) Log.Debug("No FDRD metadata map " + fileName, ex);
                return null;
            }
        }
    }
}
