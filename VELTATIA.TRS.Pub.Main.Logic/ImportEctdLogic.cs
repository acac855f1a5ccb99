using System;
using System.IO;
using System.Reflection;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using IODirectory = VELTATIA.TRS.Common.Win.IO.Directory;
using IOPath = VELTATIA.TRS.Common.Win.IO.Path;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    using log4net;
    using System.Linq;
    using global::Unity;

    /// <summary>
    ///   Provides all the required logic to the Import PUB page
    /// </summary>
    public class ImportEctdLogic : IImportEctdLogic
    {
        #region fields...
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IServiceHelper _serviceHelper;
        private IDmsHelperUtilities _dmsHelperUtilities;

        #endregion

        #region for helper

        /// <summary>
        /// Delegate that gets the service helper.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Returns The current service helper.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            // The delegate is called once, on first access, and its result is cached. The getter
            // stays null while no delegate is injected.
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<IDmsHelperUtilities> GetDmsHelper { get; set; }
        public IDmsHelperUtilities DmsHelperUtilities
        {
            get
            {
                if (_dmsHelperUtilities == null && GetDmsHelper != null)
                {
                    _dmsHelperUtilities = GetDmsHelper();
                }
                return _dmsHelperUtilities;
            }
        }

        /// <summary>
        /// Returns the current TrsApplication.
        /// </summary>
        public ITrsApplication GetTrsApplication()
        {
            return ApplicationLogic.Value.TrsApplication.Value;
        }

        [Dependency]
        public Func<string, IEctdObject> CreateEctdObject { get; set; }

        [Dependency]
        public Lazy<Common.Core.Logic.EctdApplicationDependency> ApplicationLogic { get; set; }

        #endregion

        #region...other methods...

        /// <summary>
        /// Replaces each known metadata placeholder with the configured "MetaDataReplaceValue". A
        /// blank or missing setting falls back to "[NULL]". Unknown placeholders are left as they
        /// are.
        /// </summary>
        public string CleanMetaData(string title)
        {
            var configRetrievalHelper = new ConfigRetrievalHelper();
            var cleanStringValue = configRetrievalHelper.GetStringConfig("MetaDataReplaceValue");

            if (cleanStringValue == null || cleanStringValue.Trim() == string.Empty)
            {
                cleanStringValue = "[NULL]";
            }

            if (title.IndexOf("${substance}", StringComparison.Ordinal) != -1)
            {
                title = title.Replace("${substance}", cleanStringValue);
            }
            if (title.IndexOf("${product-name}", StringComparison.Ordinal) != -1)
            {
                title = title.Replace("${product-name}", cleanStringValue);
            }
            if (title.IndexOf("${dosageform}", StringComparison.Ordinal) != -1)
            {
                title = title.Replace("${dosageform}", cleanStringValue);
            }
            if (title.IndexOf("${manufacturer}", StringComparison.Ordinal) != -1)
            {
                title = title.Replace("${manufacturer}", cleanStringValue);
            }
            if (title.IndexOf("${excipient}", StringComparison.Ordinal) != -1)
            {
                title = title.Replace("${excipient}", cleanStringValue);
            }
            if (title.IndexOf("${indication}", StringComparison.Ordinal) != -1)
            {
                title = title.Replace("${indication}", cleanStringValue);
            }

            return title;
        }

        public string FormatUriPath(string path)
        {
            // Turns a relative URI from the index into a backslash path rooted with a leading '\',
            // so "m1/eu/eu-regional.xml" becomes "\m1\eu\eu-regional.xml".
            return string.Format(@"\{0}", path.Replace("/", "\\"));
        }

        /// <summary>
        /// Returns the length of the numeric prefix of a node name, not counting the trailing '-'.
        /// Only the first part starting with "m" is accepted; after it, parts of one or two
        /// characters are kept while they are numeric or a single letter. Example:
        /// "m3-2-a-3-excipients" keeps "m3-2-a-3-", so 8 is returned. With no matching part the
        /// prefix is empty and -1 is returned, which callers treat as "no number in this name".
        /// </summary>
        public int GetIndexOfSplit(string title)
        {
            var parts = title.Split('-');
            var s = true;
            var nodeTitle = string.Empty;

            foreach (var j in parts)
            {
                if (j.StartsWith("m") && s)
                {
                    nodeTitle = nodeTitle + j + "-";
                    s = false;
                }
                else
                {
                    // Any part longer than two characters ends the prefix, even if it is numeric.
                    if (j.Length > 2)
                    {
                        break;
                    }

                    try
                    {
                        var num = int.Parse(j);
                    }
                    catch
                    {
                        // A non-numeric part of one character (such as "a") still belongs to the
                        // prefix, but two non-numeric characters end it.
                        if (j.Length > 1)
                        {
                            break;
                        }
                    }

                    nodeTitle = nodeTitle + j + "-";
                }
            }

            return nodeTitle.Length - 1;
        }

        public void GetMappingInfo(ref string title, ref string parentNode, ref string shortTitle, ref string number, XmlNode mappingNode, XmlNode ectdNode,
                                   IEctdObject ectdObject, string dtdVersion)
        {
            // The "title" attribute is required on the mapping node; a missing one throws.
            // shortTitle and parentShortTitle keep the values the caller passed in when absent.
            var ectdNodeTitle = mappingNode.Attributes["title"].Value;

            if (mappingNode.Attributes["shortTitle"] != null)
            {
                shortTitle = mappingNode.Attributes["shortTitle"].Value;
            }
            if (mappingNode.Attributes["parentShortTitle"] != null)
            {
                parentNode = mappingNode.Attributes["parentShortTitle"].Value;
            }

            // Parent and short titles can hold ${attribute} placeholders, which are filled from
            // the attributes of the eCTD node.
            if (parentNode.IndexOf("$", StringComparison.Ordinal) != -1)
            {
                parentNode = FormatMetaDataNodeTitle(parentNode, ectdNode, ectdObject, dtdVersion);
            }

            // The excipients node keeps its short title unformatted, placeholders included.
            if (shortTitle.IndexOf("$", StringComparison.Ordinal) != -1 && ectdNode.Name != "m3-2-a-3-excipients")
            {
                shortTitle = FormatMetaDataNodeTitle(shortTitle, ectdNode, ectdObject, dtdVersion);
            }

            title = ectdNodeTitle;
            if (title.IndexOf("$", StringComparison.Ordinal) != -1)
            {
                title = FormatMetaDataNodeTitle(title, ectdNode, ectdObject, dtdVersion);
            }

            number = mappingNode.Attributes["number"] != null ? mappingNode.Attributes["number"].Value : string.Empty;
        }

        /// <summary>
        /// Builds a dotted section number. When the name has its own prefix, the prefix is used
        /// with dashes turned into dots and the leading "m" dropped, so "m3-2-a-3-excipients" with
        /// index 8 gives "3.2.a.3". Without a prefix, the number is derived recursively from
        /// neighbouring nodes.
        /// </summary>
        public string GetNodeNumber(XmlNode xNode, int splitIndex)
        {
            var ectdFolderNode = xNode.Name;
            if (splitIndex == -1)
            {
                // An unnumbered node takes its previous sibling's number with the last part
                // increased by one, so "3.2.4" becomes "3.2.5". The recursion walks back through
                // earlier unnumbered siblings until a numbered one is found.
                if (xNode.PreviousSibling != null)
                {
                    var numberString = GetNodeNumber(xNode.PreviousSibling,
                                                     GetIndexOfSplit(xNode.PreviousSibling.Name));
                    if (numberString.Length == 0)
                    {
                        return string.Empty;
                    }

                    var indexOfDelimeter = numberString.LastIndexOf(".");
                    try
                    {
                        var realString = numberString.Substring(0, indexOfDelimeter);
                        var intString = numberString.Substring(indexOfDelimeter + 1,
                                                               numberString.Length - indexOfDelimeter - 1);
                        var num3 = int.Parse(intString);
                        num3 += 1;
                        realString = realString + "." + num3.ToString();
                        return realString;
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }

                // The first unnumbered child under a parent becomes the parent's number plus ".1".
                // If the parent has no number either, the result is ".1".
                if (xNode.ParentNode != null)
                {
                    var parentNumber = GetNodeNumber(xNode.ParentNode, GetIndexOfSplit(xNode.ParentNode.Name));
                    return parentNumber + ".1";
                }

                return string.Empty;
            }

            var auxString = ectdFolderNode.Substring(0, splitIndex);
            auxString = auxString.Replace('-', '.');
            if (auxString.StartsWith("m"))
            {
                return auxString.Remove(0, 1);
            }

            return auxString;
        }

        /// <summary>
        /// Formats the ectd node name to be suitable for an outline title.
        /// </summary>
        /// <example>
        /// e.g. m3-2a-3-excipients becomes "2a 3 Excipients"
        /// </example>
        public string GetOutlineTitle(XmlNode ectdNode, int splitIndex)
        {
            var ectdFolderNode = ectdNode.Name;

            if (splitIndex == -1)
            {
                return ectdFolderNode;
            }

            var auxString = ectdFolderNode.Substring(splitIndex, ectdFolderNode.Length - splitIndex);
            auxString = auxString.Replace('-', ' ');

            var finalOutline = string.Empty;
            var lastCharSpace = false;

            foreach (var c in auxString)
            {
                if (c == ' ')
                {
                    lastCharSpace = true;
                    finalOutline += c.ToString();
                }
                else if (lastCharSpace)
                {
                    lastCharSpace = false;
                    var charUpper = char.ToUpper(c);
                    finalOutline += charUpper.ToString();
                }
                else
                {
                    finalOutline += c.ToString();
                }
            }

            return finalOutline.Trim();
        }
        /// <summary>
        /// Downloads index.xml into the session folder, finds the region from the first m1 leaf
        /// href, then reads the version from the regional file's root attribute. Region and version
        /// stay empty if any step finds nothing. Both files overwrite fixed names in the session
        /// folder.
        /// </summary>
        public void GetRegionAndVersion(DmsFile dmsIndexFile, out string region, out string version)
        {
            region = "";
            version = "";
            var fileDms = dmsIndexFile;
            var tempFilePath = Path.Combine(ServiceHelper.LoginService.SessionFolder, "index.xml");
            if (!IODirectory.Exists(ServiceHelper.LoginService.SessionFolder))
            {
                IODirectory.CreateDirectory(ServiceHelper.LoginService.SessionFolder);
            }

            using (var dmsServices = ServiceHelper.GetDmsMetaRepository())
            {
                dmsServices.FileGetFileWithContentType(dmsIndexFile, dmsServices.VolumeDosExt2ContentType(dmsIndexFile.Volume, "xml")[0], tempFilePath);
            }

            // A null XmlResolver stops the loader from fetching external DTDs or entities
            // referenced by the file.
            var xmlDoc = new XmlDocument { XmlResolver = null };

            xmlDoc.Load(tempFilePath);
            var ectd = CreateEctdObject(dmsIndexFile.FullPath);
            var m1Node = xmlDoc.SelectSingleNode("/*/m1-administrative-information-and-prescribing-information");
            if (m1Node == null)
                return;

            var leafNode = m1Node.SelectSingleNode("leaf");

            if (leafNode == null || leafNode.Attributes["xlink:href"] == null)
            {
                return;
            }
            var href = leafNode.Attributes["xlink:href"].Value;
            ectd.SetRegion(href);
            // An X_Schema result leaves both outputs empty.
            if (ectd.RegionNameFromXMLFile == EctdRegion.X_Schema.ToString())
                return;

            region = ectd.RegionNameFromXMLFile.ToUpper();
            var dtdVersion = Path.Combine(ServiceHelper.LoginService.SessionFolder, "regional.xml");

            using (var dmsServices = ServiceHelper.GetDmsMetaRepository())
            {
                // The href is relative to the folder that holds index.xml, so the regional file is
                // resolved from the index file's parent folder.
                var copyParentFolder = dmsServices.ObjectGetParent(fileDms) as DmsFolder;
                var regionalFileDms = dmsServices.FolderGetDmsFileFromPath(copyParentFolder, FormatUriPath(href), string.Empty);
                var contentType = new ContentTypeUtils().DosExtToContentTypes("xml")[0].Value;

                dmsServices.FileGetFileWithContentType(regionalFileDms, contentType, dtdVersion);
            }

            var xmlD = new XmlDocument { XmlResolver = null };

            xmlD.Load(dtdVersion);
            var docElement = xmlD.DocumentElement;

            // dtd-version is preferred over schema-version. If neither exists, the version stays
            // empty.
            if (docElement?.Attributes?["dtd-version"] != null)
            {
                version = docElement.Attributes["dtd-version"].Value;
            }
            else if (docElement?.Attributes?["schema-version"] != null)
            {
                version = docElement.Attributes["schema-version"].Value;
            }

            // If no matching version is known to the application, the error is logged and the raw
            // version read from the file is kept.
            try
            {
                var fromTrsApplication = GetTrsApplication().FindRegionVersion(region, version);
                version = fromTrsApplication;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// An href is treated as regional when it does not start with any module prefix from "m1"
        /// to "m5".
        /// </summary>
        public bool IsRegionalHref(string href)
        {
            return
                !href.StartsWith("m1") &&
                !href.StartsWith("m2") &&
                !href.StartsWith("m3") &&
                !href.StartsWith("m4") &&
                !href.StartsWith("m5");
        }

        /// <summary>
        /// Same download and read steps as GetRegionAndVersion, but the region is the name of the
        /// folder that holds the regional file. For "m1/us/us-regional.xml" the region is "us". The
        /// version is not mapped through the application here, and any failure is logged, leaving
        /// whatever values were already set.
        /// </summary>
        public void ParseRegionAndVersionByIndex(DmsFile dmsIndexFile, out string region, out string version)
        {
            region = "";
            version = "";
            try
            {
                var fileDms = dmsIndexFile;
                var tempFilePath = Path.Combine(ServiceHelper.LoginService.SessionFolder, "index.xml");
                if (!IODirectory.Exists(ServiceHelper.LoginService.SessionFolder))
                {
                    IODirectory.CreateDirectory(ServiceHelper.LoginService.SessionFolder);
                }

                using (var dmsServices = ServiceHelper.GetDmsMetaRepository())
                {
                    dmsServices.FileGetFileWithContentType(dmsIndexFile, dmsServices.VolumeDosExt2ContentType(dmsIndexFile.Volume, "xml")[0], tempFilePath);
                }

                var xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.Load(tempFilePath);

                var m1Node = xmlDoc.SelectSingleNode("/*/m1-administrative-information-and-prescribing-information");
                if (m1Node == null)
                    return;

                var leafNode = m1Node.SelectSingleNode("leaf");

                if (leafNode == null || leafNode.Attributes["xlink:href"] == null)
                {
                    return;
                }
                var href = leafNode.Attributes["xlink:href"].Value;
                region = IOPath.GetDirectoryName(href).Split(new[] { IOPath.AltDirectorySeparatorChar }).LastOrDefault();
                if (string.IsNullOrWhiteSpace(region))
                {
                    return;
                }

                var dtdVersion = Path.Combine(ServiceHelper.LoginService.SessionFolder, "regional.xml");
                using (var dmsServices = ServiceHelper.GetDmsMetaRepository())
                {
                    var copyParentFolder = dmsServices.ObjectGetParent(fileDms) as DmsFolder;
                    var regionalFileDms = dmsServices.FolderGetDmsFileFromPath(copyParentFolder, FormatUriPath(href), string.Empty);
                    var contentType = new ContentTypeUtils().DosExtToContentTypes("xml")[0].Value;

                    dmsServices.FileGetFileWithContentType(regionalFileDms, contentType, dtdVersion);
                }

                var xmlD = new XmlDocument { XmlResolver = null };
                xmlD.Load(dtdVersion);
                var docElement = xmlD.DocumentElement;

                if (docElement?.Attributes?["dtd-version"] != null)
                {
                    version = docElement.Attributes["dtd-version"].Value;
                }
                else if (docElement?.Attributes?["schema-version"] != null)
                {
                    version = docElement.Attributes["schema-version"].Value;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Returns null when there is no root element or the root has no namespace. Otherwise it
        /// returns the root's xmlns attribute, which is an empty string when the namespace comes
        /// only from a prefix.
        /// </summary>
        public string TargetNamespace(XmlDocument xmlDoc)
        {
            if (xmlDoc == null || xmlDoc.DocumentElement == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(xmlDoc.DocumentElement.NamespaceURI))
            {
                return null;
            }

            return xmlDoc.DocumentElement.GetAttribute("xmlns");
        }

        private string FormatMetaDataNodeTitle(string title, XmlNode ectdNode, IEctdObject ectdObject, string dtdVersion)
        {
            foreach (XmlAttribute attribute in ectdNode.Attributes)
            {
                var attributeValue = attribute.Value;
                // The region package is looked up again for each attribute. When it provides no
                // import logic, the raw attribute value is used.
                var importectdlogic = ((IClientMefPackage)this.GetTrsApplication().FindRegionMefPackage(ectdObject.RegionNameFromXMLFile, dtdVersion)).PubImportEctdLogic;

                if (importectdlogic != null)
                {
                    attributeValue = importectdlogic.GetCountryLang(ectdNode, attribute, title);
                }

                // An empty attribute value is replaced with "[Empty]" first, so the replacement on
                // the next line finds no placeholder left.
                if (attributeValue.Trim() == string.Empty)
                {
                    title = title.Replace("${" + attribute.Name + "}", "[Empty]");
                }

                title = title.Replace("${" + attribute.Name + "}", attributeValue);
            }

            return title;
        }
    }
    #endregion
}
