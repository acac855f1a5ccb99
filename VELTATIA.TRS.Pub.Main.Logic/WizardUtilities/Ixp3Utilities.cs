/*
 * Reads the settings of a publication XML document, whose root element is velvovo-publication, and
 * turns them into publication objects: options, page size, cross-reference settings, tabs, covers,
 * master pages, table-of-contents style tables and custom variables. InitRenditions must run
 * first. It builds the IIxp3Common helper, and GetRendition looks up each node's "dmsRenditionKey"
 * in that helper's HtDmsRenditions table. Every Process method and CreateTable resolve documents
 * through GetRendition. Templates and master pages are matched against the stored lists by the
 * Dms, Volume and VersionID of their documents: a match replaces the newly built object, otherwise
 * the new one is written with InsertDb.
 */
using System;
using System.Collections;
using System.Xml;

using Unity;

using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;

namespace VELTATIA.TRS.Pub.Main.Logic.WizardUtilities
{
    /// <summary>
    /// Holds the helper built by InitRenditions between calls, so the Process methods and
    /// CreateTable only work on an instance whose InitRenditions has already run.
    /// </summary>
    public class Ixp3Utilities
    {
        #region Constructor

        /// <summary>
        /// The factories below are set through Unity property injection, so they are still null
        /// while this constructor runs and must not be used here.
        /// </summary>
        public Ixp3Utilities()
        {
        }

        #endregion

        #region Injected Dependencies Properties

        /// <summary>
        /// Factory behind the lazily created ImportEngineLogic below; only the XmlDecode fallbacks
        /// in SetPublicationOptions and SetPrinterOptions reach it.
        /// </summary>
        [Dependency]
        public Func<IImportEngineLogic> GetImportEngineLogic { get; set; }

        /// <summary>
        /// Calls the factory on first read and caches the result in _importEngineLogic. If the
        /// factory is not injected, this returns null. If the factory returns null, it is called
        /// again on the next read, because the cache stays empty.
        /// </summary>
        public IImportEngineLogic ImportEngineLogic
        {
            get
            {
                // Both checks are needed: the first skips the factory once a value is cached, and
                // the second avoids invoking a delegate that was never injected.
                if (_importEngineLogic == null && GetImportEngineLogic != null)
                {
                    _importEngineLogic = GetImportEngineLogic();
                }
                return _importEngineLogic;
            }
        }

        /// <summary>
        /// Called once per SetPrinterOptions call, including when the node is null, so that method
        /// never returns null.
        /// </summary>
        [Dependency]
        public Func<IPrinterOptions> CreatePrinterOptions { get; set; }

        /// <summary>
        /// Receives the standard document, the XML and the publication; InitRenditions calls it,
        /// and the product becomes Ixp3Common.
        /// </summary>
        [Dependency]
        public Func<IStandardDoc, XmlDocument, IPublication, IIxp3Common> CreateIxp3Common { get; set; }

        /// <summary>
        /// Called once per SetPublicationOptions call, before the node is checked.
        /// </summary>
        [Dependency]
        public Func<IPubOptions> CreatePubOptions { get; set; }

        /// <summary>
        /// ProcessTab calls this only after the TabTemplate node passes its attribute checks.
        /// </summary>
        [Dependency]
        public Func<ITab> CreateTab { get; set; }

        /// <summary>
        /// Used in two roles in ProcessTab: to build the new tab's template, and as a throwaway
        /// instance whose GetTabTemplateList supplies the stored templates for matching.
        /// </summary>
        [Dependency]
        public Func<ITabTemplate> CreateTabTemplate { get; set; }

        /// <summary>
        /// Like the tab template factory, this serves both for new master pages and for throwaway
        /// instances whose GetMasterPageList supplies the stored master pages.
        /// </summary>
        [Dependency]
        public Func<IMasterPage> CreateMasterPage { get; set; }

        [Dependency]
        public Func<ICoverPage> CreateCoverPage { get; set; }

        /// <summary>
        /// Factory for the table objects built by CreateTable; that method calls it before its try
        /// block.
        /// </summary>
        [Dependency]
        public Func<ITable> CreateTableInject { get; set; }

        /// <summary>
        /// Used by CreateTable for the new template and for the throwaway instance whose
        /// GetTableTemplateList supplies stored templates.
        /// </summary>
        [Dependency]
        public Func<ITableTemplate> CreateTableTemplateInject { get; set; }

