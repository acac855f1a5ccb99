using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using System.Configuration;
using Unity;

namespace VELTATIA.TRS.eCTD.Placeholder.Logic
{
    /// <summary>
    /// Locates placeholder definition files for a submission and merges client-region placeholder
    /// entries with generic ones.
    /// </summary>
    public class ImportPlaceholderTemplateLogic
    {
        private const string KeyAttribute = "templatenodeid";

        /// <summary>
        /// This value is used when there is not clientIchPlaceHolder for the ich region module.
        /// </summary>
        private const string DefaultPlaceHoder = "Placeholder.xml";

        /// <summary>
        /// Current property service
        /// </summary>
        public IPropertyService _propertyService { get; set; }

        /// <summary>
        /// Gets or sets the attribute which to store the xml doc object.
        /// </summary>
        public XmlDocument _doc { get; set; }

        /// <summary>
        /// Gets or sets the attribute to check whether the sub mitting TOC in ELNEREN is supported for the regional module.
        /// </summary>
        public bool _isElnerenSupported { get; set; }

        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<ICommon> CreateCommon { get; set; }

        public virtual void GetFileNameAndTitleForSpecificRegion(IFolderObject currentfolder, XmlNode x, ref string fileName, ref string title)
        {
            // Throws if no regional package is found for the submission's region and version; a
            // package without placeholder logic leaves both values unchanged.
            var importPlaceholderTemplateLogic = ((VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)TrsApplication.Value.FindRegionMefPackage(currentfolder.Submission.Region, currentfolder.Submission.Version)).EctdImportPlaceholderTemplate;
            if (importPlaceholderTemplateLogic != null)
            {
                fileName = importPlaceholderTemplateLogic.ImportFileNamePlaceholder(fileName, x, currentfolder, GetServiceHelper.Invoke().LoginService);
                // Receives the file name already adjusted on the line above.
                title = importPlaceholderTemplateLogic.ImportTitlePlaceholder(fileName, title, x, currentfolder, GetServiceHelper.Invoke().LoginService);
            }
        }

