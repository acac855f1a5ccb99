/*
 * Turns a region XML file from the DMS repository into HTML by applying the stylesheet named by
 * the first processing instruction's href. It falls back to the raw XML text when no stylesheet is
 * declared or the transform fails. BuildXml reads a semicolon-separated section list from the
 * region package settings and calls ParseXmlToHtml only for a listed section. The repository and
 * object generator are created on first use from injected factories.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class XMLNode : IXMLNode, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }
        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }
        [Dependency]
        public Func<IDmsMetaRepository> CreateDmsRepo { get; set; }
        /// <summary>
        /// Created once from CreateDmsRepo on the first DmsRepo read, so later calls reuse one
        /// repository and Dispose can tell whether one exists.
        /// </summary>
        private Lazy<IDmsMetaRepository> _dmsRepo;
        public IDmsMetaRepository DmsRepo
        {
            get
            {
                if (_dmsRepo == null && CreateDmsRepo != null)
                {
                    _dmsRepo = new Lazy<IDmsMetaRepository>(CreateDmsRepo);
                }
                return _dmsRepo.Value;
            }
        }
        protected abstract string Region { get; set; }
        protected abstract string Version { get; set; }
        private IObjectGenerator _objectGenerator;
        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }
        public IObjectGenerator ObjectGeneratorInstance
        {
            get
            {
                // A null result from the factory leaves the field null, so the next read invokes
                // the factory again.
                if (_objectGenerator == null && (object)CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator.Invoke();
                }
                return _objectGenerator;
            }
        }

        /// <summary>
        /// Writes the file to target, then returns HTML with isXmlContent false, or the XML text
        /// with isXmlContent true when no stylesheet is declared or the transform throws.
        /// </summary>
        public virtual string ParseXmlToHtml(DmsFile xmlFile, out bool isXmlContent, string region, string version, string target = "")
        {
            isXmlContent = false;
            var exportType = "xml";
            // Without a target, a unique path like SessionFolder/<guid>.xml is used, so relative
            // stylesheet paths resolve against the session folder.
            if (string.IsNullOrEmpty(target))
            {
                target = Path.Combine(GetServiceHelper.Value.LoginService.SessionFolder, Guid.NewGuid().ToString());
                target = $"{target}.{exportType}";
            }

            DmsRepo.FileGetFileWithContentType(xmlFile, exportType, target);
            var xml = XDocument.Load(target);
            // An instruction without href yields an empty string, and this deferred query is
            // re-run by each Count and First call.
            var styleSheets = xml.Nodes().Where(node => node.NodeType == XmlNodeType.ProcessingInstruction)
                .Select(n => Regex.Match(((XProcessingInstruction)n).Data, "href=\"(?<url>.*?)\"").Groups["url"].Value);
            string transformed = string.Empty;
            if (styleSheets.Count() > 0)
            {
                var styleSheetName = styleSheets.First();
                // A relative href such as style/a.xsl becomes <target folder>/style/a.xsl; an href
                // starting with http is kept as a URL.
                if (!styleSheetName.StartsWith("http"))
                {
                    var directory = Path.GetDirectoryName(target);
                    styleSheetName = Path.Combine(directory, styleSheetName);
                }

                try
                {
                    XDocument result = new XDocument();
                    using (XmlWriter xw = result.CreateWriter())
                    {
                        XmlReaderSettings xrs = new XmlReaderSettings
                        {
                            DtdProcessing = DtdProcessing.Parse,
                            ConformanceLevel = ConformanceLevel.Auto,
                            XmlResolver = null,
                        };

                        XslCompiledTransform xslt = new XslCompiledTransform();
                        // If the stylesheet is not next to the XML, the original href is looked up
                        // under <config folder>/StyleSheetTemplates/style/a.xsl.
                        if (!styleSheetName.StartsWith("http") && !File.Exists(styleSheetName))
                        {
                            var configuration = ObjectGeneratorInstance.GetConfiguration(region, version);
                            var dir = Path.GetDirectoryName(configuration.FilePath);
                            var styleSheetName2 = Path.Combine(dir, StyleSheetFolder, styleSheets.First());
                            styleSheetName = styleSheetName2;
                        }
                        // The reader settings apply to the stylesheet itself, and XmlUrlResolver
                        // resolves the files it imports or includes.
                        xslt.Load(XmlReader.Create(styleSheetName, xrs), XsltSettings.Default, new XmlUrlResolver());
                        xslt.Transform(xml.CreateReader(), xw);
                    }
                    transformed = result.ToString();
                    // Rewrites http links in src and href attributes of the output to https.
                    transformed = transformed.Replace("src=\"http://", "src=\"https://");
                    transformed = transformed.Replace("href=\"http://", "href=\"https://");
                }
                catch (Exception ex)
                {
                    // Any loading or transform failure is logged, and the raw XML is returned with
                    // isXmlContent set.
                    Log.Error(ex);
                    isXmlContent = true;
                    transformed = xml.ToString();
                }
            }
            else
            {
                isXmlContent = true;
                transformed = xml.ToString();
            }


            return transformed;
        }

        /// <summary>
        /// Disposes only a repository that DmsRepo already created.
        /// </summary>
        public void Dispose()
        {
            _dmsRepo?.Value?.Dispose();
        }

        #region Sections
        /// <summary>
        /// Please override this method for new version and region.
        /// </summary>
        /// <param name="regrion"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public virtual List<string> GetStyleSheetMergeSections(string regrion, string version)
        {
            var clientMefPackage = (GetTrsApplication().FindRegionMefPackage(regrion, version) as Common.Region.Core.Package.Interface.IClientMefPackage);
            var setting = clientMefPackage.Configuration.AppSettings.Settings["SectionMergeStylesheetXml"]?.Value;
            // A missing setting yields null, which makes BuildXml skip every section; "A;B" yields
            // ["A", "B"].
            return setting == null ? null : setting.Split(';').ToList();
        }
        /// <summary>
        /// To be able to see merged stylesheet for a specific section, 
        /// please override ISectionHelper (SectionHelper) in Region Specific.
        /// Please check another location (in Software with keyString Sectionize) to add a section for other regions.
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="section"></param>
        /// <returns></returns>
        public virtual string BuildXml(DmsFile xmlFile, string section, out bool isXmlContent, string target = "")
        {

            // Returns null with isXmlContent false when there is no section list or the section is
            // not in it; matching ignores case, so "m1" matches "M1".
            var sections = GetStyleSheetMergeSections(this.Region, this.Version);
            if (sections == null)
            {
                isXmlContent = false;
                return null;
            }
            var section1 = sections.FirstOrDefault(x => x.Equals(section, StringComparison.OrdinalIgnoreCase));
            if (section1 == null)
            {
                isXmlContent = false;
                return null;
            }
            return this.ParseXmlToHtml(xmlFile, out isXmlContent, this.Region, this.Version, target);

        }
        #endregion Sections
        /// <summary>
        /// Folder beside the region configuration file that is searched when the stylesheet is not
        /// found next to the XML; it can be overridden.
        /// </summary>
        public virtual string StyleSheetFolder { get; set; } = "StyleSheetTemplates";
    }
}
