/*
 * Reads the regional navigation criteria once, on first use of the lazily created singleton, from
 * the XML file at TemplatePath.NavigateByRegional. Each "regional" element becomes a
 * RegionalCriteria built from its attribute-value, name and version attributes. If the file is
 * missing or fails to load, RegionalCriterias stays null, and only a load failure is logged. The
 * criteria come from an iterator over the loaded XDocument, so each enumeration walks the document
 * again and yields new objects.
 */
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Configuration;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Dossier.Logic
{
    public class NavigateDossierByRegionalConfiguration
    {
        #region Fields

        /// <summary>
        /// Null when the file is absent or cannot be loaded, so readers of RegionalCriterias must
        /// check for null before enumerating.
        /// </summary>
        IEnumerable<RegionalCriteria> _navigateConfigurations;
        private const string Regional = "regional";
        private const string Name = "name";
        private const string Version = "version";
        private const string AttributeValue = "attribute-value";
        private static log4net.ILog _log = LogManager.GetLogger(typeof(NavigateDossierByRegionalConfiguration));
        #endregion

        #region Properties

        public static NavigateDossierByRegionalConfiguration Instance { get { return _lazy.Value; } }

        public IEnumerable<RegionalCriteria> RegionalCriterias { get { return _navigateConfigurations; } }

        #endregion
        #region Constructors

        private NavigateDossierByRegionalConfiguration()
        {
            if (_navigateConfigurations == null)
            {
                XDocument xDocument = GetXDocument(TemplatePath.NavigateByRegional);
                if (xDocument != null)
                {
                    _navigateConfigurations = LoadRegionalConfigs(xDocument);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Descendants matches "regional" elements at any depth, in document order, by local name
        /// with no namespace. A document with none yields an empty sequence rather than null.
        /// </summary>
        IEnumerable<RegionalCriteria> LoadRegionalConfigs(XDocument xDocument)
        {
            if (xDocument != null)
            {
                var elements = xDocument.Descendants(Regional);
                foreach (var element in elements)
                {
                    yield return new RegionalCriteria
                    {
                        AttributeValue = GetAttributeValue(element, AttributeValue),
                        Name = GetAttributeValue(element, Name),
                        Version = GetAttributeValue(element, Version),
                    };
                }
            }
        }

        private string GetAttributeValue(XElement element, string name)
        {
            var attribute = element.Attribute(name);
            // A missing attribute gives an empty string, so the three criteria properties are
            // never null, and present values are trimmed.
            return attribute != null ? attribute.Value.Trim() : string.Empty;
        }

        private XDocument GetXDocument(string path)
        {
            XDocument xDocument = null;
            try
            {
                if (File.Exists(path))
                {
                    xDocument = XDocument.Load(path);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to load Navigate Regional Criteria configuration", ex);
            }
            return xDocument;
        }
        #endregion

        #region LazyInit
        /// <summary>
        /// Lazy&lt;T&gt; initialises thread-safely by default, so the constructor and file read run
        /// once even when first accesses happen together.
        /// </summary>
        static readonly Lazy<NavigateDossierByRegionalConfiguration> _lazy = new Lazy<NavigateDossierByRegionalConfiguration>(
            () => new NavigateDossierByRegionalConfiguration());
        #endregion
    }
}
