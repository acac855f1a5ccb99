using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Win.IO;
using Unity;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using IClientMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper
{
    /// <summary>
    /// Provides utilities for operations on ELNEREN file content.
    /// </summary>
    public class ElnerenUtility : IElnerenUtility, IDisposable
    {
        /// <summary>
        /// xml doc file tag - for cached file tag info based on the file tag xml.
        /// </summary>
        private XmlDocument _xmlDocFT;

        /// <summary>
        /// The MEF module's package
        /// </summary>
        private IClientMefPackage _mefPackage;

        /// <summary>
        /// Creates a new instance of <see cref="ElnerenUtility"/>.
        /// </summary>
        public ElnerenUtility()
        {
        }

        /// <summary>
        /// Loads the file tags from the "defaultSupportedValidValues.xml" (from the configured configuration).
        /// This configured file is specified in the "ELNEREN DTD Useful File Info" section of the
        /// file-tag <.TRSPackageInfo file> associated to the configuration in use.
        /// </summary>
        private void LoadFileTags()
        {
            // Both values come from the package of the first non-outdated DTD version; the file
            // name is resolved relative to that package's directory.
            // The document is assigned before loading, so a failed load is never retried for the
            // life of this instance; without an ELNEREN DTD package it stays empty (no file tags).
            _xmlDocFT = new XmlDocument();
            if (GetMefPackage() == null)
                return;
            string defaultSupportedValidValuesXml = GetMefPackage().CommonElnerenFuncDtd.DefaultSupportedValidValuesXml;
            string directoryPath =  GetMefPackage().DirectoryPath;

            string fileTagXmlFilePath = System.IO.Path.Combine(directoryPath, defaultSupportedValidValuesXml);
            try
            {
                // A missing or malformed file leaves an empty document, so every lookup returns
                // nothing instead of throwing; the document is not null afterwards, so loading is
                // not retried.
                _xmlDocFT.Load(fileTagXmlFilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds an XPath string literal for the specified value, quoting it safely.
        /// </summary>
        /// <param name="value">The value to quote.</param>
        /// <returns>The XPath literal.</returns>
        private static string ToXPathLiteral(string value)
        {
            // A null value becomes the empty literal, so the lookup matches only nodes whose
            // attribute is empty.
            if (value == null) return "''";
            // Values without apostrophes get single quotes; values with apostrophes but no double
            // quotes get double quotes instead.
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            // An XPath 1.0 literal cannot escape quotes, so a value holding both kinds is split at
            // each apostrophe and rejoined with concat(): a'b"c becomes concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Gets the INFO [.region type] attribute name to use. If "null" or an empty string, then "info-type" is used.
        /// </summary>
        private string InfoTypeAttributeName
        {
            get
            {
                return GetMefPackage().CommonElnerenFuncDtd.DefaultInfoTypeAttributeName;
            }
        }

        /// <summary>
        /// Determines it the specified fileTagValue based on the .region value.
        /// </summary>
        /// <param name="fileTagValue"></param>
        /// <param name="region">The value in the ISO file for the &lt;ISO-regional-information&gt; element attribute or the DTD file variable "REGION". This is currently an enum value such as "EU" or "US" or "JP".</param>
        /// <returns></returns>
        public bool IsValidFileTag(string fileTagValue, string region)
        {
            // The file tag document is loaded on first use and then cached until Dispose clears
            // it.
            if (_xmlDocFT == null) LoadFileTags();

            XmlNodeList xmlNodeList = null;

            try
            {
                string infoTypeAttributeName = InfoTypeAttributeName;
                // An empty configured name falls back to the default "info-type" attribute; the
                // same fallback is repeated wherever the region attribute is read.
                infoTypeAttributeName = string.IsNullOrEmpty(infoTypeAttributeName) ? "info-type" : infoTypeAttributeName; //INFO [.REGION TYPE]
                xmlNodeList = _xmlDocFT.SelectNodes("//file-tag/*[@value=" + ToXPathLiteral(fileTagValue) + "]");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // A tag matches when its region attribute is "ich" (valid everywhere) or
                    // equals the region in lower case. A node without the attribute, or a null
                    // region, throws and is swallowed below, so the result is false.
                    if (xmlNode.Attributes[infoTypeAttributeName].Value == "ich" || xmlNode.Attributes[infoTypeAttributeName].Value == region.ToLower())
                        return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified Site ID is valid (alphanumeric only).
        /// </summary>
        /// <param name="siteID">The site ID.</param>
        /// <returns><c>true</c> if the specified Site ID is valid; otherwise, <c>false</c>.</returns>
        public bool IsValidSiteID(string siteID)
        {
            // A hyphen is turned into a letter before the check, so hyphens are accepted while all
            // other non-alphanumerics are rejected; "AB-12" is valid, "AB_12" is not.
            siteID = siteID.Replace("-", "a");
            Regex regex = new Regex("[^A-Za-z0-9]"); // alphanumeric character set
            if (regex.IsMatch(siteID))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Formats the site ID to valid a format (non-alphanumeric characters are replaced with "-").
        /// </summary>
        /// <param name="siteID">The site ID.</param>
        /// <returns>The formatted Site ID.</returns>
        public string FormatSiteID(string siteID)
        {
            Regex regex = new Regex("[^A-Za-z0-9]"); // alphanumeric character set
            // Each non-alphanumeric character becomes one hyphen, so "AB 1.2" becomes "AB-1-2",
            // which IsValidSiteID then accepts.
            string validSiteID = regex.Replace(siteID, "-");
            return validSiteID;
        }

        /// <summary>
        /// Gets the description given a file tag value.
        /// </summary>
        /// <param name="fileTagValue">The file tag value.</param>
        /// <returns>The description of the file tag.</returns>
        public string GetFileTagDescription(string fileTagValue)
        {
            if (_xmlDocFT == null) LoadFileTags();

            //first try to get the valid Value for the Filetag
            XmlNode node = _xmlDocFT.SelectSingleNode("//file-tag/*[@value=" + ToXPathLiteral(fileTagValue) + "]");

            //if it's not there,  it's an invalid Value for FileTag, try it from the InvalidValidValue table.
            if (node == null)
            {
                // Invalid tags are kept in their own section, so their descriptions can still be
                // shown for tags found in existing content.
                node = _xmlDocFT.SelectSingleNode("//invalid-file-tag/*[@value=" + ToXPathLiteral(fileTagValue) + "]");
            }

            // An unknown tag or one without a title yields an empty string, never null.
            string description = "";
            if (node != null && node.Attributes["title"] != null)
            {
                description = node.Attributes["title"].Value;
            }
            return description;
        }

        /// <summary>
        /// Gets the file tag value given a file tag description.
        /// </summary>
        /// <param name="fileTagDescription">Description of the file tag.</param>
        /// <returns>The file tag value.</returns>
        public string GetFileTagValue(string fileTagDescription)
        {
            if (_xmlDocFT == null) LoadFileTags();

            XmlNode node = _xmlDocFT.SelectSingleNode("//file-tag/*[@title=" + ToXPathLiteral(fileTagDescription) + "]");
            string value = "";
            if (node != null && node.Attributes["value"] != null)
            {
                value = node.Attributes["value"].Value;
            }
            return value;
        }

        /// <summary>
        /// Gets the sort order given a file tag value.
        /// </summary>
        /// <param name="fileTagValue">The file tag value.</param>
        /// <returns>The sort order.</returns>
        public int GetSortOrder(string fileTagValue)
        {
            if (_xmlDocFT == null) LoadFileTags();

            XmlNode node = _xmlDocFT.SelectSingleNode("//file-tag/*[@value=" + ToXPathLiteral(fileTagValue) + "]");
            // -1 means the tag is unknown or has no sort order; a non-numeric sortOrder throws a
            // FormatException.
            int order = -1;
            if (node != null && node.Attributes["sortOrder"] != null)
                order = Convert.ToInt32(node.Attributes["sortOrder"].Value);
            return order;
        }

        /// <summary>
        /// Gets the file tag object.
        /// </summary>
        /// <param name="fileTagValue">The file tag value.</param>
        /// <returns>The <see cref="DescriptiveObject"/> indicating the specified file tag.</returns>
        public DescriptiveObject GetFileTagObject(string fileTagValue)
        {
            if (_xmlDocFT == null) LoadFileTags();

            XmlNode node = _xmlDocFT.SelectSingleNode("//file-tag/*[@value=" + ToXPathLiteral(fileTagValue) + "]");
            string value = "";
            if (node != null && node.Attributes["title"] != null)
            {
                value = node.Attributes["title"].Value;
            }
            // When no tag matches, Description is empty but Name still holds the requested value.
            return new DescriptiveObject() { Name = fileTagValue, Description = value };
        }

        /// <summary>
        /// Gets all the file tags.
        /// </summary>
        /// <returns>An <see cref="ArrayList"/> of <see cref="DescriptiveObject"/> objects.</returns>
        public ArrayList GetFileTags()
        {
            if (_xmlDocFT == null) LoadFileTags();

            ArrayList list = new ArrayList();
            Hashtable keysHash = new Hashtable();
            XmlNodeList nodeList = _xmlDocFT.SelectNodes("//file-tag/*");
            foreach (XmlNode node in nodeList)
            {
                // A node missing "value" or "title" throws here; nothing catches it.
                string value = node.Attributes["value"].Value;
                string title = node.Attributes["title"].Value;
                // Only the first node with a given value is kept, so a value listed under several
                // regions appears once, with the first title found.
                if (!keysHash.ContainsKey(value)) //check if we have not already added this value
                {
                    list.Add(new DescriptiveObject() { Name = value, Description = title });
                    keysHash.Add(value, null);
                }
            }

            return list;
        }



        /// <summary>
        /// Gets InvalidFileTag object, based on the specified file tag title.
        /// </summary>
        /// <param name="fileTagTitle">The file tag title.</param>
        /// <returns>The <see cref="DescriptiveObject"/> for the file tag title; its name is empty if no invalid file tag matches.</returns>
        public DescriptiveObject GetInvalidFileTagObject(string fileTagTitle)
        {
            if (_xmlDocFT == null) LoadFileTags();

            XmlNode node = _xmlDocFT.SelectSingleNode("//invalid-file-tag/*[@title=" + ToXPathLiteral(fileTagTitle) + "]");
            string value = "";
            if (node != null && node.Attributes["value"] != null)
            {
                value = node.Attributes["value"].Value;
            }
            return new DescriptiveObject() { Name = value, Description = fileTagTitle };
        }

        /// <summary>
        /// Gets all FileTag objects, based on the specified region.
        /// </summary>
        /// <param name="region">The value in the ISO file for the &lt;ISO-regional-information&gt; element attribute or the DTD file variable "REGION" 
        /// or null or an empty string ("" - Multi-Regional environments). This is currently an enum value such as "EU" or "US" or "JP".</param>
        /// <returns>An <see cref="ArrayList"/> of <see cref="DescriptiveObject"/> objects.</returns>
        public ArrayList GetFileTags(string region)
        {
            return GetFileTags(region, null);
        }

        /// <summary>
        /// Gets the FileTag objects, based on the specified region and additional Realm Values.
        /// </summary>
        /// <param name="region">The value in the ISO file for the &lt;ISO-regional-information&gt; element attribute or the DTD file variable "REGION" 
        /// or null or an empty string ("" - Multi-Regional environments). This is currently an enum value such as "EU" or "US" or "JP".</param>
        /// <param name="additionalRealmValue">Additional Realm Values (e.g. "fda") for the returned Realm Values. Null if no additional values should be returned.</param>
        /// <returns>An <see cref="ArrayList"/> of <see cref="DescriptiveObject"/> objects.</returns>
        public ArrayList GetFileTags(string region, IList<string> additionalRealmValue = null)
        {
            if (_xmlDocFT == null) LoadFileTags();

            ArrayList list = new ArrayList();
            Hashtable keysHash = new Hashtable();
            XmlNodeList nodeList = _xmlDocFT.SelectNodes("//file-tag/*");

            string infoTypeAttributeName = InfoTypeAttributeName;
            infoTypeAttributeName = string.IsNullOrEmpty(infoTypeAttributeName) ? "info-type" : infoTypeAttributeName; //INFO [.REGION TYPE]
            foreach (XmlNode node in nodeList)
            {
                // As in IsValidFileTag, the region is compared in lower case, and a
                // node without the region attribute throws.
                string currRegion = node.Attributes[infoTypeAttributeName].Value;

                // we also need to determine additional regions (e.g. Regional Extensions)
                if (currRegion == "ich" || region == "ich" || currRegion == region?.ToLower() || (additionalRealmValue != null && additionalRealmValue.Contains(currRegion))) //this is the default region or the current region (e.g. EU, US, JP) or an additional Realm that should also be returned
                {
                    string value = node.Attributes["value"].Value;
                    string title = node.Attributes["title"].Value;
                    if (!keysHash.ContainsKey(value)) //check if we have not already added this value
                    {
                        list.Add(new DescriptiveObject() { Name = value, Description = title });
                        keysHash.Add(value, null);
                    }
                }
            }

            return list;
        }



        /// <summary>
        /// Determines whether the specified value of category is valid given the current selected node and category (e.g. SINGLE_DOSE + species = true).
        /// </summary>
        /// <param name="strCategory">The category (e.g. SINGLE_DOSE).</param>
        /// <param name="folderLeafPath">The current selected folder (e.g. 4231).</param>
        /// <returns><c>true</c> if the specified value is valid; <c>false</c> otherwise.</returns>
        public bool IsValidCategory(string strCategory, string folderLeafPath)
        {
            switch (strCategory)
            {
                case "species":
                    // single-dose-tox(4231)
                    if (folderLeafPath.StartsWith("m4/42-stud-rep/423-tox/4231-single-dose-tox") ||
                        // repeat-dose-tox(4232)
                        folderLeafPath.StartsWith("m4/42-stud-rep/423-tox/4232-repeat-dose-tox") ||
                        // lt-stud(42341)
                        folderLeafPath.StartsWith("m4/42-stud-rep/423-tox/4234-carcigen/42341-lt-stud") ||
                        // ich-m4-2-3-1(drf-sing-dose)
                        folderLeafPath == "ich-m4-2-3-1" ||
                        // ich-m4-2-3-2(drf-repeat-dose)
                        folderLeafPath == "ich-m4-2-3-2" ||
                        // ich-m4-2-3-4-1(drf-carcigen)
                        folderLeafPath == "ich-m4-2-3-4-1")
                        return true;
                    else
                        return false;
                case "route-of-admin":
                    if (folderLeafPath.StartsWith("m4/42-stud-rep/423-tox/4231-single-dose-tox") ||
                        folderLeafPath.StartsWith("m4/42-stud-rep/423-tox/4232-repeat-dose-tox") ||
                        folderLeafPath == "ich-m4-2-3-1" ||
                        folderLeafPath == "ich-m4-2-3-2")
                        return true;
                    else
                        return false;
                case "duration":
                    if (folderLeafPath.StartsWith("m4/42-stud-rep/423-tox/4232-repeat-dose-tox") ||
                        folderLeafPath == "ich-m4-2-3-2")
                        return true;
                    else
                        return false;

                case "type-of-control":
                    bool isValidTypeOfControl = false;
                    // Inside the 535 folder, only paths containing the 5351 controlled-study
                    // segment allow a type of control.
                    if (folderLeafPath == "ich-m5-3-5-1")
                        isValidTypeOfControl = true;
                    else if (folderLeafPath.StartsWith("m5/53-clin-stud-rep/535-rep-effic-safety-stud/"))
                    {
                        isValidTypeOfControl = folderLeafPath.IndexOf("/5351-stud-rep-contr") >= 0;
                    }
                    else
                        isValidTypeOfControl = false;

                    if (isValidTypeOfControl)
                        return true;
                    else
                        return false;
                // Unknown categories are never valid; a null folder path throws for each known
                // category.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether the selected category value is valid.
        /// </summary>
        /// <param name="categoryValue">The specified category value.</param>
        /// <param name="categoryType">The specified category type.</param>
        /// <param name="infoType">The info type (i.e. region) for the specified category value.</param>
        /// <returns><c>true</c> if the category value is valid; otherwise, <c>false</c>.</returns>
        public bool IsValidCategoryValue(string categoryValue, string categoryType, ref string infoType)
        {
            if (_xmlDocFT == null) LoadFileTags();

            // Only the first category with this name is searched. A match overwrites infoType; on
            // no match infoType keeps its incoming value.
            XmlNode nodeCategory = _xmlDocFT.SelectSingleNode("//category[@name=" + ToXPathLiteral(categoryType) + "]");

            string infoTypeAttributeName = InfoTypeAttributeName;
            infoTypeAttributeName = string.IsNullOrEmpty(infoTypeAttributeName) ? "info-type" : infoTypeAttributeName; //INFO [.REGION TYPE]

            if (nodeCategory != null)
            {
                XmlNodeList nl = nodeCategory.SelectNodes("valid-value");
                foreach (XmlNode node in nl)
                {
                    if (categoryValue == node.Attributes["value"].Value)
                    {
                        infoType = node.Attributes[infoTypeAttributeName].Value;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the contents of the doc from the ELNEREN.
        /// </summary>
        /// <param name="elneren">The ELNEREN.</param>
        /// <param name="onElnerenDeleted">The delegate invoked if ELNEREN has been deleted.</param>
        /// <param name="MoveFileToHref">The delegate to move uncompiled file from oldHref to current href.</param>
        /// <param name="MoveCompiledFileToHref">The delegate to move compiled file from oldHref to current href.</param>
        public void RemoveDocContentsFromElneren(IElneren elneren, Action<ILeafObject, string> onElnerenDeleted, Action<ILeafObject, string> MoveFileToHref, Action<ILeafObject, string> MoveCompiledFileToHref)
        {
            {
                // The callback runs before any documents are renamed or moved.
                onElnerenDeleted.Invoke(elneren.StudyLeaf, elneren.StudyID);

                LeafObjectCollection leafObjects = (LeafObjectCollection)elneren.NodeGroup.RootFolder.GetLeafNodes();
                foreach (ILeafObject leafObject in leafObjects)
                {
                    ILeafObject refLeafObject = leafObject.ReferenceLeaf;
                    if (refLeafObject != null)
                    {
                        // if folder continue, since it does not require resolving
                        if (refLeafObject.LeafType == LeafType.Folder)
                            continue;

                        string oldHRef = refLeafObject.HRef;

                        // first we have to change the HRef and then we can access file
                        {
                            string[] fnames = oldHRef.Split(new char[] { '\\', '/' });
                            string currentFileName = string.Empty;
                            int lastIndex = fnames.Length - 1;
                            if (lastIndex >= 0)
                                currentFileName = fnames[lastIndex];

                            // The old file name, cut or formatted to at most 64 characters by
                            // FormatTitle, becomes the new file name under the referenced leaf's
                            // parent folder.
                            string formattedTitle = new DmsDocumentHelper().FormatTitle(currentFileName, 64, true);
                            // Backslashes are normalised to forward slashes so the href stays in
                            // the same form as the folder paths.
                            refLeafObject.HRef = Win.IO.Path.Combine(refLeafObject.ParentFolder.LeafPath, formattedTitle).Replace('\\', '/');
                            // The uncompiled file is moved first, then the compiled one, each from
                            // the old href to the new one.
                            MoveFileToHref(refLeafObject, oldHRef);
                            MoveCompiledFileToHref(refLeafObject, oldHRef);

                            leafObject.ReferenceLeaf.UpdateDb();

                            // The document record is saved only for files located in the DMS.
                            if (refLeafObject.FileObject != null &&
                                            refLeafObject.FileLocator == FileLocator.ISODMS)
                            {
                                refLeafObject.FileObject.UpdateDb();

                            }
                            // Runs after the leaf is saved, so other leaves referencing this one
                            // pick up the new href.
                            refLeafObject.UpdateHrefOfReferenceLeafs();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases the cached file tag document and the application reference.
        /// </summary>
        public void Dispose()
        {
            // The cached package is kept; a GetMefPackage call after Dispose that needs to load
            // the package throws because TrsApplication is null.
            TrsApplication = null;
            _xmlDocFT = null;
        }

        /// <summary>
        /// Gets the MEF module's package
        /// </summary>
        /// <returns></returns>
        protected IClientMefPackage GetMefPackage()
        {
            if (_mefPackage == null)
            {
                // currently we only load the first configured .Xml package (e.g. not ones that have been configured to be out of date)!
                string workingElnerenDtdVersion = TrsApplication.Value?.ElnerenDtdInfos.FirstOrDefault(t => t.IsOutDateDtd == false)?.ElnerenDTDVersion;
                _mefPackage = (IClientMefPackage)TrsApplication.Value.FindElnerenMefPackage(workingElnerenDtdVersion);
            }
            return _mefPackage;
        }

        /// <summary>
        /// Filled in by Unity property injection; the application is resolved only when first
        /// needed.
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }
    }
}