        /// <summary>
        /// InitRenditions calls this on every call, so each initialisation works with a new
        /// standard document.
        /// </summary>
        [Dependency]
        public Func<IStandardDoc> CreateStandardDoc { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Null until InitRenditions runs. GetRendition reads HtDmsRenditions from it, so any
        /// Process method called earlier hits a NullReferenceException, which those methods catch
        /// and turn into a null result.
        /// </summary>
        public IIxp3Common Ixp3Common
        {
            get { return _ixp3Common; }
            set { _ixp3Common = value; }
        }

        /// <summary>
        /// Optional. It is only consulted inside InitRenditions, so it has to be set before that
        /// call to be attached to the helper.
        /// </summary>
        public IWorkerProcess WorkerProcess
        {
            get { return _workerProcess; }
            set { _workerProcess = value; }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Cache for the ImportEngineLogic property; only that getter assigns it.
        /// </summary>
        private IImportEngineLogic _importEngineLogic;

        /// <summary>
        /// The document last passed to InitRenditions. The Process methods take their own
        /// XmlDocument argument and do not read this field.
        /// </summary>
        public XmlDocument _xmlDoc = null;

        /// <summary>
        /// Created fresh by InitRenditions and handed to CreateIxp3Common together with _xmlDoc.
        /// </summary>
        public IStandardDoc _standardDoc = null;
        private IIxp3Common _ixp3Common = null;

        /// <summary>
        /// Backing field of WorkerProcess; it is protected so derived classes can reach it
        /// directly.
        /// </summary>
        protected IWorkerProcess _workerProcess = null;

        public Hashtable _htDmsRenditions = null;

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the common helper for the publication and imports the DMS renditions
        /// </summary>
        public void InitRenditions(XmlDocument xmlDoc, IPublication publication)
        {
            // The standard document and the XML are stored first because CreateIxp3Common takes
            // both as arguments.
            _standardDoc = CreateStandardDoc();
            _xmlDoc = xmlDoc;
            // Replaces any helper from an earlier call, so later GetRendition lookups only see
            // renditions imported for this publication.
            Ixp3Common = CreateIxp3Common(_standardDoc, _xmlDoc, publication);
            // Attaching is skipped when no worker process is set; the import still runs.
            if (WorkerProcess != null)
            {
                // The helper is attached before ImportDmsObjects runs, so it is already attached
                // to the worker process during the import.
                WorkerProcess.AttachToHelperObjects(new IWorkerProcessHelper[] {Ixp3Common}, false);
            }
            // Fills the helper's rendition table that GetRendition reads; all later
            // dmsRenditionKey lookups depend on this step.
            Ixp3Common.ImportDmsObjects();
        }

        /// <summary>
        /// Sets the volume size to default of 250 or the value specified in the given node
        /// </summary>
        public int SetVolumeSize(XmlNode xmlNode)
        {
            // Any conversion failure, such as "abc" or a number beyond the Int32 range, falls back
            // to 250, as does a null node. For example, "300" returns 300.
            try
            {
                // An attribute or text node is expected. An element node has a null Value, which
                // Convert.ToInt32 turns into 0 rather than 250.
                return xmlNode != null ? Convert.ToInt32(xmlNode.Value) : 250;
            }
            catch
            {
                return 250;
            }
        }

        /// <summary>
        /// Returns the node's Value unchanged; a missing node gives an empty string, and the path
        /// is not checked.
        /// </summary>
        public string SetOutputLocation(XmlNode xmlNode)
        {
            return xmlNode != null ? xmlNode.Value : string.Empty;
        }

        /// <summary>
        /// Formats the paper size as "width X height unit", defaulting to 8.5 by 11 inches. The
        /// node must not be null, because its Attributes are read without a check. Example:
        /// PaperWidth="210", PaperHeight="297" and PaperUnit="mm" give "210 X 297 mm".
        /// </summary>
        public string SetPageSize(XmlNode xmlNode)
        {
            string pageSize = string.Empty;

            string width = "8.5";
            string height = "11";
            string unitType = "in";

            // Each attribute falls back on its own, so with only PaperUnit="cm" the result is "8.5
            // X 11 cm". Values are copied as text and not validated.
            if (xmlNode.Attributes["PaperHeight"] != null)
                height = xmlNode.Attributes["PaperHeight"].Value;
            if (xmlNode.Attributes["PaperWidth"] != null)
                width = xmlNode.Attributes["PaperWidth"].Value;
            if (xmlNode.Attributes["PaperUnit"] != null)
                unitType = xmlNode.Attributes["PaperUnit"].Value;

            // Width comes before height in the output, even though height is read first.
            pageSize = string.Format("{0} X {1} {2}", width, height, unitType);

            return pageSize;
        }

        /// <summary>
        /// Always returns a new options object. It is only initialised when the node exists;
        /// otherwise it comes back in whatever state the factory gives it.
        /// </summary>
        public IPubOptions SetPublicationOptions(XmlNode xmlNode)
        {
            IPubOptions pubOptions = CreatePubOptions();
            if (xmlNode != null)
            {
                string pubOptionString = string.Empty;
                // The node's inner markup is passed as the option string. If reading InnerXml
                // throws, the XmlDecode path is tried. If that fails too, for example because
                // ImportEngineLogic is null, the empty string from above is used.
                try
                {
                    pubOptionString = xmlNode.InnerXml;
                }
                catch
                {
                    try
                    {
                        pubOptionString = ImportEngineLogic.XmlDecode(xmlNode.InnerXml);
                    }
                    catch
                    {
                    }
                }
                // Reached whether or not either read succeeded, so InitializeOptions may receive
                // an empty string.
                pubOptions.InitializeOptions(pubOptionString);
            }
            return pubOptions;
        }

        /// <summary>
        /// Same steps as SetPublicationOptions, applied to printer options: a new object every
        /// call, initialised from InnerXml with an XmlDecode fallback, and an empty string if both
        /// reads fail.
        /// </summary>
        public IPrinterOptions SetPrinterOptions(XmlNode xmlNode)
        {
            IPrinterOptions printerOptions = CreatePrinterOptions();
            if (xmlNode != null)
            {
                string printerOptionString = string.Empty;
                try
                {
                    printerOptionString = xmlNode.InnerXml;
                }
                catch
                {
                    try
                    {
                        printerOptionString = ImportEngineLogic.XmlDecode(xmlNode.InnerXml);
                    }
                    catch
                    {
                    }
                }
                printerOptions.InitializeOptions(printerOptionString);
            }
            return printerOptions;
        }

        /// <summary>
        /// Builds a font description only when fontFamily is present; otherwise it returns an empty
        /// string. Once fontFamily exists, fontSize, fontItalic and fontBold must also exist, or a
        /// NullReferenceException escapes, because nothing here catches it.
        /// </summary>
        public string SetXRefFont(XmlNode xmlNode)
        {
            string fontDescription = string.Empty;
            if (xmlNode.Attributes["fontFamily"] != null)
            {
                string fontFamily = xmlNode.Attributes["fontFamily"].Value;
                string fontSize = xmlNode.Attributes["fontSize"].Value;
                // Lower-casing makes "True" and "TRUE" count; any other text, such as "yes", gives
                // no style.
                string fontItalic = xmlNode.Attributes["fontItalic"].Value.ToLower() == "true" ? "Italic" : "";
                string fontBold = xmlNode.Attributes["fontBold"].Value.ToLower() == "true" ? "Bold" : "";
                // Bold is placed before Italic with no separators. Example: fontFamily="Arial",
                // fontSize="10" and both flags true give "Arial, 10BoldItalic"; with both flags
                // false the result is "Arial, 10".
                fontDescription = string.Format("{0}, {1}{2}{3}", fontFamily, fontSize, fontBold, fontItalic);
            }
            return fontDescription;
        }

        /// <summary>
        /// Returns the node's Value or an empty string for a null node; the format text is not
        /// checked.
        /// </summary>
        public string SetXRefFormatString(XmlNode xmlNode)
        {
            string formatString = string.Empty;
            if (xmlNode != null)
                formatString = xmlNode.Value;
            return formatString;
        }

        /// <summary>
        /// Same rule as SetXRefFormatString: the node's Value, or an empty string when there is no
        /// node.
        /// </summary>
        public string SetXRefPattern(XmlNode xmlNode)
        {
            string pattern = string.Empty;
            if (xmlNode != null)
                pattern = xmlNode.Value;
            return pattern;
        }

        public string SetXRefMargin(XmlNode xmlNode)
        {
            string margin = string.Empty;
            if (xmlNode != null)
            {
                margin = xmlNode.Value;
                double retVal = 0.0;
                try
                {
                    retVal = new ConvertHelper().ToDouble(margin);
                }
                catch (FormatException)
                {
                    //just set margin to 0
                }
                margin = retVal.ToString();
            }
            return margin;
        }

        /// <summary>
        /// Returns null when the node has no dmsRenditionKey attribute. The node itself must not be
        /// null, and Ixp3Common must already be set by InitRenditions.
        /// </summary>
        public IDmsRendition GetRendition(XmlNode documentNode)
        {
            if (documentNode.Attributes["dmsRenditionKey"] == null)
                return null;
            IDmsRendition dmsRendition = null;
            // A key missing from the Hashtable yields null, and a stored value that is not an
            // IDmsRendition also yields null through the as cast. Callers treat null as "document
            // not available".
            dmsRendition = Ixp3Common.HtDmsRenditions[documentNode.Attributes["dmsRenditionKey"].Value] as IDmsRendition;
            return dmsRendition;
        }

        /// <summary>
        /// Builds a tab from the TabTemplate element, with optional TabMasterPage and TabOptions
        /// elements. It returns null when TabTemplate is absent or lacks Name or dmsRenditionKey,
        /// when its rendition cannot be resolved, or when any exception occurs, including an
        /// unparsable boolean option.
        /// </summary>
        public ITab ProcessTab(XmlDocument xmlDoc)
        {
            ITab retVal = null;

            try
            {
                XmlNode tabTemplateNode = xmlDoc.SelectSingleNode("/velvovo-publication/TabTemplate");
                if (tabTemplateNode != null && tabTemplateNode.Attributes["Name"] != null &&
                    tabTemplateNode.Attributes["dmsRenditionKey"] != null)
                {
                    // The tab and its template are created before the rendition lookup, so a
                    // missing rendition discards them and returns null.
                    retVal = CreateTab();
                    retVal.TabTemplate = CreateTabTemplate();
                    retVal.TabTemplate.Name = tabTemplateNode.Attributes["Name"].Value;
                    IDmsRendition dmsRendition = GetRendition(tabTemplateNode);
                    if (dmsRendition == null)
                        return null;
                    retVal.TabTemplate.Document = dmsRendition;
                    // The template list is read through a new throwaway template. If the result is
                    // not a TabTemplateCollection, the as cast gives null, the foreach throws, and
                    // the outer catch returns null.
                    TabTemplateCollection tabTemplateColl =
                        CreateTabTemplate().GetTabTemplateList() as TabTemplateCollection;
                    bool bFound = false;
                    foreach (ITabTemplate tTemplate in tabTemplateColl)
                    {
                        // Templates match on Dms, Volume and VersionID only. On a match the stored
                        // template replaces the new one, so the Name read from the XML is dropped
                        // in favour of the stored template's name.
                        if (retVal.TabTemplate.Document.Dms == tTemplate.Document.Dms &&
                            retVal.TabTemplate.Document.Volume == tTemplate.Document.Volume &&
                            retVal.TabTemplate.Document.VersionID == tTemplate.Document.VersionID)
                        {
                            retVal.TabTemplate = tTemplate;
                            bFound = true;
                            break;
                        }
                    }
                    // Only a template with no stored match is inserted, which keeps one stored row
                    // per document version.
                    if (!bFound)
                        retVal.TabTemplate.InsertDb();

                    // The master page is created before its element is checked. Without a usable
                    // TabMasterPage element, the tab keeps this new, unnamed master page; only a
                    // failed rendition lookup sets it to null.
                    retVal.MasterPage = CreateMasterPage();
                    XmlNode tabMasterNode = xmlDoc.SelectSingleNode("/velvovo-publication/TabMasterPage");
                    if (tabMasterNode != null && tabMasterNode.Attributes["Name"] != null &&
                        tabMasterNode.Attributes["dmsRenditionKey"] != null)
                    {
                        retVal.MasterPage.Name = tabMasterNode.Attributes["Name"].Value;
                        dmsRendition = GetRendition(tabMasterNode);
                        if (dmsRendition == null)
                            retVal.MasterPage = null;
                        else
                        {
                            retVal.MasterPage.Document = dmsRendition;
                            // Same matching as for the tab template: the stored master page with
                            // equal Dms, Volume and VersionID replaces the new one, and a new one
                            // is inserted only when nothing matches.
                            MasterPageCollection mpColl = CreateMasterPage().GetMasterPageList() as MasterPageCollection;
                            bFound = false;
                            foreach (IMasterPage mpTemplate in mpColl)
                            {
                                if (retVal.MasterPage.Document.Dms == mpTemplate.Document.Dms &&
                                    retVal.MasterPage.Document.Volume == mpTemplate.Document.Volume &&
                                    retVal.MasterPage.Document.VersionID == mpTemplate.Document.VersionID)
                                {
                                    retVal.MasterPage = mpTemplate;
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound)
                                retVal.MasterPage.InsertDb();
                        }
                    }

                    // Each option is applied only if its attribute exists. Convert.ToBoolean
                    // accepts "true" or "false" in any letter case; other text throws, and the
                    // outer catch then returns null for the whole tab.
                    XmlNode tabOptionsNode = xmlDoc.SelectSingleNode("/velvovo-publication/TabOptions");
                    if (tabOptionsNode != null)
                    {
                        if (tabOptionsNode.Attributes["tab-is-face-out"] != null)
                            retVal.IsFaceOut = Convert.ToBoolean(tabOptionsNode.Attributes["tab-is-face-out"].Value);

                        if (tabOptionsNode.Attributes["tab-use-node-number"] != null)
                            retVal.UseNodeNumber = Convert.ToBoolean(tabOptionsNode.Attributes["tab-use-node-number"].Value);
                    }
                }
            }
            catch
            {
                return null;
            }
            return retVal;
        }

        /// <summary>
        /// Builds the publication cover from CoverPage, with optional CoverMasterPage and
        /// CoverOptions elements. It returns null under the same conditions as ProcessTab, except
        /// that a bad count-as-page value only resets that flag.
        /// </summary>
        public ICoverPage ProcessCover(XmlDocument xmlDoc)
        {
            ICoverPage retVal = null;

            try
            {
                XmlNode coverNode = xmlDoc.SelectSingleNode("/velvovo-publication/CoverPage");
                if (coverNode != null && coverNode.Attributes["Name"] != null &&
                    coverNode.Attributes["dmsRenditionKey"] != null)
                {
                    retVal = CreateCoverPage();
                    retVal.Name = coverNode.Attributes["Name"].Value;
                    IDmsRendition dmsRendition = GetRendition(coverNode);
                    if (dmsRendition == null)
                        return null;
                    retVal.Document = dmsRendition;
                    // Unlike the templates and master pages, the cover itself is inserted on every
                    // call, without checking for a stored cover with the same document.
                    retVal.InsertDb();

                    // As in ProcessTab, the cover keeps a new, unnamed master page when
                    // CoverMasterPage is missing or incomplete, and gets null only when the
                    // rendition lookup fails.
                    retVal.MasterPage = CreateMasterPage();
                    XmlNode tabMasterNode = xmlDoc.SelectSingleNode("/velvovo-publication/CoverMasterPage");
                    if (tabMasterNode != null && tabMasterNode.Attributes["Name"] != null &&
                        tabMasterNode.Attributes["dmsRenditionKey"] != null)
                    {
                        retVal.MasterPage.Name = tabMasterNode.Attributes["Name"].Value;
                        dmsRendition = GetRendition(tabMasterNode);
                        if (dmsRendition == null)
                            retVal.MasterPage = null;
                        else
                        {
                            retVal.MasterPage.Document = dmsRendition;

                            // Matches stored master pages on Dms, Volume and VersionID; the first
                            // match replaces the new master page, otherwise the new one is
                            // inserted.
                            MasterPageCollection mpColl = CreateMasterPage().GetMasterPageList() as MasterPageCollection;
                            bool bFound = false;
                            foreach (IMasterPage mpTemplate in mpColl)
                            {
                                if (retVal.MasterPage.Document.Dms == mpTemplate.Document.Dms &&
                                    retVal.MasterPage.Document.Volume == mpTemplate.Document.Volume &&
                                    retVal.MasterPage.Document.VersionID == mpTemplate.Document.VersionID)
                                {
                                    retVal.MasterPage = mpTemplate;
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound)
                                retVal.MasterPage.InsertDb();
                        }
                    }

                    XmlNode coverOptionsNode = xmlDoc.SelectSingleNode("/velvovo-publication/CoverOptions");
                    if (coverOptionsNode != null && coverOptionsNode.Attributes["count-as-page"] != null)
                    {
                        // This inner catch means an unparsable value, such as "1", sets
                        // CountAsPage to false instead of discarding the whole cover.
                        try
                        {
                            retVal.CountAsPage = Convert.ToBoolean(coverOptionsNode.Attributes["count-as-page"].Value);
                        }
                        catch
                        {
                            retVal.CountAsPage = false;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            return retVal;
        }

        /// <summary>
        /// Follows the same steps as ProcessCover but reads the NodeCoverPage, NodeCoverMasterPage
        /// and NodeCoverOptions elements. The cover is inserted without a duplicate check, and its
        /// master page is matched against the stored list.
        /// </summary>
        public ICoverPage ProcessNodeCover(XmlDocument xmlDoc)
        {
            ICoverPage retVal = null;

            try
            {
                XmlNode coverNode = xmlDoc.SelectSingleNode("/velvovo-publication/NodeCoverPage");
                if (coverNode != null && coverNode.Attributes["Name"] != null &&
                    coverNode.Attributes["dmsRenditionKey"] != null)
                {
                    retVal = CreateCoverPage();
                    retVal.Name = coverNode.Attributes["Name"].Value;
                    IDmsRendition dmsRendition = GetRendition(coverNode);
                    if (dmsRendition == null)
                        return null;
                    retVal.Document = dmsRendition;
                    // Inserted immediately after its document is set, before the master page and
                    // options are read. An exception further down still makes the method return
                    // null.
                    retVal.InsertDb();

                    retVal.MasterPage = CreateMasterPage();
                    XmlNode tabMasterNode = xmlDoc.SelectSingleNode("/velvovo-publication/NodeCoverMasterPage");
                    if (tabMasterNode != null && tabMasterNode.Attributes["Name"] != null &&
                        tabMasterNode.Attributes["dmsRenditionKey"] != null)
                    {
                        retVal.MasterPage.Name = tabMasterNode.Attributes["Name"].Value;
                        dmsRendition = GetRendition(tabMasterNode);
                        if (dmsRendition == null)
                            retVal.MasterPage = null;
                        else
                        {
                            retVal.MasterPage.Document = dmsRendition;

                            MasterPageCollection mpColl = CreateMasterPage().GetMasterPageList() as MasterPageCollection;
                            bool bFound = false;
                            foreach (IMasterPage mpTemplate in mpColl)
                            {
                                if (retVal.MasterPage.Document.Dms == mpTemplate.Document.Dms &&
                                    retVal.MasterPage.Document.Volume == mpTemplate.Document.Volume &&
                                    retVal.MasterPage.Document.VersionID == mpTemplate.Document.VersionID)
                                {
                                    retVal.MasterPage = mpTemplate;
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound)
                                retVal.MasterPage.InsertDb();
                        }
                    }
                    // A bad count-as-page value falls back to false through the inner catch; the
                    // node cover is still returned.
                    XmlNode coverOptionsNode = xmlDoc.SelectSingleNode("/velvovo-publication/NodeCoverOptions");
                    if (coverOptionsNode != null && coverOptionsNode.Attributes["count-as-page"] != null)
                    {
                        try
                        {
                            retVal.CountAsPage = Convert.ToBoolean(coverOptionsNode.Attributes["count-as-page"].Value);
                        }
                        catch
                        {
                            retVal.CountAsPage = false;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            return retVal;
        }

        /// <summary>
        /// Builds the publication master page from the MasterPage element. A missing element,
        /// missing attributes or an unresolved rendition give null. Exceptions while reading the
        /// element also give null; exceptions during the later matching step reach the caller.
        /// </summary>
        public IMasterPage ProcessMaster(XmlDocument xmlDoc)
        {
            IMasterPage retVal = null;

            try
            {
                XmlNode MasterNode = xmlDoc.SelectSingleNode("/velvovo-publication/MasterPage");
                if (MasterNode != null && MasterNode.Attributes["Name"] != null &&
                    MasterNode.Attributes["dmsRenditionKey"] != null)
                {
                    retVal = CreateMasterPage();
                    retVal.Name = MasterNode.Attributes["Name"].Value;
                    IDmsRendition dmsRendition = GetRendition(MasterNode);
                    if (dmsRendition == null)
                        return null;
                    retVal.Document = dmsRendition;
                }
            }
            catch
            {
                return null;
            }

            // Dupe check
            bool bFound = false;
            // This list is fetched even when no master page was built. It sits outside the try
            // block, so a failure here or in the comparisons reaches the caller.
            MasterPageCollection mpColl = CreateMasterPage().GetMasterPageList() as MasterPageCollection;
            if (retVal != null)
            {
                foreach (IMasterPage mpTemplate in mpColl)
                {
                    // Matching uses Dms, Volume and VersionID, as in the other methods; the stored
                    // master page, with its stored name, replaces the new one.
                    if (retVal.Document.Dms == mpTemplate.Document.Dms &&
                        retVal.Document.Volume == mpTemplate.Document.Volume &&
                        retVal.Document.VersionID == mpTemplate.Document.VersionID)
                    {
                        retVal = mpTemplate;
                        bFound = true;
                        break;
                    }
                }
                // Both branches return retVal; they differ only in whether the new master page is
                // inserted first.
                if (!bFound)
                {
                    retVal.InsertDb();
                    return retVal;
                }
                else
                    return retVal;
            }
            return null;
        }

        /// <summary>
        /// Tries 24 template elements: the TOC, TOL, TOF and TOT content types, each for the
        /// Module, Volume, Overall, AllPurpose, Section and Doc scopes, in that order. Element
        /// names follow the pattern Scope plus Toc, TOL, TOF or TOT plus "Template". The returned
        /// collection is never null; it is empty when no element exists or every CreateTable call
        /// returns null.
        /// </summary>
        public TableCollection ProcessTables(XmlDocument xmlDoc, IPublication publication)
        {
            TableCollection retTables = new TableCollection();

            // ** TOC TABLES
            // MODULE TOC
            XmlNode tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/ModuleTocTemplate");
            if (tocNode != null)
            {
                // A null result, from a missing rendition or any exception inside CreateTable, is
                // skipped, so one bad template does not stop the remaining tables.
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Module, TableContentType.Table, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // VOLUME TOC
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/VolumeTocTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Volume, TableContentType.Table, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // OVERALL TOC
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/OverallTocTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Overall, TableContentType.Table, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // ALLPURPOSE TOC
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/AllPurposeTocTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.AllPurpose, TableContentType.Table, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // SECTION TOC
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/SectionTocTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Section, TableContentType.Table, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // DOCUMENT TOC
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/DocTocTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Doc, TableContentType.Table, publication);
                if (tab != null)
                    retTables.Add(tab);
            }

            // ** TOL TABLES
            // MODULE TOL
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/ModuleTOLTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Module, TableContentType.List, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // VOLUME TOL
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/VolumeTOLTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Volume, TableContentType.List, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // OVERALL TOL
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/OverallTOLTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Overall, TableContentType.List, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // ALLPURPOSE TOL
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/AllPurposeTOLTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.AllPurpose, TableContentType.List, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // SECTION TOL
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/SectionTOLTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Section, TableContentType.List, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // DOCUMENT TOL
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/DocTOLTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Doc, TableContentType.List, publication);
                if (tab != null)
                    retTables.Add(tab);
            }

            // ** TOF TABLES
            // MODULE TOF
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/ModuleTOFTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Module, TableContentType.Figure, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // VOLUME TOF
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/VolumeTOFTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Volume, TableContentType.Figure, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // OVERALL TOF
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/OverallTOFTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Overall, TableContentType.Figure, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // ALLPURPOSE TOF
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/AllPurposeTOFTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.AllPurpose, TableContentType.Figure, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // SECTION TOF
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/SectionTOFTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Section, TableContentType.Figure, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // DOCUMENT TOF
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/DocTOFTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Doc, TableContentType.Figure, publication);
                if (tab != null)
                    retTables.Add(tab);
            }

            // ** TOT TABLES
            // MODULE TOT
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/ModuleTOTTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Module, TableContentType.Transparency, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // VOLUME TOT
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/VolumeTOTTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Volume, TableContentType.Transparency, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // OVERALL TOT
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/OverallTOTTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Overall, TableContentType.Transparency, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // ALLPURPOSE TOT
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/AllPurposeTOTTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.AllPurpose, TableContentType.Transparency, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // SECTION TOT
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/SectionTOTTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Section, TableContentType.Transparency, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            // DOCUMENT TOT
            tocNode = xmlDoc.SelectSingleNode("/velvovo-publication/DocTOTTemplate");
            if (tocNode != null)
            {
                ITable tab = CreateTable(xmlDoc, tocNode, TableType.Doc, TableContentType.Transparency, publication);
                if (tab != null)
                    retTables.Add(tab);
            }
            return retTables;
        }


        /// <summary>
        /// Builds one table for the given scope and content type. The template is resolved from
        /// xmlTocNode; the master page and options come from elements whose names combine a scope
        /// prefix and a content prefix. It returns null when the template's rendition is missing or
        /// an exception occurs. A template node without Name or dmsRenditionKey still yields a
        /// table, with an unnamed template.
        /// </summary>
        public ITable CreateTable(XmlDocument xmlDoc, XmlNode xmlTocNode, TableType type, TableContentType tableContentType, IPublication publication)
        {
            // Created outside the try block, so a failure in this factory reaches the caller
            // instead of turning into a null table.
            ITable table = CreateTableInject();

            try
            {
                table.Publication = publication;
                table.TableTemplate = CreateTableTemplateInject();

                string tableType = String.Empty;
                string tableContentDesc = String.Empty;
                string tableTypeDesc = String.Empty;

                // Both attributes are required before the rendition is looked up; otherwise the
                // new template stays unnamed and without a document, and the method carries on.
                if (xmlTocNode.Attributes["Name"] != null && xmlTocNode.Attributes["dmsRenditionKey"] != null)
                {
                    table.TableTemplate.Name = xmlTocNode.Attributes["Name"].Value;
                    IDmsRendition dmsRendition = GetRendition(xmlTocNode);
                    if (dmsRendition == null)
                        return null;
                    table.TableTemplate.Document = dmsRendition;

                    // Stored templates are matched on Dms, Volume and VersionID. A match replaces
                    // the new template and its XML name; only an unmatched template is inserted.
                    TableTemplateCollection tabTemplateColl = CreateTableTemplateInject().GetTableTemplateList() as TableTemplateCollection;
                    bool bFound = false;
                    foreach (ITableTemplate tTemplate in tabTemplateColl)
                    {
                        if (table.TableTemplate.Document.Dms == tTemplate.Document.Dms &&
                            table.TableTemplate.Document.Volume == tTemplate.Document.Volume &&
                            table.TableTemplate.Document.VersionID == tTemplate.Document.VersionID)
                        {
                            table.TableTemplate = tTemplate;
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                        table.TableTemplate.InsertDb();
                }

                // handle Table type
                table.TableType = type;
                // There is no default case. An unlisted TableType leaves the scope prefix empty,
                // so the lookups become "/velvovo-publication/TocMaster" and similar.
                switch (type)
                {
                    case TableType.Doc:
                        tableTypeDesc = "Doc";
                        break;
                    case TableType.Module:
                        tableTypeDesc = "Module";
                        break;
                    case TableType.Overall:
                        tableTypeDesc = "Overall";
                        break;
                    case TableType.AllPurpose:
                        tableTypeDesc = "AllPurpose";
                        break;
                    case TableType.Section:
                        tableTypeDesc = "Section";
                        break;
                    case TableType.Volume:
                        tableTypeDesc = "Volume";
                        break;
                }

                // handle table content type
                table.TableContentType = tableContentType;
                // The default branch covers TableContentType.Table and any other value, producing
                // "Toc" with a lower-case "oc", unlike "TOL", "TOF" and "TOT".
                switch (tableContentType)
                {
                    case TableContentType.Figure:
                        tableContentDesc = "TOF";
                        break;
                    case TableContentType.List:
                        tableContentDesc = "TOL";
                        break;
                    case TableContentType.Transparency:
                        tableContentDesc = "TOT";
                        break;
                    default:
                        tableContentDesc = "Toc";
                        break;
                }

                // Handle the master page
                XmlNode tabMasterNode = xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Master", tableTypeDesc, tableContentDesc));
                // The scope and content prefixes form the element name. For example,
                // TableType.Volume with TableContentType.List looks for
                // "/velvovo-publication/VolumeTOLMaster". Without that element, or without both of
                // its attributes, table.MasterPage is not set here.
                if (tabMasterNode != null)
                {
                    if (tabMasterNode.Attributes["Name"] != null && tabMasterNode.Attributes["dmsRenditionKey"] != null)
                    {
                        table.MasterPage = CreateMasterPage();
                        table.MasterPage.Name = tabMasterNode.Attributes["Name"].Value;
                        IDmsRendition dmsRendition = GetRendition(tabMasterNode);
                        // A failed rendition lookup leaves the table without a master page but
                        // still returns the table.
                        if (dmsRendition == null)
                            table.MasterPage = null;
                        else
                        {
                            table.MasterPage.Document = dmsRendition;

                            // Same matching rule as for templates: a stored master page with equal
                            // Dms, Volume and VersionID replaces the new one, and only an
                            // unmatched master page is inserted.
                            MasterPageCollection mpColl = CreateMasterPage().GetMasterPageList() as MasterPageCollection;
                            bool bFound = false;
                            foreach (IMasterPage mpTemplate in mpColl)
                            {
                                if (table.MasterPage.Document.Dms == mpTemplate.Document.Dms &&
                                    table.MasterPage.Document.Volume == mpTemplate.Document.Volume &&
                                    table.MasterPage.Document.VersionID == mpTemplate.Document.VersionID)
                                {
                                    table.MasterPage = mpTemplate;
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound)
                                table.MasterPage.InsertDb();
                        }
                    }
                }

                // The format string comes from the template node itself, not from the Options
                // element; when the attribute is missing, the table's value is not set here.
                if (xmlTocNode.Attributes["format-string"] != null)
                    table.FormatString = xmlTocNode.Attributes["format-string"].Value;


                // Options
                if (xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)) != null &&
                    xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["include-node-number"] != null)
                {
                    // Each option reads the element "{scope}{content}Options", for example
                    // "/velvovo-publication/ModuleTocOptions". It is applied only when both the
                    // element and the attribute exist. An unparsable boolean sets that option to
                    // false and leaves the table intact.
                    try
                    {
                        table.UseNodeNumber = Convert.ToBoolean(xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["include-node-number"].Value);
                    }
                    catch
                    {
                        table.UseNodeNumber = false;
                    }
                }
                if (xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)) != null &&
                    xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["use-short-title"] != null)
                {
                    try
                    {
                        table.UseShortNodeTitle = Convert.ToBoolean(xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["use-short-title"].Value);
                    }
                    catch
                    {
                        table.UseShortNodeTitle = false;
                    }
                }
                if (xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)) != null &&
                    xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["add-parent-node"] != null)
                {
                    try
                    {
                        table.AddParentNode = Convert.ToBoolean(xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["add-parent-node"].Value);
                    }
                    catch
                    {
                        table.AddParentNode = false;
                    }
                }
                if (xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)) != null &&
                    xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["ignore-empty-outlines"] != null)
                {
                    try
                    {
                        table.IgnoreEmptyOutlineNodes = Convert.ToBoolean(xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["ignore-empty-outlines"].Value);
                    }
                    catch
                    {
                        table.IgnoreEmptyOutlineNodes = false;
                    }
                }
                if (xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)) != null &&
                    xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["include-tables"] != null)
                {
                    try
                    {
                        table.IncludeTableNodes = Convert.ToBoolean(xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["include-tables"].Value);
                    }
                    catch
                    {
                        table.IncludeTableNodes = false;
                    }
                }
                if (xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)) != null &&
                    xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["donot-link-extra-cols"] != null)
                {
                    try
                    {
                        table.DoNotLinkExtraColumns = Convert.ToBoolean(xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["donot-link-extra-cols"].Value);
                    }
                    catch
                    {
                        table.DoNotLinkExtraColumns = false;
                    }
                }

                // TableMatchRules is built from the raw attribute text with no inner try block, so
                // an exception from its constructor makes the whole method return null.
                if (xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)) != null &&
                    xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["table-match-rules"] != null)
                {
                    table.MatchRules = new TableMatchRules(xmlDoc.SelectSingleNode(String.Format("/velvovo-publication/{0}{1}Options", tableTypeDesc, tableContentDesc)).Attributes["table-match-rules"].Value);
                }
            }
            catch
            {
                return null;
            }
            return table;
        }

        /// <summary>
        /// Collects custom variables from the child nodes, keyed by their "id" attribute. A null
        /// node gives an empty list. Children whose id or value is missing or empty are skipped.
        /// </summary>
        public SortedList SetCustomVariables(XmlNode xmlNode)
        {
            SortedList custVars = new SortedList();
            if (xmlNode != null)
            {
                // Every child must have an Attributes collection. XmlNode.Attributes is null for
                // non-element children such as comments or text, and reading it then throws a
                // NullReferenceException, which is not caught here.
                foreach (XmlNode customNode in xmlNode.ChildNodes)
                {
                    // A repeated id makes SortedList.Add throw an ArgumentException, which reaches
                    // the caller. The list keeps its entries sorted by id rather than in document
                    // order.
                    if (customNode.Attributes["id"] != null && customNode.Attributes["id"].Value != string.Empty &&
                        customNode.Attributes["value"] != null &&
                        customNode.Attributes["value"].Value != string.Empty)
                        custVars.Add(customNode.Attributes["id"].Value, customNode.Attributes["value"].Value);
                }
            }
            return custVars;
        }

        #endregion
    }
}
