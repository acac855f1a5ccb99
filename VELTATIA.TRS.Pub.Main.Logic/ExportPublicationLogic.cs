/*
 * Builds an XML description of a publication and stores it as a rendition in a DMS folder.
 * ExportPublicationToFile creates the document, its root element and an empty Documents element,
 * then, depending on Options, fills the root through SaveOptionsXml and SaveTreeXml before
 * ExportOnDms saves the result. The writing helpers append to the shared XmlOutput,
 * XmlRootElement, DocsElement and DmsDocIDs that ExportPublicationToFile sets up, so they need it
 * to have run first within the same export. Each referenced DMS document goes through
 * AddDmsDocument, which lists it once under Documents, while the other elements point to files by
 * rendition key. Failures inside the per-element helpers are logged and swallowed, so a partly
 * filled element can still be exported, while SaveOptionsXml, ExportOnDms and
 * ExportPublicationToFile pass them on.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using Unity;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    public partial class ExportPublicationLogic : IExportPublication
    {
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Unity fills this factory by property injection; nothing calls it until ServiceHelper is
        /// read for the first time.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Resolves the helper lazily: the first read calls the injected factory and caches the
        /// result in _serviceHelper, and later reads return the cached object. With no factory
        /// injected it returns null, and the first use in ExportOnDms then throws into that
        /// method's catch.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            } 
        }
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Options decides which parts ExportPublicationToFile writes; with the default All, both
        /// the option elements and the node tree go into the export.
        /// </summary>
        private OptionsType _options = OptionsType.All;
        /// <summary>
        /// Only the file name part of this value is used, as the name of the rendition created in
        /// ExportOnDms.
        /// </summary>
        public string Path { get; set; }
        public OptionsType Options { get { return _options; } set { _options = value;  } }       

        private bool _partial = false;
        public bool Partial { get { return _partial; } set { _partial = value; } }
        /// <summary>
        /// Shared state of one export: ExportPublicationToFile replaces the document, root,
        /// Documents element and ID list on each call, and the helpers append to them, so two
        /// exports running at once on one instance would overwrite each other's state.
        /// </summary>
        private XmlDocument _xmlOutput;
        public XmlDocument XmlOutput { get { return _xmlOutput; } set { _xmlOutput = value; } }
        private XmlElement _xmlRootElement;
        public XmlElement XmlRootElement { get { return _xmlRootElement; } set { _xmlRootElement = value; } }
        /// <summary>
        /// Holds the InitialID of every DMS document already written under DocsElement;
        /// AddDmsDocument checks it so that each document is written only once.
        /// </summary>
        private ArrayList _dmsDocIDs;
        public ArrayList DmsDocIDs { get { return _dmsDocIDs; } set { _dmsDocIDs = value; } }
        private XmlElement _docsElement;
        public XmlElement DocsElement { get { return _docsElement; } set { _docsElement = value; } }
        private ArrayList _nodes = new ArrayList();
        public ArrayList Nodes { get { return _nodes; } set { _nodes = value; } }

        public ExportPublicationLogic()
        {
                        
        }
        //To export publication as XML file on DMS
        public void ExportPublicationToFile(IPublication publication, DmsFolder dmsFolder)
        {
            try
            {
                //First make the outer framework for the XML blueprint file
                XmlOutput = new XmlDocument();

                // The declaration node is appended before the root element because an XML
                // declaration must be the first node of the document.
                XmlNode node_XML_declaration = XmlOutput.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                XmlOutput.AppendChild(node_XML_declaration);

                // The root carries a fixed format version attribute; name and isTemplate are added
                // only when the publication has a name.
                XmlRootElement = XmlOutput.CreateElement("", "velvovo-publication", "");
                XmlRootElement.SetAttribute("version", "3.1.0.0");

                //If publication is selected, which would be the case when this method is called to export the selected publication: set a couple of attributes
                if (publication.Name != null)
                {
                    XmlRootElement.SetAttribute("name", publication.Name);
                    // Lower-casing gives "true" or "false" here, while the bool attributes written
                    // elsewhere keep the "True" or "False" text of bool.ToString.
                    XmlRootElement.SetAttribute("isTemplate", publication.IsTemplate.ToString().ToLower());
                }
                XmlOutput.AppendChild(XmlRootElement);

                //Note that this "Documents" element is not in the original XML KEIS, but we insert it here to store all DMS documents used in the XML            
                DocsElement = XmlOutput.CreateElement("", "Documents", "");
                // Documents is appended before PubType and all option and tree elements, so it
                // stays the root's first child element even though AddDmsDocument fills it only
                // later.
                XmlRootElement.AppendChild(DocsElement);

                // A fresh list for each export, so documents listed by an earlier export on the
                // same instance are not treated as already present.
                DmsDocIDs = new ArrayList();

                //First we save publication type, product and category
                if (publication.PublicationType != null)
                {
                    if (publication.PublicationType.Name != null)
                    {
                        XmlElement publicationTypeElem = XmlOutput.CreateElement("", "PubType", "");
                        publicationTypeElem.SetAttribute("value", publication.PublicationType.Name);
                        XmlRootElement.AppendChild(publicationTypeElem);
                    }
                    // Product and its Category are expected to exist whenever PublicationType
                    // does; only their Name values are tested before writing.
                    if (publication.PublicationType.Product.Name != null)
                    {
                        XmlElement P = XmlOutput.CreateElement("", "Product", "");
                        P.SetAttribute("value", publication.PublicationType.Product.Name);
                        XmlRootElement.AppendChild(P);
                    }
                    if (publication.PublicationType.Product.Category.Name != null)
                    {
                        XmlElement C = XmlOutput.CreateElement("", "Category", "");
                        C.SetAttribute("value", publication.PublicationType.Product.Category.Name);
                        XmlRootElement.AppendChild(C);
                    }
                }

                // Worked gating: All and Options write this part and the tree below, OptionTable
                // writes only this part, Tree and ExtendedTree write only the tree; any other
                // value writes neither, leaving just the header, type, product, category and the
                // empty Documents element.
                if (Options == OptionsType.All || Options == OptionsType.Options || Options == OptionsType.OptionTable)
                {
                    // A null or empty location adds no attribute at all rather than an empty one,
                    // for both the output and the table folder.
                    if (!string.IsNullOrEmpty(publication.OutPutLocation))
                    {
                        XmlRootElement.SetAttribute("OutputFolder", publication.OutPutLocation);
                    }

                    if (!string.IsNullOrEmpty(publication.TableLocation))
                    {
                        XmlRootElement.SetAttribute("TableFolder", publication.TableLocation);
                    }
                    //we create elements under "RootElement" for the options
                    SaveOptionsXml(publication);
                }

                if (Options == OptionsType.All || Options == OptionsType.Options || Options == OptionsType.Tree || Options == OptionsType.ExtendedTree)
                {
                    // Without a root node no RootNode element is written, even when Options asked
                    // for the tree.
                    if (publication.RootNode != null)
                    {
                        XmlElement rootNode = XmlOutput.CreateElement("", "RootNode", "");
                        // The RootNode element is attached to the root before SaveTreeXml runs and
                        // serves as the parent under which the tree's elements are built.
                        XmlRootElement.AppendChild(rootNode);
                        //we create elements under "RootElement" for the nodes
                        SaveTreeXml(publication.RootNode, rootNode);
                    }
                }              

                //Save the XML into Dms
                ExportOnDms(XmlOutput, dmsFolder);
            }
            catch (Exception exc)
            {
                // Errors are logged and then rethrown, so the caller learns that nothing was
                // saved.
                Log.ErrorFormat($"Publication export failed: {exc.Message}", "Publisher");
                throw;
            }
        }

        #region Save Options
        //the method to save the publication options
        public void SaveOptionsXml(IPublication publication)
        {
            // Writes the option parts onto the root in a fixed order: paper attributes, PubXref,
            // master page, tab parts, custom variables, printer options, cover and node cover
            // parts, tables, and finally OptionsXML. Unlike the per-element helpers it rethrows,
            // so a failure here stops the whole export.
            try
            {
                //We save every property of the publication that are "normal" attributes to an element of the publication: paper properties, volumeSize flag, isVolumized flag
                _xmlRootElement.SetAttribute("PaperHeight", publication.PaperHeight.ToString(CultureInfo.InvariantCulture));
                _xmlRootElement.SetAttribute("PaperWidth", publication.PaperWidth.ToString(CultureInfo.InvariantCulture));
                // A null, empty or whitespace-only unit is written as an empty string, so
                // PaperUnit is always present on the root.
                _xmlRootElement.SetAttribute("PaperUnit", string.IsNullOrWhiteSpace(publication.PaperUnit)? "": publication.PaperUnit);
                _xmlRootElement.SetAttribute("PaperType", publication.PaperSizeType.ToString());
                _xmlRootElement.SetAttribute("VolumeSize", publication.VolumeSize.ToString());

                // PubXref is written when any of these four values is not the empty string; a null
                // value also differs from string.Empty and so passes the test. Only when all four
                // are exactly empty is the element left out.
                if (publication.XrefFont != string.Empty || publication.XrefFormatString != string.Empty || publication.XrefMargin != string.Empty || publication.XrefPattern != string.Empty)
                {
                    XmlElement pXref = _xmlOutput.CreateElement("PubXref");

                    // Inside PubXref each string attribute is added only when its value is not
                    // null, so an empty string still produces an empty attribute.
                    if (publication.XrefFontFamily != null)
                    {
                        pXref.SetAttribute("fontFamily", publication.XrefFontFamily);
                    }
                    if (publication.XrefFontIsBold.ToString() != null)
                    {
                        pXref.SetAttribute("fontBold", publication.XrefFontIsBold.ToString());
                    }
                    if (publication.XrefFontIsItalic.ToString() != null)
                    {
                        pXref.SetAttribute("fontItalic", publication.XrefFontIsItalic.ToString());
                    }
                    if (publication.XrefFontSize != null)
                    {
                        pXref.SetAttribute("fontSize", publication.XrefFontSize);
                    }
                    if (publication.XrefFormatString != null)
                    {
                        pXref.SetAttribute("formatString", publication.XrefFormatString);
                    }
                    if (publication.XrefMargin != null)
                    {
                        pXref.SetAttribute("margin", publication.XrefMargin);
                    }
                    if (publication.XrefPattern != null)
                    {
                        pXref.SetAttribute("pattern", publication.XrefPattern);
                    }
                    _xmlRootElement.AppendChild(pXref);
                }
                // PubIsVolumized is written outside any check, so it is present in every options
                // export.
                _xmlRootElement.SetAttribute("PubIsVolumized", publication.IsVolumized.ToString());
                // The master page element gets id, Name and description from
                // CreateCommonTemplateAttributes, then its type and rendition key; its document is
                // listed under Documents through AddDmsDocument.
                if (publication.MasterPage != null)
                {
                    //We create an element and we assign the attributes to this publication master page


                    XmlElement master = _xmlOutput.CreateElement("MasterPage");
                    //We need to add the export method for the object type, this element    //publication, node, table                  
                    CreateCommonTemplateAttributes(master, ExportObjectType.PublicationMasterPage, null, publication);//the publication master page: masterPropr      publication master web page: readyPro
                    master.SetAttribute("master-type", publication.MasterPage.Type.ToString());
                    // dmsRenditionKey is taken from Document.ID, while AddDmsDocument keys its
                    // list on the InitialID of Document.Version.Document, so the two values come
                    // from different objects.
                    master.SetAttribute("dmsRenditionKey", publication.MasterPage.Document.ID.ToString());
                    AddDmsDocument(publication.MasterPage.Document.Version.Document);
                    _xmlRootElement.AppendChild(master);


                }
                // TabOptions is written whenever a tab exists; TabMasterPage and TabTemplate are
                // each added only when their own part is set.
                if (publication.Tab != null)
                {
                    //We create an element and we assign the attributes to all things related to Webpublication Tab
                    //We first make an element for TabOptions options (face out and node number)
                    XmlElement tab = _xmlOutput.CreateElement("TabOptions");
                    tab.SetAttribute("tab-is-face-out", publication.Tab.IsFaceOut.ToString());
                    tab.SetAttribute("tab-use-node-number", publication.Tab.UseNodeNumber.ToString());
                    _xmlRootElement.AppendChild(tab);


                    //We now make an element for the tab master pages
                    if (publication.Tab.MasterPage != null)
                    {
                        XmlElement tabmaster = _xmlOutput.CreateElement("TabMasterPage");
                        //We need to add the export method for the object type, this element is ExportObjectType.TabMasterPage=2

                        CreateCommonTemplateAttributes(tabmaster, ExportObjectType.TabMasterPage, null, publication); // the master page for a tab
                        tabmaster.SetAttribute("master-type", publication.Tab.MasterPage.Type.ToString());
                        tabmaster.SetAttribute("dmsRenditionKey", publication.Tab.MasterPage.Document.ID.ToString());
                        AddDmsDocument(publication.Tab.MasterPage.Document.Version.Document);
                        _xmlRootElement.AppendChild(tabmaster);
                    }

                    //We now make an element for the tab page documentTemplate
                    if (publication.Tab.TabTemplate != null)
                    {
                        XmlElement tabtemplate = _xmlOutput.CreateElement("TabTemplate");
                        CreateCommonTemplateAttributes(tabtemplate, ExportObjectType.TabTemplate, null, publication);
                        tabtemplate.SetAttribute("template-type", publication.Tab.TabTemplate.Type.ToString());
                        tabtemplate.SetAttribute("dmsRenditionKey", publication.Tab.TabTemplate.Document.ID.ToString());
                        AddDmsDocument(publication.Tab.TabTemplate.Document.Version.Document);
                        _xmlRootElement.AppendChild(tabtemplate);
                    }

                }
                // With a null dictionary no CustomVariables element is written; with an empty one
                // the element is written without children.
                if (publication.CustomVars != null)
                {
                    XmlElement customvariables = _xmlOutput.CreateElement("CustomVariables");
                    {
                     
                        // Entries are written in whatever order the dictionary enumerates them. A
                        // null Value makes ToString throw, and that exception passes through this
                        // method's catch and stops the export.
                        IDictionaryEnumerator  variableENU = publication.CustomVars.GetEnumerator();
                        while (variableENU.MoveNext())
                        {
                            XmlElement variable = _xmlOutput.CreateElement("CustomVariable");
                            variable.SetAttribute("id", variableENU.Key.ToString());
                            variable.SetAttribute("value", variableENU.Value.ToString());
                            customvariables.AppendChild(variable);


                        }
                        _xmlRootElement.AppendChild(customvariables);
                    }
                }
                ////We now make an element for the options for pdf (printer options)
                var prOptions = _xmlOutput.CreateElement("PrinterOptionsXML");
                _xmlRootElement.AppendChild(prOptions);
                if (publication.PrinterOptions != null)
                {
                    // Setting InnerXml parses the returned string as markup and replaces the
                    // element's children; text that is not well-formed throws an XmlException,
                    // which stops the export.
                    prOptions.InnerXml = publication.PrinterOptions.GetOptionsXml();
                }
                              

                if (publication.CoverPage != null)
                {
                    // CoverOptions and CoverPage need the cover's Document; CoverMasterPage below
                    // is written whenever a master page is set, even without a document.
                    if (publication.CoverPage.Document != null)
                    {
                        //We now make an element for the options for the cover pages
                        XmlElement coverOptions = _xmlOutput.CreateElement("CoverOptions");
                        coverOptions.SetAttribute("count-as-page", publication.CoverPage.CountAsPage.ToString());
                        _xmlRootElement.AppendChild(coverOptions);


                        //Then we make an element on each element required for coverpages
                        XmlElement cover = _xmlOutput.CreateElement("CoverPage");// the publication cover page             
                        // For this element the Name attribute comes from the cover document's
                        // name, as set in the CoverPage case of CreateCommonTemplateAttributes.
                        CreateCommonTemplateAttributes(cover, ExportObjectType.CoverPage, null, publication);//the pub cover page: coverPropr   // the pub cover: readyPro
                        cover.SetAttribute("dmsRenditionKey", publication.CoverPage.Document.ID.ToString());
                        AddDmsDocument(publication.CoverPage.Document.Version.Document);

                        _xmlRootElement.AppendChild(cover);
                    }
                    if (publication.CoverPage.MasterPage != null)
                    {

                        XmlElement coverMaster = _xmlOutput.CreateElement("CoverMasterPage");// the publication cover page's master page               
                        CreateCommonTemplateAttributes(coverMaster, ExportObjectType.CoverMasterPage, null, publication);//the pub cover master page: coverMasterPropr 
                        coverMaster.SetAttribute("master-type", publication.CoverPage.MasterPage.Type.ToString());
                        coverMaster.SetAttribute("dmsRenditionKey", publication.CoverPage.MasterPage.Document.ID.ToString());
                        AddDmsDocument(publication.CoverPage.MasterPage.Document.Version.Document);

                        _xmlRootElement.AppendChild(coverMaster);
                    }
                }
                // The default node cover follows the same pattern as the publication cover, with
                // NodeCoverOptions, NodeCoverPage and NodeCoverMasterPage as element names.
                if (publication.DefaultNodeCoverPage != null)
                {
                    if (publication.DefaultNodeCoverPage.Document != null)
                    {
                        //We now make an element for the options for the default node cover pages
                        XmlElement nodecoverOptions = _xmlOutput.CreateElement("NodeCoverOptions");
                        nodecoverOptions.SetAttribute("count-as-page", publication.DefaultNodeCoverPage.CountAsPage.ToString());
                        _xmlRootElement.AppendChild(nodecoverOptions);


                        //Then we make an element on each element required for node coverpages
                        XmlElement nodecover = _xmlOutput.CreateElement("NodeCoverPage");// the publication cover page             
                        CreateCommonTemplateAttributes(nodecover, ExportObjectType.NodeCoverPage, null, publication);//the pub cover page: coverPropr   // the pub cover: readyPro
                        nodecover.SetAttribute("dmsRenditionKey", publication.DefaultNodeCoverPage.Document.ID.ToString());
                        AddDmsDocument(publication.DefaultNodeCoverPage.Document.Version.Document);

                        _xmlRootElement.AppendChild(nodecover);
                    }
                    if (publication.DefaultNodeCoverPage.MasterPage != null)
                    {

                        XmlElement nodecoverMaster = _xmlOutput.CreateElement("NodeCoverMasterPage");// the publication cover page's master page               
                        CreateCommonTemplateAttributes(nodecoverMaster, ExportObjectType.NodeCoverMasterPage, null, publication);//the pub cover master page: coverMasterPropr 
                        nodecoverMaster.SetAttribute("master-type", publication.DefaultNodeCoverPage.MasterPage.Type.ToString());
                        nodecoverMaster.SetAttribute("dmsRenditionKey", publication.DefaultNodeCoverPage.MasterPage.Document.ID.ToString());
                        AddDmsDocument(publication.DefaultNodeCoverPage.MasterPage.Document.Version.Document);

                        _xmlRootElement.AppendChild(nodecoverMaster);
                    }
                }
                // Tables are only walked when the collection has entries, and each table adds its
                // own group of elements to the root.
                if (publication.Tables.Count > 0)
                {
                    TableCollection tblColl = publication.Tables as TableCollection;

                    // AssignTableElement logs and swallows its own failures, so one table that
                    // fails does not stop the following tables or the rest of the options.
                    foreach (ITable table in tblColl)
                    {
                        AssignTableElement(table, publication);
                    }
                }
                ////We now make an element for the options (the contents of (normal) word processing documents)
                XmlElement options = _xmlOutput.CreateElement("OptionsXML");
                _xmlRootElement.AppendChild(options);
                if (publication.PubOptions != null)
                {
                    options.InnerXml = publication.PubOptions.GetOptionsXml();
                }                             

            }
            catch (Exception exc)
            {
                Log.ErrorFormat($"Publication export failed: {exc.Message}", "Publisher");
                throw;
            }


        }

        //Common Attribute method used across different elements
        public void CreateCommonTemplateAttributes(XmlElement element, ExportObjectType type, ITable table, IPublication publication)//table added as a parameter here
        {
            // Looks up the part that matches type and copies its ID, name and description onto
            // element. The table argument is read only in the TableMasterPage and TableTemplate
            // cases, which is why the publication-level callers pass null.
            try
            {

                // Starting from empty strings means a type not handled by the switch still gets
                // id, Name and description attributes, all three empty.
                string id = string.Empty;
                string name = string.Empty;
                string description = string.Empty;

                // For CoverPage and NodeCoverPage the name comes from the linked document's
                // Version.Document.Name; the other cases use the part's own Name.
                switch (type)
                {
                    case ExportObjectType.PublicationMasterPage:
                        id = publication.MasterPage.ID.ToString();
                        name = publication.MasterPage.Name;
                        description = publication.MasterPage.Description;
                        break;
                    case ExportObjectType.TabMasterPage:
                        id = publication.Tab.MasterPage.ID.ToString();
                        name = publication.Tab.MasterPage.Name;
                        description = publication.Tab.MasterPage.Description;
                        break;
                    case ExportObjectType.TabTemplate:
                        id = publication.Tab.TabTemplate.ID.ToString();
                        name = publication.Tab.TabTemplate.Name;
                        description = publication.Tab.TabTemplate.Description;
                        break;
                    case ExportObjectType.NodeCoverPage:
                        id = publication.DefaultNodeCoverPage.ID.ToString();
                        name = publication.DefaultNodeCoverPage.Document.Version.Document.Name;
                        description = publication.DefaultNodeCoverPage.Description;
                        break;
                    case ExportObjectType.NodeCoverMasterPage:
                        id = publication.DefaultNodeCoverPage.MasterPage.ID.ToString();
                        name = publication.DefaultNodeCoverPage.MasterPage.Name;
                        description = publication.DefaultNodeCoverPage.MasterPage.Description;
                        break;
                    case ExportObjectType.CoverPage:
                        id = publication.CoverPage.ID.ToString();
                        name = publication.CoverPage.Document.Version.Document.Name;
                        description = publication.CoverPage.Description;
                        break;
                    case ExportObjectType.CoverMasterPage:
                        id = publication.CoverPage.MasterPage.ID.ToString();
                        name = publication.CoverPage.MasterPage.Name;
                        description = publication.CoverPage.MasterPage.Description;
                        break;
                    //This Case is set for the TABLE MASTER PAGE
                    case ExportObjectType.TableMasterPage:
                        id = table.MasterPage.ID.ToString();
                        name = table.MasterPage.Name;
                        description = table.MasterPage.Description;
                        break;
                    //This table is for TEMPLATE DOCUMENT (Word document)
                    case ExportObjectType.TableTemplate:
                        id = table.TableTemplate.ID.ToString();
                        name = table.TableTemplate.Name;
                        description = table.TableTemplate.Description;
                        break;

                }

                //In all cases, no matter the element, we create these three attributes
                element.SetAttribute("id", id);
                element.SetAttribute("Name", name);
                element.SetAttribute("description", description);
            }
            catch (Exception exc)
            {
                // A failure inside the switch happens before any SetAttribute, so the element is
                // kept with none of the three attributes; the exception is only logged and the
                // caller carries on.
                Log.Error(exc);
            }
        }

        //Tables (regardless of type): these tables are all in an array in the publication: publication.Tables
        //here we create an element for one table: ie 
        //<AllPurposeTocOptions
        //<AllPurposeTocMaster></>
        //</AllPurposeTocTemplate>
        //</AllPurposeTocOptions>

        //For all table-types: we create a number of CUSTOM attributes inside this increased clausole
        public void AssignTableElement(ITable table, IPublication publication)
        {
            // Builds element names from the table type and the content type and appends up to
            // three elements to the root: the Options element always, then Master and Template
            // when the table has them.
            try
            {
                string tabletype = string.Empty;
                // A table type outside these six cases leaves tabletype empty, so the element
                // names start directly with the content part, for example TocOptions.
                switch (table.TableType)
                {
                    case Common.Data.Interface.Enums.TableType.DocTableType:
                        tabletype = "Doc";
                        break;
                    case Common.Data.Interface.Enums.TableType.ModuleTableType:
                        tabletype = "Module";
                        break;
                    case Common.Data.Interface.Enums.TableType.OveralTableType:
                        tabletype = "Overall";
                        break;
                    case Common.Data.Interface.Enums.TableType.OtherTableType:
                        tabletype = "AllPurpose";
                        break;
                    case Common.Data.Interface.Enums.TableType.SectionTableType:
                        tabletype = "Section";
                        break;
                    case Common.Data.Interface.Enums.TableType.VolumeTableType:
                        tabletype = "Volume";
                        break;
                }

                string tableContentType = "";

                // Any content type other than TOF, TOL and TOT is written as Toc. Worked names:
                // OveralTableType with TOF gives OverallTOFOptions, OverallTOFMaster and
                // OverallTOFTemplate; ModuleTableType with another content type gives
                // ModuleTocOptions, ModuleTocMaster and ModuleTocTemplate.
                switch (table.TableContentType)
                {
                    case Common.Data.Interface.Enums.TableContentType.TOF:
                        tableContentType = "TOF";
                        break;

                    case Common.Data.Interface.Enums.TableContentType.TOL:
                        tableContentType = "TOL";
                        break;

                    case Common.Data.Interface.Enums.TableContentType.TOT:
                        tableContentType = "TOT";
                        break;
                    default:
                        tableContentType = "Toc";
                        break;
                }

                //We start by creating the element for the modified tablename according to contents, ie.e: overallTofOptions
                XmlElement tableContentOptions = _xmlOutput.CreateElement(tabletype + tableContentType + "Options");
                    //Then we assign the problem attributes, (the template attributes are assigned by the calling method)
                    tableContentOptions.SetAttribute("id", table.ID.ToString());
                    tableContentOptions.SetAttribute("include-node-number", table.UseNodeNumber.ToString());
                    tableContentOptions.SetAttribute("use-short-title", table.UseShortNodeTitle.ToString());
                    tableContentOptions.SetAttribute("add-parent-node", table.AddParentNode.ToString());
                    tableContentOptions.SetAttribute("ignore-empty-outlines", table.IgnoreEmptyOutlineNodes.ToString());
                    tableContentOptions.SetAttribute("include-tables", table.IncludeTableNodes.ToString());
                    tableContentOptions.SetAttribute("donot-link-extra-cols", table.DoNotLinkExtraColumns.ToString());
                    tableContentOptions.SetAttribute("table-content-type", table.GetTableContentTypeString);
                    tableContentOptions.SetAttribute("table-match-rules", table.MatchRules.ToString());
                    // The options element is appended before the master and template elements, so
                    // each table's elements follow one another in that order.
                    _xmlRootElement.AppendChild(tableContentOptions);

                if (table.MasterPage != null)
                {
                   
                        //Then we create the master page element: <ALLPURPOSETOCMaster</ALLPURPOSETOCMaster>
                          XmlElement tablecontentMaster = _xmlOutput.CreateElement(tabletype + tableContentType + "Master");
                          // The table is passed along so that the TableMasterPage case can read
                          // table.MasterPage.
                          CreateCommonTemplateAttributes(tablecontentMaster, ExportObjectType.TableMasterPage, table, publication);
                          tablecontentMaster.SetAttribute("master-type", table.MasterPage.Type.ToString());
                          tablecontentMaster.SetAttribute("dmsRenditionKey", table.MasterPage.Document.ID.ToString());
                          AddDmsDocument(table.MasterPage.Document.Version.Document);
                          _xmlRootElement.AppendChild(tablecontentMaster);                         
                }
                //Then we create the template page element: <ALLPURPOSETOCTemplate</ALLPURPOSETOCTemplate>
                if (table.TableTemplate != null)
                {
                   
                    XmlElement tablecontentTemplate = _xmlOutput.CreateElement(tabletype + tableContentType + "Template");
                    CreateCommonTemplateAttributes(tablecontentTemplate, ExportObjectType.TableTemplate, table, publication);
                    tablecontentTemplate.SetAttribute("template-type", table.TableTemplate.Type.ToString());
                    // format-string is written on the template element, not on the options
                    // element.
                    tablecontentTemplate.SetAttribute("format-string", table.FormatString);
                    tablecontentTemplate.SetAttribute("dmsRenditionKey", table.TableTemplate.Document.ID.ToString());
                    AddDmsDocument(table.TableTemplate.Document.Version.Document);
                   _xmlRootElement.AppendChild(tablecontentTemplate);
                }
            }
            catch (Exception exc)
            {
                // Only logged: elements already appended for this table stay in the output, and
                // the next table is still processed.
                Log.Error(exc);
            }
        }
        #endregion

        #region Save Nodes
        //This method exports the file pointers (docs) of type simple documents: ie word docs or pdf files
        public void ExportDocumentNode(XmlElement elem, IDocumentNode node)
        {
            // The overload is chosen by the compile-time type of node; this one reads the master
            // page from node.MasterPage, while the outline and placeholder versions read it from
            // node.Document.MasterPage.
            try
            {
                elem.SetAttribute("startPage", node.Document.StartPage.ToString());
                elem.SetAttribute("endPage", node.Document.EndPage.ToString());
                // outputPDFVersion is left out entirely when StringHelper reports the value as
                // null or empty, instead of being written blank.
                if (!StringHelper.IsNullOrEmpty(node.Document.OutputPDFVersion, true))
                    elem.SetAttribute("outputPDFVersion", node.Document.OutputPDFVersion);
                elem.SetAttribute("isSplit", node.Document.IsSplit.ToString());
                elem.SetAttribute("isScale", node.IsScaleDown.ToString());
                elem.SetAttribute("bookmarkType", node.Document.BookmarkType.ToString());
                elem.SetAttribute("dmsRenditionKey", node.Document.DmsRendition.ID.ToString());
                elem.SetAttribute("mergeTarget", node.Document.MergeTarget.ToString());

                // Master attributes are written only when the master page type is PreMaster; with
                // any other type the master is neither referenced nor listed under Documents, even
                // when one is set.
                if (node.MasterPage != null && node.Document.MasterPageType == MasterPageType.PreMaster)
                {
                    elem.SetAttribute("masterId", node.MasterPage.ID.ToString());
                    elem.SetAttribute("masterName", node.MasterPage.Name);
                    elem.SetAttribute("masterDmsRenditionKey", node.MasterPage.Document.ID.ToString());
                    AddDmsDocument(node.MasterPage.Document.Version.Document);
                }
                // The node's own document is listed after its master page, and only once across
                // the whole export.
                AddDmsDocument(node.Document.DmsDocument);
            }
            catch (Exception exc)
            {
                // Logged and swallowed, so the element keeps whatever attributes were set before
                // the failure and the tree export goes on.
                Log.Error(exc);
            }
        }
        //This method exports the outline node which can be marged with a corresponding child level node or Other node
        public void ExportDocumentNode(XmlElement elem, IOutlineNode node)
        {
            // Writes the same attributes as the document-node overload, with the PreMaster check
            // and master details taken from the node's Document.
            try
            {
                elem.SetAttribute("startPage", node.Document.StartPage.ToString());
                elem.SetAttribute("endPage", node.Document.EndPage.ToString());
                if (!StringHelper.IsNullOrEmpty(node.Document.OutputPDFVersion, true))
                    elem.SetAttribute("outputPDFVersion", node.Document.OutputPDFVersion);
                elem.SetAttribute("isSplit", node.Document.IsSplit.ToString());
                elem.SetAttribute("isScale", node.IsScaleDown.ToString());
                elem.SetAttribute("bookmarkType", node.Document.BookmarkType.ToString());
                elem.SetAttribute("dmsRenditionKey", node.Document.DmsRendition.ID.ToString());
                elem.SetAttribute("mergeTarget", node.Document.MergeTarget.ToString());
                if (node.Document.MasterPage != null && node.Document.MasterPageType == MasterPageType.PreMaster)
                {
                    elem.SetAttribute("masterId", node.Document.MasterPage.ID.ToString());
                    elem.SetAttribute("masterName", node.Document.MasterPage.Name);
                    elem.SetAttribute("masterDmsRenditionKey", node.Document.MasterPage.Document.ID.ToString());
                    AddDmsDocument(node.Document.MasterPage.Document.Version.Document);
                }
                AddDmsDocument(node.Document.DmsDocument);
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
        }

        //This method exports the chapter nodes of the parent-child-place category which would have no page property
        public void ExportDocumentNode(XmlElement elem, IPlaceholderNode node)
        {
            // Placeholder nodes get no outputPDFVersion or mergeTarget attribute; the remaining
            // attributes and the PreMaster handling match the other overloads.
            try
            {                
                elem.SetAttribute("startPage", node.Document.StartPage.ToString());
                elem.SetAttribute("endPage", node.Document.EndPage.ToString());
                elem.SetAttribute("isSplit", node.Document.IsSplit.ToString());
                elem.SetAttribute("isScale", node.IsScaleDown.ToString());
                elem.SetAttribute("bookmarkType", node.Document.BookmarkType.ToString());
                elem.SetAttribute("dmsRenditionKey", node.Document.DmsRendition.ID.ToString());
                if (node.Document.MasterPage != null && node.Document.MasterPageType == MasterPageType.PreMaster)
                {
                    elem.SetAttribute("masterId", node.Document.MasterPage.ID.ToString());
                    elem.SetAttribute("masterName", node.Document.MasterPage.Name);
                    elem.SetAttribute("masterDmsRenditionKey", node.Document.MasterPage.Document.ID.ToString());
                    AddDmsDocument(node.Document.MasterPage.Document.Version.Document);
                }
                AddDmsDocument(node.Document.DmsDocument);
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
        }

        //This method exports the node cover attachment
        public void ExportNodeCover(XmlElement elem, INodeCoverPageNode node)
        {
            // Nothing is written when the node has no cover page; the PreMaster check here uses
            // the cover page's own MasterPageType, and the master document is listed before the
            // cover document.
            try
            {
                if (node.CoverPage != null)
                {
                    elem.SetAttribute("dmsRenditionKey", node.CoverPage.Document.ID.ToString());
                    elem.SetAttribute("count-as-page", node.CoverPage.CountAsPage.ToString());
                    if (node.CoverPage.MasterPage != null && node.CoverPage.MasterPageType == MasterPageType.PreMaster)
                    {
                        elem.SetAttribute("masterId", node.CoverPage.MasterPage.ID.ToString());
                        elem.SetAttribute("masterName", node.CoverPage.MasterPage.Name);
                        elem.SetAttribute("masterDmsRenditionKey", node.CoverPage.MasterPage.Document.ID.ToString());
                        AddDmsDocument(node.CoverPage.MasterPage.Document.Version.Document);
                    }
                    AddDmsDocument(node.CoverPage.Document.Version.Document);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }          
        }
        
        //This method to append the child elements of Documents under the Root element 
        public void AddDmsDocument(IDmsDocument dmsDoc)
        {
            // Needs ExportPublicationToFile to have created _dmsDocIDs and _docsElement first; if
            // they are still null the call throws, the failure is logged here and nothing is
            // added.
            try
            {
                //DmsDocIDs list contains those DMS that are already within the Documents tag
                if (!_dmsDocIDs.Contains(dmsDoc.InitialID))
                {
                    // Worked case: if a master page and a node both refer to a document with the
                    // same InitialID, the second call finds it in the list and adds nothing, so
                    // Documents holds one DmsDocument entry for both.
                    _dmsDocIDs.Add(dmsDoc.InitialID);
                    // Passing the output document lets GetXml build the node in the same document
                    // it is appended to, which AppendChild requires.
                    _docsElement.AppendChild(dmsDoc.GetXml(_xmlOutput, "DmsDocument"));
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
        }
        #endregion
        
        #region Export DMS
        //This method will export the XML to DMS
        private void ExportOnDms(XmlDocument exportFile, DmsFolder dmsFolder)
        {
            // Serializes the finished document into memory and creates a rendition from that
            // stream in dmsFolder, named with the file name taken from Path.
            try
            {
                // The repository is disposed when this block ends, after both repository calls
                // have run.
                using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        exportFile.Save(memoryStream);
                        // Rewinding is needed because Save leaves the position at the end of the
                        // stream; without it the repository would start reading at the end and
                        // find no data.
                        memoryStream.Position = 0;
                        //This is the entire path file name of the General Publication XML that we will save on the DMS
                        string outputFile = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(Path);

                        // The helper above is written with its full namespace because a bare Path
                        // inside this class refers to the Path property.
                        var dms = dmsMetaRepository.FolderCreateRenditionWithStream(dmsFolder, memoryStream, outputFile, null, NextVersion.Current);
                        // The value returned by the create call is passed straight to
                        // RenditionGetFile, whose own result is not used here.
                        dmsMetaRepository.RenditionGetFile(dms);

                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including a null ServiceHelper, reaches ExportPublicationToFile,
                // which logs it and passes it on to its caller.
                throw exc;
            }
        }

        #endregion
    }
}
