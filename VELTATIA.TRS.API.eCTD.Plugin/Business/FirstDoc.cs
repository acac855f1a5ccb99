using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Fdrd.Metadata;
using VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// The FirstDoc regulatory data (FDRD) docbases the program's configuration names, and the
    /// regulatory applications of their products. Each docbase is an "add" element of the
    /// FdrdWebService section whose value is "url;docbase;settings", settings being
    /// "name=true|false" pairs (fdrdOnly, retrieveOnDemand, metadataEnable).
    /// </summary>
    public class FirstDoc
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string SectionName = "FdrdWebService";
        private const int DefaultTimeout = 100000;

        [Dependency]
        public Func<string, int, string, bool, string, string, bool, DocbaseEntry> CreateDocbaseEntry { get; set; }

        [Dependency]
        public Func<FdkProductRegulatoryApplicationData, ApplicationEntry> CreateApplicationEntry { get; set; }

        /// <summary>
        /// The FdrdWebService section of the program's configuration file; null when it has none.
        /// </summary>
        public Task<XmlElement> GetFdrdSection()
        {
            string configFilePath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            var config = new XmlDocument();
            try
            {
                config.Load(configFilePath);
            }
            catch (Exception ex)
            {
                Log.Warn("The configuration file could not be read for the FDRD docbases", ex);
                return Task.FromResult<XmlElement>(null);
            }
            return Task.FromResult(config.DocumentElement?[SectionName]);
        }

        /// <summary>
        /// The configured docbases whose metadata is enabled, in configuration order.
        /// </summary>
        public async Task<List<DocbaseEntry>> GetDocBase()
        {
            var docbases = new List<DocbaseEntry>();
            var section = await GetFdrdSection();
            if (section == null)
            {
                return docbases;
            }
            foreach (XmlElement element in section.SelectNodes("add"))
            {
                var parts = element.GetAttribute("value").Split(';');
                if (parts.Length < 2)
                {
                    continue;
                }
                var settings = ReadSettings(parts.Length > 2 ? parts[2] : string.Empty);
                if (!settings.TryGetValue("metadataEnable", out bool enabled) || !enabled)
                {
                    continue;
                }
                settings.TryGetValue("fdrdOnly", out bool fdrdOnly);
                bool retrieveOnDemand = !settings.TryGetValue("retrieveOnDemand", out bool onDemand) || onDemand;
                docbases.Add(CreateDocbaseEntry(parts[0], DefaultTimeout, parts[1], fdrdOnly, element.GetAttribute("userName"), element.GetAttribute("password"), retrieveOnDemand));
            }
            return docbases;
        }

        /// <summary>
        /// Whether FDRD metadata is offered at all: some docbase has it enabled.
        /// </summary>
        public async Task<bool> IsShowFdrd()
        {
            return (await GetDocBase()).Count > 0;
        }

        /// <summary>
        /// Whether the docbases' dictionaries and products are read when first needed rather than
        /// all at once; true unless a docbase turns it off.
        /// </summary>
        public async Task<bool> IsRetrieveOnDemand()
        {
            var docbases = await GetDocBase();
            return docbases.All(docbase => docbase.RetrieveOnDemand);
        }

        /// <summary>
        /// The regulatory applications of a product, from its regulatory data; empty without a
        /// product.
        /// </summary>
        public List<ApplicationEntry> GetApplicationByProduct(ProductEntry product)
        {
            if (product?.Regulatory == null)
            {
                return new List<ApplicationEntry>();
            }
            return product.Regulatory
                .Where(regulatory => regulatory?.applications != null)
                .SelectMany(regulatory => regulatory.applications)
                .Select(application => CreateApplicationEntry(application))
                .ToList();
        }

        private static Dictionary<string, bool> ReadSettings(string settings)
        {
            var result = new Dictionary<string, bool>(StringComparer.Ordinal);
            foreach (var setting in settings.Split(','))
            {
                var pair = setting.Split('=');
                if (pair.Length == 2 && bool.TryParse(pair[1].Trim(), out bool value))
                {
                    result[pair[0].Trim()] = value;
                }
            }
            return result;
        }
    }
}
