/*
 * Reads publication settings from an ixp3 XML document and copies them onto publication objects.
 * ReadXmlDocFrom fetches a DMS file's ixp3 content into a GUID-named file under the login session
 * folder and loads it. SetPubFromIxp3 and ReadIxp3OutputType both start from that document.
 * ParseRegionAndVersionByIxp3 does its own fetch, and ImportPublication works on a document the
 * caller has already loaded. Collaborators come from Unity-injected factory delegates and are
 * cached on first use. Most failures are logged and end as empty outputs, an empty document or
 * false, rather than being thrown.
 */
using log4net;
using System;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic.WizardUtilities;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Xml;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using Unity;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Linq.Expressions;
using VELTATIA.TRS.Common.AuditTrail.Interface;
namespace VELTATIA.TRS.Pub.Main.Logic
{
    public class ImportIxp3Logic : IImportIxp3Logic
    {
        ///<summary>logger for logging</summary>
        private readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cache for ServiceHelper; it stays null until the property is first read.
        /// </summary>
        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Calls the injected factory only while the cache is null, so the first non-null result is
        /// reused for the object's lifetime. If GetServiceHelper was never injected, the property
        /// returns null, and any caller dereferencing it fails.
        /// </summary>
        public IServiceHelper ServiceHelper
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

        private IImportEngineLogic _importEngineLogic;

        [Dependency]
        public Func<IImportEngineLogic> GetImportEngineLogic { get; set; }

        /// <summary>
        /// Same lazy pattern as ServiceHelper: the factory is called once, on first read, and the
        /// result is cached. The property returns null when no factory was injected.
        /// </summary>
        public IImportEngineLogic ImportEngineLogic
        {
            get
            {
                if (_importEngineLogic == null && GetImportEngineLogic != null)
                {
                    _importEngineLogic = GetImportEngineLogic();
                }
                return _importEngineLogic;
            }
        }
        private Ixp3Utilities _ixp3Utilities;

        [Dependency]
        public Func<Ixp3Utilities> CreateIxp3Utilities { get; set; }

        /// <summary>
        /// Same lazy, cached pattern, exposed only to derived classes. Every Ixp3UtilitiesLogic
        /// call in SetPubFromIxp3 depends on CreateIxp3Utilities having been injected.
        /// </summary>
        protected Ixp3Utilities Ixp3UtilitiesLogic
        {
            get
            {
                if (_ixp3Utilities == null && CreateIxp3Utilities != null)
                {
                    _ixp3Utilities = CreateIxp3Utilities();
                }
                return _ixp3Utilities;
            }
        }

        [Dependency]
        public Func<IStandardDoc, XmlDocument, IPublication, IIxp3Common> CreateIxp3Common { get; set; }