        /// <summary>
        /// Contruct the file path for specific region.
        /// </summary>
        /// <param name="filePath">Full ELNEREN path (including the file name)</param>
        /// <param name="FilePaths">The candidate string collection which including all the specific region ELNEREN file path (including the file name).</param>
        public virtual void CombineFilePath(ISubmission sub, out string filePath, ref ArrayList filePaths)
        {
            // All ICH-EAEU template types share one placeholder prefix.
            string region = sub.IchNodeGroup.Template.Type.StartsWith("ICH-EAEU") ? "ICH-EAEU" : sub.IchNodeGroup.Template.Type;
            string ichModulePrefix = region + "-" + sub.IchNodeGroup.Template.Version + "-";
            string placeholderPath = ConfigurationManager.AppSettings["PlaceHoldersPath"];
            var clientRegionPackage = TrsApplication.Value.FindRegionMefPackage(sub.Region, sub.RegionalNodeGroup.Template.Version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
            var clientIchPackage = TrsApplication.Value.FindIchMefPackage(sub.IchNodeGroup.Template.Version) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;

            if (clientRegionPackage != null && clientIchPackage != null)
            {
                // The regional file name follows the form region-version-Placeholder.xml and the
                // ICH file the form type-version-Placeholder.xml, both under the configured
                // PlaceHoldersPath folder.
                filePath = Path.Combine(clientRegionPackage.DirectoryPath, placeholderPath, sub.Region + "-" + sub.RegionalNodeGroup.Template.Version + "-Placeholder.xml");
                filePaths.Add(Path.Combine(clientIchPackage.DirectoryPath, placeholderPath, ichModulePrefix + DefaultPlaceHoder));
            }
            else
            {
                // Without both packages, only the default file in the application base folder is
                // used and no candidate is added.
                filePath = new Util().UriCombine(AppDomain.CurrentDomain.BaseDirectory, DefaultPlaceHoder);
            }
        }

        /// <summary>
        /// Get the placeholder nodes based on the given regional nodegroup definition.
        /// </summary>
        /// <param name="region">The region id</param>
        /// <param name="version">The DTD version</param>
        /// <returns>The selected nodes</returns>
        public virtual IEnumerable GetPlaceholderNodes(string region, string version)
        {
            // Generic entries are those missing either ClientRegion or version.
            var applyGenericNodes = _doc.SelectNodes("/ectdxpress-placeholder/placeholders/placeholder[not(@ClientRegion) or not(@version)]");
            // Region and version are inserted into the XPath unescaped, so a value containing a
            // quote breaks the query.
            var applyClientRegionNodes = _doc.SelectNodes("/ectdxpress-placeholder/placeholders/placeholder[@ClientRegion='" + region + "' and @version='" + version + "']");

            // With no client-specific entries the generic set is returned unfiltered, so entries
            // without a key are kept on this path only.
            if (applyClientRegionNodes != null && applyClientRegionNodes.Count == 0)
                return applyGenericNodes;

            var appliedKeys = new ArrayList();
            var placeholderNodes = new ArrayList();
            // Client entries are added first, so they take precedence over generic entries with
            // the same key.
            FilterPlaceholderNodes(placeholderNodes, appliedKeys, applyClientRegionNodes);
            FilterPlaceholderNodes(placeholderNodes, appliedKeys, applyGenericNodes);

            return placeholderNodes;
        }

        private void FilterPlaceholderNodes(ArrayList placeholderNodes, ArrayList existedKeys, IEnumerable sourceNodes)
        {
            if (placeholderNodes == null || existedKeys == null || sourceNodes == null)
                return;

            foreach (XmlNode node in sourceNodes)
            {
                // Entries with no key are dropped, and only the first entry for each key is kept.
                var itemKey = GetPlaceholderItemKey(node);
                if (StringHelper.IsNullOrEmpty(itemKey, true))
                    continue;

                if (existedKeys.Contains(itemKey))
                    continue;

                existedKeys.Add(itemKey);
                placeholderNodes.Add(node);
            }
        }

        /// <summary>
        /// The key joins the values of templatenodeid, country and language in document order, e.g.
        /// "n1 DE de"; null when templatenodeid is absent.
        /// </summary>
        private string GetPlaceholderItemKey(XmlNode node)
        {
            if (node == null)
                return null;

            var attributes = node.Attributes;
            var allMatchedAttrs = attributes.OfType<XmlAttribute>().Where(attr => _mandatoryAttributes.Contains(attr.Name));
            if (allMatchedAttrs == null || allMatchedAttrs.Count() == 0)
                return null;

            if (!allMatchedAttrs.Any(attr => String.Compare(attr.Name, KeyAttribute, StringComparison.InvariantCulture) == 0))
                return null;

            return string.Join(" ", allMatchedAttrs.Select(attr => attr.Value).ToArray());
        }

        private readonly List<string> _mandatoryAttributes = new List<string>() { "templatenodeid", "country", "language" };

        /// <summary>
        ///  Check whether the current elneren node is the folder as the regional document which the non-English Pi document has been submitted to it.
        /// </summary>
        /// <param name="country">The country code</param>
        /// <param name="language">Language</param>
        /// <param name="doctype">The doc type</param>
        /// <param name="templateNodeId">The elneren node id</param>
        /// <returns>True or False</returns>
        public virtual bool IsPiDocCountryFolder(IFolderObject folder, string country, string language, string doctype, string templateNodeId)
        {
            // Throws if no regional package is found; returns false when the package has no
            // placeholder logic.
            var importPlaceholderTemplateLogic = ((VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)TrsApplication.Value.FindRegionMefPackage(folder.Submission.Region, folder.Submission.Version)).EctdImportPlaceholderTemplate;
            if (importPlaceholderTemplateLogic != null)
                return importPlaceholderTemplateLogic.IsPiDocCountryFolder(folder, country, language, doctype, templateNodeId);

            return false;
        }

        public virtual bool IsSupportCheckPiDocCountryFolder(IFolderObject folder)
        {
            var importPlaceholderTemplateLogic = ((VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)TrsApplication.Value.FindRegionMefPackage(folder.Submission.Region, folder.Submission.Version)).EctdImportPlaceholderTemplate;
            if (importPlaceholderTemplateLogic != null)
                return importPlaceholderTemplateLogic.IsSupportCheckPiDocCountryFolder(folder);
            return false;
        }
    }
}