        /// <summary>
        /// Copies category, product, pubType and name from the loaded ixp3 onto the attributes of
        /// StandardDoc.PublicationNode. Those attributes must already exist on that node, or the
        /// assignment throws. Returns false with a message when the root element or the name
        /// attribute is missing.
        /// </summary>
        public bool ImportPublication(XmlDocument xmlDoc, IStandardDoc standardDoc, out string errorString)
        {
            errorString = string.Empty;
            XmlNode xmlPubNode;
            // The root element is required; without it nothing is copied and errorString explains
            // why.
            if (xmlDoc.SelectSingleNode("/velvovo-publication") != null)
            {
                xmlPubNode = xmlDoc.SelectSingleNode("/velvovo-publication");
            }
            else
            {
                errorString = "XML file does not have the velvovo-publication element.";
                return false;
            }

            XmlNode pubNode = standardDoc.PublicationNode;
            XmlNode xmlCategory = xmlDoc.SelectSingleNode("/velvovo-publication/Category");
            XmlNode xmlProduct = xmlDoc.SelectSingleNode("/velvovo-publication/Product");
            XmlNode xmlPubType = xmlDoc.SelectSingleNode("/velvovo-publication/PubType");

            // The reads are nested: Product is read only when Category exists, and PubType only
            // when Product exists. For example, a file with Product but no Category leaves the
            // product attribute unchanged.
            if (xmlCategory != null)
            {
                if ((xmlCategory.Attributes != null) && (xmlCategory.Attributes["value"] != null))
                {
                    pubNode.Attributes["category"].Value = xmlCategory.Attributes["value"].Value;
                }
                if (xmlProduct != null)
                {
                    if (xmlProduct.Attributes["value"] != null)
                    {
                        pubNode.Attributes["product"].Value = xmlProduct.Attributes["value"].Value;
                    }
                    if (xmlPubType != null)
                    {
                        if (xmlPubType.Attributes["value"] != null)
                        {
                            pubNode.Attributes["pubType"].Value = xmlPubType.Attributes["value"].Value;
                        }
                    }
                }
            }

            // The name check comes last, so when it fails, category, product and pubType may
            // already have been written to pubNode before false is returned.
            if (xmlPubNode != null && xmlPubNode.Attributes["name"] != null)
            {
                pubNode.Attributes["name"].Value = xmlPubNode.Attributes["name"].Value;
            }
            else
            {
                errorString = "XML file does not have a publication name.";
                return false;
            }

            return true;
        }
        /// <summary>
        /// Fetches the file's ixp3 content to a temp file and reads Region and DTDVersion from
        /// OptionsXML/PubOptions. Both outputs start empty and stay empty when a node is absent.
        /// Any exception is logged and swallowed, so a failed fetch gives two empty strings, not an
        /// error.
        /// </summary>
        public virtual void ParseRegionAndVersionByIxp3(DmsFile dmsFile, out string region, out string version)
        {
            region = "";
            version = "";
            try
            {
                // A new GUID file name gives each call its own temp file in the session folder;
                // the folder is created first if it does not exist.
                string sPath = System.IO.Path.Combine(ServiceHelper.LoginService.SessionFolder, Guid.NewGuid().ToString());
                if (!VELTATIA.TRS.Common.Win.IO.Directory.Exists(ServiceHelper.LoginService.SessionFolder))
                    VELTATIA.TRS.Common.Win.IO.Directory.CreateDirectory(ServiceHelper.LoginService.SessionFolder);
                // The volume is resolved from the file's full path here, whereas ReadXmlDocFrom
                // uses dmsFile.Volume directly.
                DmsVolume dmsVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(dmsFile.FullPath);
                XmlDocument xmlDoc;
                using (var x = LogTimerFactory.DMSTimer(Log, "ParseRegionAndVersionByIxp3"))
                {
                    using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        // Uses the first content type that the volume maps to the "ixp3"
                        // extension; an empty list throws and ends in the catch below.
                        dmsRepository.FileGetFileWithContentType(dmsFile, dmsRepository.VolumeDosExt2ContentType(dmsVolume, "ixp3")[0], sPath, null);
                    }
                }
                xmlDoc = new XmlDocument();
                xmlDoc.Load(sPath);

                // Parse Publication Region and Version
                XmlNode xRegion = xmlDoc.SelectSingleNode("/velvovo-publication/OptionsXML/PubOptions/Region");
                XmlNode xVersion = xmlDoc.SelectSingleNode("/velvovo-publication/OptionsXML/PubOptions/DTDVersion");
                if (xRegion != null)
                {
                    region = xRegion.InnerText;
                }

                if (xVersion != null)
                {
                    version = xVersion.InnerText;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Returns an XmlDocument in every case, never null: an empty one when anything fails, so
        /// callers can run SelectSingleNode without a null check. A null dmsFile leaves sPath
        /// empty, then throws at dmsFile.Volume, and the empty document is returned.
        /// </summary>
        public XmlDocument ReadXmlDocFrom(DmsFile dmsFile)
        {
            string sPath = string.Empty;
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                ILoginService loginService = ServiceHelper.LoginService;
                if (dmsFile != null)
                {
                    sPath = System.IO.Path.Combine(loginService.SessionFolder, Guid.NewGuid().ToString());
                }
                // The repository comes from ImportEngineLogic's service helper, while the session
                // folder comes from this class's ServiceHelper; both must be available.
                using (IDmsMetaRepository dmsRepository = ImportEngineLogic.ServiceHelper.GetDmsMetaRepository())
                {
                    dmsRepository.FileGetFileWithContentType(dmsFile, dmsRepository.VolumeDosExt2ContentType(dmsFile.Volume, "ixp3")[0], sPath, null);
                }
                // The file is loaded only when a temp path was built.
                if (sPath != string.Empty)
                {
                    xmlDoc.Load(sPath);
                }
                return xmlDoc;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return xmlDoc;
            }
        }

        /// <summary>
        /// Set the publication of ICustomObject with values of ixp3
        /// </summary>
        /// <param name="customObject"></param>
        /// <param name="dmsFile"></param>
        public void SetPubFromIxp3(ref ICustomObject customObject, DmsFile dmsFile)
        {

            // An unreadable file yields an empty document, so pubNode below is null and the
            // publication is left untouched.
            XmlDocument xmlDoc = ReadXmlDocFrom(dmsFile);

            IPublication pubOuter = customObject.Publication;

            XmlNode pubNode = xmlDoc.SelectSingleNode("/velvovo-publication");
            // Every step below writes onto the same IPublication instance held by customObject;
            // the ref parameter itself is never reassigned.
            if (pubNode != null)
            {
                // Insert Renditions
                Ixp3UtilitiesLogic.InitRenditions(xmlDoc, pubOuter);

                // Volume Size
                pubOuter.VolumeSize = Ixp3UtilitiesLogic.SetVolumeSize(pubNode.Attributes["VolumeSize"]);

                // OutPut Location
                pubOuter.OutPutLocation = Ixp3UtilitiesLogic.SetOutputLocation(pubNode.Attributes["OutputFolder"]);

                // Table Location
                pubOuter.TableLocation = Ixp3UtilitiesLogic.SetOutputLocation(pubNode.Attributes["TableFolder"]);

                // Page Size
                pubOuter.PaperSize = Ixp3UtilitiesLogic.SetPageSize(pubNode);

                // PubOptions
                OutputType outputType = OutputType.ctd;
                // The existing OutputType is kept because SetPublicationOptions returns a new
                // options object. When the publication had no options yet, ctd is used.
                if (pubOuter.PubOptions != null)
                {
                    outputType = pubOuter.PubOptions.OutputType;
                }
                pubOuter.PubOptions = Ixp3UtilitiesLogic.SetPublicationOptions(xmlDoc.SelectSingleNode("/velvovo-publication/OptionsXML"));
                // This line depends on SetPublicationOptions returning a non-null object.
                pubOuter.PubOptions.OutputType = outputType;

                //Printer Options
                pubOuter.PrinterOptions = Ixp3UtilitiesLogic.SetPrinterOptions(xmlDoc.SelectSingleNode("/velvovo-publication/PrinterOptionsXML"));

                // Xref font, format string
                if (xmlDoc.SelectSingleNode("/velvovo-publication/PubXref") != null)
                {
                    // The four xref values are replaced only when a PubXref element exists;
                    // otherwise the publication keeps its previous xref settings.
                    pubOuter.XrefFont = Ixp3UtilitiesLogic.SetXRefFont(xmlDoc.SelectSingleNode("/velvovo-publication/PubXref"));

                    pubOuter.XrefFormatString = Ixp3UtilitiesLogic.SetXRefFormatString(xmlDoc.SelectSingleNode("/velvovo-publication/PubXref").Attributes["formatString"]);

                    pubOuter.XrefPattern = Ixp3UtilitiesLogic.SetXRefPattern(xmlDoc.SelectSingleNode("/velvovo-publication/PubXref").Attributes["pattern"]);

                    pubOuter.XrefMargin = Ixp3UtilitiesLogic.SetXRefMargin(xmlDoc.SelectSingleNode("/velvovo-publication/PubXref").Attributes["margin"]);
                }
                // The master page, cover, node cover and tab are assigned only when the utility
                // returns non-null, so values already on the publication survive when the ixp3
                // lacks them.
                IMasterPage masterPage = Ixp3UtilitiesLogic.ProcessMaster(xmlDoc);
                if (masterPage != null)
                {
                    pubOuter.MasterPage = masterPage;
                }

                ICoverPage cover = Ixp3UtilitiesLogic.ProcessCover(xmlDoc);
                if (cover != null)
                {
                    pubOuter.CoverPage = cover;
                }

                ICoverPage pageCover = Ixp3UtilitiesLogic.ProcessNodeCover(xmlDoc);
                if (pageCover != null)
                {
                    pubOuter.DefaultNodeCoverPage = pageCover;
                }

                ITab tab = Ixp3UtilitiesLogic.ProcessTab(xmlDoc);
                if (tab != null)
                {
                    pubOuter.Tab = tab;
                }

                // Tables are replaced only when at least one was read; this relies on
                // ProcessTables returning a collection rather than null.
                TableCollection tableCol = Ixp3UtilitiesLogic.ProcessTables(xmlDoc, pubOuter);
                if (tableCol.Count > 0)
                {
                    pubOuter.Tables = tableCol;
                }
                // CustomVariables
                pubOuter.CustomVars = Ixp3UtilitiesLogic.SetCustomVariables(xmlDoc.SelectSingleNode("/velvovo-publication/CustomVariables"));
            }
        }

        /// <summary>
        /// Get the output type, publicaton name, and the output folder from the xml content of the ixp3.
        /// </summary>
        /// <param name="dmsFile"></param>
        /// <param name="name"> Publication name</param>
        /// <param name="outputFolder">The output folder</param>
        /// <param name="outputType">A string that contains the output type of the publication.</param>
        /// <returns></returns>
        public bool ReadIxp3OutputType(DmsFile dmsFile, out string name, out string outputFolder, out string outputType)
        {
            string sPath = string.Empty;
            name = string.Empty;
            outputType = string.Empty;
            outputFolder = string.Empty;

            try
            {
                // The empty-document fallback from ReadXmlDocFrom makes every lookup below return
                // null, so the method returns false.
                XmlDocument xmlDoc = ReadXmlDocFrom(dmsFile);

                if (xmlDoc.SelectSingleNode("/velvovo-publication") != null)
                {
                    XmlNode xPub = xmlDoc.SelectSingleNode("/velvovo-publication");
                    // A missing name attribute throws here; the outer catch logs it and returns
                    // false.
                    name = xPub.Attributes["name"].Value;
                    if (xPub.Attributes["OutputFolder"] != null)
                    {
                        outputFolder = xPub.Attributes["OutputFolder"].Value;
                    }
                }

                // Without OptionsXML the result is false, but name and outputFolder keep any
                // values already read.
                if (xmlDoc.SelectSingleNode("/velvovo-publication/OptionsXML") != null)
                {
                    XmlNode xOpi = xmlDoc.SelectSingleNode("/velvovo-publication/OptionsXML");
                    // The inner XML of OptionsXML is parsed as a document of its own, which works
                    // only when it has a single root element.
                    string sOpi = xOpi.InnerXml;
                    string result = string.Empty;

                    // The first attempt parses the raw text. If that throws, whether from a parse
                    // error or from a missing OutputType node, the text is XML-decoded via
                    // ImportEngineLogic and parsed again. A failure on the second attempt reaches
                    // the outer catch and returns false.
                    try
                    {
                        XmlDocument xmlDocOpi = new XmlDocument();
                        xmlDocOpi.LoadXml(sOpi);
                        result = xmlDocOpi.SelectSingleNode("//OutputType").InnerText;
                    }
                    catch
                    {
                        string decoded = ImportEngineLogic.XmlDecode(sOpi);
                        XmlDocument xmlDocOpi = new XmlDocument();
                        xmlDocOpi.LoadXml(decoded);
                        result = xmlDocOpi.SelectSingleNode("//OutputType").InnerText;
                    }
                    if (result != string.Empty)
                    {
                        // The match ignores case, but the original text is returned. For example,
                        // "CTD" gives outputType "CTD" and true, while "pdf" gives false with
                        // outputType still empty.
                        switch (result.ToLower())
                        {
                            case "ctd":
                            case "hybrid":
                            case "report":
                            case "generic":
                                outputType = result;
                                break;
                            default:
                                return false;
                        }
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }
    }
}
