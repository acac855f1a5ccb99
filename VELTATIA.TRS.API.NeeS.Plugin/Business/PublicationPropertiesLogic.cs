using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using VELTATIA.TRS.WCF.DB.Objects;
using System.Drawing.Text;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Collections.Generic;
using JDFPrinterOptionDropDownType = VELTATIA.TRS.API.NeeS.Plugin.Models.PrinterOptionDropDownType;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Provides business logic for managing publication properties and options, including layout, 
    /// printing, bookmarks, tabs, cross-references, PDF settings, volumes, and more. 
    /// Encapsulates access to multiple option logic services and offers async operations for CRUD and data transfer tasks.
    /// </summary>
    public class PublicationPropertiesLogic : BaseNeeSLogic
    {
        #region Private Read Only
        /// <summary>
        /// The logger is named after this class, taken from the declaring type of the static
        /// initializer.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Private Read Only

        #region Private properties
        // Services
        private PubOptionVolumeLogic _volumeLogic;
        private PubOptionOutputLogic _outputLogic;
        private PubOptionTableLogic _tableLogic;
        private PubOptionTabLogic _tabLogic;
        private PubOptionCrossReferenceLogic _crossReferenceLogic;
        private PubOptionPDFLogic _pdfLogic;
        private PubOptionBookmarkLogic _bookmarkLogic;
        private PubOptionNodeCoverLogic _nodeCoverLogic;
        private PubOptionCustomVariablesLogic _customVariablesLogic;
        private PublicationLogic _publicationLogic;
        private PubOptionDocumentPropertiesLogic _documentPropertiesLogic;
        private PubOptionPrinterLogic _printerOption;
        private PubOptionAutomationLogic _automationLogic;

        // Data mapping for printer options
        private static Dictionary<JDFPrinterOptionDropDownType, Func<PublicationPropertiesLogic, PubOptionPrinterLogic, List<NameItemModel>>> _printerOptionDropDownData =
        new Dictionary<JDFPrinterOptionDropDownType, Func<PublicationPropertiesLogic, PubOptionPrinterLogic, List<NameItemModel>>>()
        {
            { JDFPrinterOptionDropDownType.XRXVersion, (m, printerLogic) => m.ConverData(printerLogic.XRXVersion)},
            { JDFPrinterOptionDropDownType.JDFSchema, (m, printerLogic) => m.ConverData(printerLogic.JDFSchema)},
            { JDFPrinterOptionDropDownType.XPIFDTDD, (m, printerLogic) => m.ConverData(printerLogic.XPIFDTD)},
            { JDFPrinterOptionDropDownType.HoleType, (m, printerLogic) => m.ConverData(printerLogic.HoleType)},
            { JDFPrinterOptionDropDownType.TabWidth, (m, printerLogic) => m.ConverData(printerLogic.TabWidth)},
            { JDFPrinterOptionDropDownType.TabCut, (m, printerLogic) => m.ConverData(printerLogic.TabCut)},
            { JDFPrinterOptionDropDownType.TabColor, (m, printerLogic) => m.ConverData(printerLogic.TabColor)}
        };
        #endregion Private properties

        #region Dependency Injection
        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionVolumeLogic"/>.
        /// This delegate is used to resolve the volume-related business logic component dynamically,
        /// typically through dependency injection or service location, allowing for loose coupling
        /// and easier testing or substitution of implementations.
        /// </summary>
        [Dependency]
        public Func<PubOptionVolumeLogic> VolumeLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionVolumeLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the volume logic is reused,
        /// using the provided <see cref="VolumeLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionVolumeLogic GetVolumeLogicService
        {
            get
            {
                // The factory runs at most once per instance, and the result is reused afterwards.
                // The check is not synchronized, so concurrent first access on one instance may
                // call the factory twice. When no factory was injected, this returns null and the
                // caller throws NullReferenceException. The same holds for every getter below.
                if (_volumeLogic == null && VolumeLogic != null)
                {
                    _volumeLogic = VolumeLogic();
                }
                return _volumeLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionOutputLogic"/>.
        /// This delegate is used to dynamically resolve the output options business logic component,
        /// typically via dependency injection, facilitating loose coupling and easier testing.
        /// </summary>
        [Dependency]
        public Func<PubOptionOutputLogic> OutputLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionOutputLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the output logic is reused,
        /// using the provided <see cref="OutputLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionOutputLogic GetOutputLogicService
        {
            get
            {
                if (_outputLogic == null && OutputLogic != null)
                {
                    _outputLogic = OutputLogic();
                }
                return _outputLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionTableLogic"/>.
        /// This delegate is used to resolve the table-related business logic component dynamically,
        /// typically through dependency injection or service location, allowing for loose coupling
        /// and easier testing or substitution of implementations.
        /// </summary>
        [Dependency]
        public Func<PubOptionTableLogic> TableLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionTableLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the table logic is reused,
        /// using the provided <see cref="TableLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionTableLogic GetTableLogicService
        {
            get
            {
                if (_tableLogic == null && TableLogic != null)
                {
                    _tableLogic = TableLogic();
                }
                return _tableLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionTabLogic"/>.
        /// This delegate is used to dynamically resolve the tab options business logic component,
        /// typically via dependency injection, facilitating loose coupling and easier testing.
        /// </summary>
        [Dependency]
        public Func<PubOptionTabLogic> TabLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionTabLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the tab options logic is reused,
        /// using the provided <see cref="TabLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionTabLogic GetTabLogicService
        {
            get
            {
                if (_tabLogic == null && TabLogic != null)
                {
                    _tabLogic = TabLogic();
                }
                return _tabLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionCrossReferenceLogic"/>.
        /// This delegate is used to dynamically resolve the cross-reference business logic component,
        /// typically via dependency injection, promoting loose coupling and easier unit testing.
        /// </summary>
        [Dependency]
        public Func<PubOptionCrossReferenceLogic> CrossReferenceLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionCrossReferenceLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the cross-reference logic is reused,
        /// using the provided <see cref="CrossReferenceLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionCrossReferenceLogic GetCrossReferenceLogicService
        {
            get
            {
                if (_crossReferenceLogic == null && CrossReferenceLogic != null)
                {
                    _crossReferenceLogic = CrossReferenceLogic();
                }
                return _crossReferenceLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionPDFLogic"/>.
        /// This delegate is used to dynamically resolve the PDF options business logic component,
        /// typically via dependency injection, supporting loose coupling and easier testing.
        /// </summary>
        [Dependency]
        public Func<PubOptionPDFLogic> PDFLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionPDFLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the PDF options logic is reused,
        /// using the provided <see cref="PDFLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionPDFLogic GetPDFLogicService
        {
            get
            {
                if (_pdfLogic == null && PDFLogic != null)
                {
                    _pdfLogic = PDFLogic();
                }
                return _pdfLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionBookmarkLogic"/>.
        /// This delegate is used to dynamically resolve the bookmark-related business logic component,
        /// typically via dependency injection, enabling loose coupling and easier testing.
        /// </summary>
        [Dependency]
        public Func<PubOptionBookmarkLogic> BookmarkLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionBookmarkLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the bookmark logic is reused,
        /// using the provided <see cref="BookmarkLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionBookmarkLogic GetBookmarkLogicService
        {
            get
            {
                if (_bookmarkLogic == null && BookmarkLogic != null)
                {
                    _bookmarkLogic = BookmarkLogic();
                }
                return _bookmarkLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionNodeCoverLogic"/>.
        /// This delegate is used to dynamically resolve the node cover options business logic component,
        /// typically via dependency injection, facilitating separation of concerns and easier unit testing.
        /// </summary>
        [Dependency]
        public Func<PubOptionNodeCoverLogic> NodeCoverLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionNodeCoverLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the node cover logic is reused,
        /// using the provided <see cref="NodeCoverLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionNodeCoverLogic GetNodeCoverLogicService
        {
            get
            {
                if (_nodeCoverLogic == null && NodeCoverLogic != null)
                {
                    _nodeCoverLogic = NodeCoverLogic();
                }
                return _nodeCoverLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionCustomVariablesLogic"/>.
        /// This delegate is used to dynamically resolve the custom variables options business logic component,
        /// typically through dependency injection, promoting loose coupling and easier testing.
        /// </summary>
        [Dependency]
        public Func<PubOptionCustomVariablesLogic> CustomVariablesLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionCustomVariablesLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the custom variables logic is reused,
        /// using the provided <see cref="CustomVariablesLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionCustomVariablesLogic GetCustomVariablesLogicService
        {
            get
            {
                if (_customVariablesLogic == null && CustomVariablesLogic != null)
                {
                    _customVariablesLogic = CustomVariablesLogic();
                }
                return _customVariablesLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PublicationLogic"/>.
        /// This delegate is used to dynamically resolve the publication business logic component,
        /// typically via dependency injection, enabling modularity, easier testing, and flexible resolution of publication logic.
        /// </summary>
        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PublicationLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the publication logic is reused,
        /// using the provided <see cref="PublicationLogic"/> factory method if needed.
        /// </summary>
        public PublicationLogic GetPublicationLogicService
        {
            get
            {
                // This getter is public while the other service getters are protected. Every
                // publication load in this class goes through it.
                if (_publicationLogic == null && PublicationLogic != null)
                {
                    _publicationLogic = PublicationLogic();
                }
                return _publicationLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionDocumentPropertiesLogic"/>.
        /// This delegate is used to dynamically resolve the document properties business logic component,
        /// typically through dependency injection, supporting separation of concerns and easier testing.
        /// </summary>
        [Dependency]
        public Func<PubOptionDocumentPropertiesLogic> DocumentPropertiesLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionDocumentPropertiesLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the document properties logic is reused,
        /// using the provided <see cref="DocumentPropertiesLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionDocumentPropertiesLogic GetDocumentPropertiesLogic
        {
            get
            {
                if (_documentPropertiesLogic == null && DocumentPropertiesLogic != null)
                {
                    _documentPropertiesLogic = DocumentPropertiesLogic();
                }
                return _documentPropertiesLogic;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionPrinterLogic"/>.
        /// This delegate enables the dynamic resolution of the printer options business logic component,
        /// typically via dependency injection, which helps promote loose coupling and better testability.
        /// </summary>
        [Dependency]
        public Func<PubOptionPrinterLogic> PrinterOptionLogicService { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionPrinterLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the printer options logic is reused,
        /// using the provided <see cref="PrinterOptionLogicService"/> factory method if needed.
        /// </summary>
        protected PubOptionPrinterLogic GetPrinterOptionLogicService
        {
            get
            {
                // The printer service backs the individual list methods, the dropdown map and
                // SavePrintOption. All of them share this single lazily created instance.
                if (_printerOption == null && PrinterOptionLogicService != null)
                {
                    _printerOption = PrinterOptionLogicService();
                }
                return _printerOption;
            }
        }

        /// <summary>
        /// Gets or sets the factory method responsible for creating instances of <see cref="PubOptionAutomationLogic"/>.
        /// This delegate facilitates the dynamic resolution of the automation options business logic component,
        /// typically via dependency injection, promoting modularity and testability in automation scenarios.
        /// </summary>
        [Dependency]
        public Func<PubOptionAutomationLogic> AutomationLogic { get; set; }

        /// <summary>
        /// Returns the <see cref="PubOptionAutomationLogic"/> instance, creating it lazily if necessary.
        /// Ensures that a single instance of the automation options logic is reused,
        /// using the provided <see cref="AutomationLogic"/> factory method if needed.
        /// </summary>
        protected PubOptionAutomationLogic GetAutomationLogicService
        {
            get
            {
                if (_automationLogic == null && AutomationLogic != null)
                {
                    _automationLogic = AutomationLogic();
                }
                return _automationLogic;
            }
        }
        #endregion Dependency Injection

        public async Task<PubOptionVolumeModel> GetVolumeData(long publicationID)
        {
            // The publication is loaded under the current login's user name on every call. Nothing
            // is cached between the Get...Data methods, so each call reflects the stored state.
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetVolumeLogicService.GetVolumeData(publication));
        }

        public async Task<PubOptionOutputModel> GetOutputData(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetOutputLogicService.GetOutputData(publication));
        }

        /// <summary>
        /// Retrieves a list of page size names for all paper size types.
        /// </summary>
        /// <returns>A task containing a list of <see cref="NameItemModel"/> with page size names.</returns>
        public async Task<List<NameItemModel>> GetPageSizeList()
        {
            List<NameItemModel> resultList = [];

            // Only the enum names are returned, in the order of their underlying values, with no
            // numeric id. Renaming a PaperSizeType member changes the text that clients get and
            // send back.
            string[] resultEnum = Enum.GetNames(typeof(PaperSizeType));
            foreach (string enumItem in resultEnum)
            {
                NameItemModel pageSizeInfo = new NameItemModel(enumItem);
                resultList.Add(pageSizeInfo);
            }

            return await Task.FromResult(resultList);
        }

        /// <summary>
        /// Retrieves the bookmark option list as a collection of <see cref="NameItemModel"/>.
        /// </summary>
        /// <returns>A task containing the list of bookmark options.</returns>
        public async Task<List<NameItemModel>> GetBookmarkOptionList()
        {
            // BookmarkOptionData is a keyed dictionary on the output service. Only the conversion
            // to NameItemModel happens here.
            return await Task.FromResult(ConverData(GetOutputLogicService.BookmarkOptionData));
        }

        /// <summary>
        /// Retrieves the list of available regions from the output logic service.
        /// </summary>
        /// <returns>A task containing the list of <see cref="NameItemModel"/> representing regions.</returns>
        public async Task<List<NameItemModel>> GetRegionList()
        {
            // Region and version lists come from the output service, which fills them
            // asynchronously, unlike the dictionary-backed lists.
            return await Task.FromResult(await GetOutputLogicService.GetRegionList());
        }

        /// <summary>
        /// Retrieves the list of DTD versions for a given region name.
        /// </summary>
        /// <param name="regionName">The name of the region.</param>
        /// <returns>A task containing the list of available DTD version items.</returns>
        public async Task<List<NameItemModel>> GetDTDVersionList(string regionName)
        {
            // The DTD versions depend on the region, so the name passed must match one returned by
            // GetRegionList.
            return await Task.FromResult(await GetOutputLogicService.GetDTDVersionList(regionName));
        }

        /// <summary>
        /// Retrieves the list of available ICH versions.
        /// </summary>
        /// <returns>A task containing the list of <see cref="NameItemModel"/> representing ICH versions.</returns>
        public async Task<List<NameItemModel>> GetICHVersionList()
        {
            return await Task.FromResult(await GetOutputLogicService.GetICHVersionList());
        }

        /// <summary>
        /// Retrieves the list of available publication statuses.
        /// </summary>
        /// <returns>A task containing the list of <see cref="NameItemModel"/> representing publication statuses.</returns>
        public async Task<List<NameItemModel>> GetPublicationStatusList()
        {
            return await Task.FromResult(await GetOutputLogicService.GetPublicationStatusList());
        }

        public async Task<PubOptionTableModel> GetTableData(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetTableLogicService.GetTableData(publication));
        }

        public async Task<PubOptionTabModel> GetTabData(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetTabLogicService.GetTabData(publication));
        }

        /// <summary>
        /// Retrieves the list of available tab templates.
        /// </summary>
        /// <returns>A task containing the list of <see cref="TabTemplateModel"/> representing tab templates.</returns>
        public async Task<List<TabTemplateModel>> GetTabTemplates()
        {
            return await Task.FromResult(await GetTabLogicService.GetTabTemplates());
        }

        public async Task<PubOptionBookmarkModel> GetBookmarkData(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetBookmarkLogicService.GetBookmarkData(publication));
        }

        /// <summary>
        /// Asynchronously retrieves a list of VLM data items as <see cref="NameItemModel"/> objects.
        /// </summary>
        /// <returns>A task containing the list of VLM data items.</returns>
        public async Task<List<NameItemModel>> GetVLMDataList()
        {
            return await Task.FromResult(await GetBookmarkLogicService.GetVLMList());
        }

        public async Task<PubOptionCrossReferenceModel> GetCrossReferenceData(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetCrossReferenceLogicService.GetCrossReferenceData(publication));
        }

        public async Task<PubOptionPDFModel> GetPDFData(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetPDFLogicService.GetPDFData(publication));
        }

        /// <summary>
        /// Asynchronously retrieves a list of show dropdown items as <see cref="NameItemModel"/> objects.
        /// </summary>
        /// <returns>A task containing the list of show dropdown items.</returns>
        public async Task<List<NameItemModel>> GetShowDropdownData()
        {
            // These PDF dropdowns come from dictionaries held by the PDF service, so their keys
            // match the values that service expects back on save.
            return await Task.FromResult(ConverData(GetPDFLogicService.ShowData));
        }

        /// <summary>
        /// Asynchronously retrieves a list of page layout items as <see cref="NameItemModel"/> objects.
        /// </summary>
        /// <returns>A task containing the list of page layout items.</returns>
        public async Task<List<NameItemModel>> GetPageLayoutList()
        {
            return await Task.FromResult(ConverData(GetPDFLogicService.PageLayoutData));
        }

        /// <summary>
        /// Asynchronously retrieves a list of magnification items as <see cref="NameItemModel"/> objects.
        /// </summary>
        /// <returns>A task containing the list of magnification items.</returns>
        public async Task<List<NameItemModel>> GetMagnificationList()
        {
            return await Task.FromResult(ConverData(GetPDFLogicService.MagnificationData));
        }

        /// <summary>
        /// Asynchronously retrieves a list of output version items as <see cref="NameItemModel"/> objects.
        /// </summary>
        /// <returns>A task containing the list of output version items.</returns>
        public async Task<List<NameItemModel>> GetOutputVersionList()
        {
            return await Task.FromResult(ConverData(GetPDFLogicService.OutputVersionData));
        }

        /// <summary>
        /// Asynchronously retrieves a list of text color items as <see cref="NameItemModel"/> objects.
        /// </summary>
        /// <returns>A task containing the list of text color items.</returns>
        public async Task<List<NameItemModel>> GetTextColorList()
        {
            return await Task.FromResult(ConverData(GetPDFLogicService.TextColorData));
        }

        public async Task<PubOptionNodeCoverModel> GetNodeCoverData(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetNodeCoverLogicService.GetNodeCoverData(publication));
        }

        public async Task<List<PubOptionCustomVariablesItemModel>> GetCustomVariablesData(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetCustomVariablesLogicService.GetCustomVariablesData(publication));
        }

        public async Task<PubOptionAutomationModel> GetAutomationData(long publicationId)
        {
            // This matches the other loaders, with an implicitly typed publication.
            var publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationId, true);
            return await Task.FromResult(await GetAutomationLogicService.GetAutomationData(publication));
        }

        public async Task<bool> GetPrivileges(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            // A template is editable whatever the user's privileges. For other publications the
            // EditPublicationSetup privilege decides.
            return await Task.FromResult(publication.Privileges.GetPrivilege(AccessPrivileges.EditPublicationSetup) || publication.IsTemplate);
        }

        public async Task<bool> SavePublicationProperties(PublicationPropertiesModel propertiesData)
        {
            try
            {
                // Always reloads the publication for the logged-in user instead of trusting
                // anything in the model, so every section below writes onto the stored state. Each
                // save takes the publication by ref, so a save may swap in another instance, and
                // later saves and the final UpdateDb act on whatever the earlier save left behind.
                IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, propertiesData.PublicationID, true);
                /*************************Moved from OutputOption - do not change this**************************/
                if (publication.IsHybrid == false)
                {
                    // Save NodeCoverPage
                    if (propertiesData.NodeCoverModel is not null && propertiesData.NodeCoverModel.IsChange)
                    {
                        // This save and the cross-reference, tab and volume saves below run only
                        // for non-hybrid publications. For a hybrid publication, changes sent in
                        // those four sections are dropped without an error, while the sections
                        // further down are still saved.
                        GetNodeCoverLogicService.SaveNodeCoverPageProperties(ref publication, propertiesData.NodeCoverModel);
                    }

                    // Save Cross References
                    if (propertiesData.CrossReferenceModel is not null && propertiesData.CrossReferenceModel.IsChange)
                    {
                        GetCrossReferenceLogicService.SaveCrossReference(ref publication, propertiesData.CrossReferenceModel);
                    }

                    // Save Tab
                    if (propertiesData.TabModel is not null && propertiesData.TabModel.IsChange)
                    {
                        GetTabLogicService.SaveTab(ref publication, propertiesData.TabModel);
                    }

                    // Save Volume
                    if (propertiesData.VolumeModel is not null && propertiesData.VolumeModel.IsChange)
                    {
                        // The cover page is saved before the volume properties. Both read the same
                        // VolumeModel, so the volume save sees the publication as the cover page
                        // save left it.
                        GetVolumeLogicService.SaveCoverPagePropeties(ref publication, propertiesData.VolumeModel);
                        GetVolumeLogicService.SaveVolumeProperties(ref publication, propertiesData.VolumeModel);
                    }
                }
                // Save Table
                if (propertiesData.TableModel is not null && propertiesData.TableModel.IsChange)
                {
                    GetTableLogicService.SaveTableProperties(ref publication, propertiesData.TableModel);
                }

                // Save PDF                
                if (propertiesData.PdfModel is not null && propertiesData.PdfModel.IsChange)
                {
                    GetPDFLogicService.SavePDF(ref publication, propertiesData.PdfModel);
                }

                // Save Bookmark
                if (propertiesData.BookmarkModel is not null && propertiesData.BookmarkModel.IsChange)
                {
                    GetBookmarkLogicService.SaveBookmark(ref publication, propertiesData.BookmarkModel);
                }

                // Save Output
                if (propertiesData.OutputModel is not null && propertiesData.OutputModel.IsChange)
                {
                    GetOutputLogicService.SaveOutput(ref publication, propertiesData.OutputModel);

                    // Printer options are nested under the output check. A request that changes
                    // only the printer options, with OutputModel null or unchanged, saves nothing
                    // for the printer.
                    if (propertiesData.PrinterOptionModel != null && propertiesData.PrinterOptionModel.IsChange)
                    {
                        GetPrinterOptionLogicService.SavePrintOption(ref publication, propertiesData.PrinterOptionModel);
                    }
                }

                // Save Custom Variables
                if (propertiesData.CustomVariablesModel is not null && propertiesData.CustomVariablesModel.IsChange)
                {
                    GetCustomVariablesLogicService.SaveCustomVariables(ref publication, propertiesData.CustomVariablesModel);
                }

                // Save Document properties
                if (propertiesData.DocumentPropertiesModel is not null && propertiesData.DocumentPropertiesModel.IsChange)
                {
                    GetDocumentPropertiesLogic.SaveListTableVolumeProperties(ref publication, propertiesData.DocumentPropertiesModel);
                }

                // Save Automation
                if (propertiesData.AutomationModel is not null && propertiesData.AutomationModel.HasChanged)
                {
                    // The automation model signals edits through HasChanged rather than IsChange
                    // like the other sections.
                    GetAutomationLogicService.SaveAutomationData(ref publication, propertiesData.AutomationModel);
                }

                // Save publication properties
                publication.UpdateDb();

                // The only result is true. Failure is reported by the exception rethrown below,
                // never by returning false.
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                // The throw keeps the original stack trace. Any exception skips UpdateDb, so this
                // method never persists a partial set of sections, although a section saver may
                // already have changed the in-memory publication.
                Log.Error("SavePublicationProperties throw error: ", ex);
                throw;
            }
        }

        public async Task<PrinterOptionModel> GetPrinterOptionDetail(long publicationID)
        {
            IPublication publication = await GetPublicationLogicService.GetPublication(ServiceHelper.LoginService.User.DataModel.UserName, publicationID, true);
            return await Task.FromResult(await GetPrinterOptionLogicService.GetPrinterOptionData(publication));
        }

        /// <summary>
        /// Retrieves XRX Version list
        /// </summary>
        /// <returns>list <see cref="NameItemModel"/> read only</returns>
        public async Task<List<NameItemModel>> GetXRXVersionList()
        {
            return await Task.FromResult(ConverData(GetPrinterOptionLogicService.XRXVersion));
        }

        /// <summary>
        /// Retrieves JDF Schema list
        /// </summary>
        /// <returns>list <see cref="NameItemModel"/> read only</returns>
        public async Task<List<NameItemModel>> GetJDFSchemaList()
        {
            return await Task.FromResult(ConverData(GetPrinterOptionLogicService.JDFSchema));
        }

        /// <summary>
        /// Retrieves XPIF DTD list
        /// </summary>
        /// <returns>list <see cref="NameItemModel"/> read only</returns>
        public async Task<List<NameItemModel>> GetXPIFDTDList()
        {
            return await Task.FromResult(ConverData(GetPrinterOptionLogicService.XPIFDTD));
        }

        /// <summary>
        /// Retrieves Hole Type list
        /// </summary>
        /// <returns>list <see cref="NameItemModel"/> read only</returns>
        public async Task<List<NameItemModel>> GetHoleTypeList()
        {
            return await Task.FromResult(ConverData(GetPrinterOptionLogicService.HoleType));
        }

        /// <summary>
        /// Retrieves Width list
        /// </summary>
        /// <returns>list <see cref="NameItemModel"/> read only</returns>
        public async Task<List<NameItemModel>> GetWidthList()
        {
            return await Task.FromResult(ConverData(GetPrinterOptionLogicService.TabWidth));
        }

        /// <summary>
        /// Retrieves Tab Cut Data list
        /// </summary>
        /// <returns>list <see cref="NameItemModel"/> read only</returns>
        public async Task<List<NameItemModel>> GetCutDataList()
        {
            return await Task.FromResult(ConverData(GetPrinterOptionLogicService.TabCut));
        }

        /// <summary>
        /// Retrieves Color list
        /// </summary>
        /// <returns>list <see cref="NameItemModel"/> read only</returns>
        public async Task<List<NameItemModel>> GetColorList()
        {
            return await Task.FromResult(ConverData(GetPrinterOptionLogicService.TabColor));
        }

        /// <summary>
        /// Retrieves Drop Down Printer Option
        /// </summary>
        /// <param name="listDropdown">The printer option dropdown types to load.</param>
        /// <returns>list <see cref="PrinterOptionDropDownModel"/> read only</returns>
        public async Task<List<PrinterOptionDropDownModel>> GetDataDropDownPrinterOption(List<JDFPrinterOptionDropDownType> listDropdown)
        {
            // The order of the result follows the requested list, not the map.
            List<PrinterOptionDropDownModel> result = [];
            PrinterOptionDropDownModel printerOptionData;
            foreach (var dropdownType in listDropdown)
            {
                // The indexer throws KeyNotFoundException for a dropdown type missing from the
                // map, and a null list throws before any work is done. An empty list gives an
                // empty result. Repeated types produce repeated entries in request order.
                printerOptionData = new PrinterOptionDropDownModel(dropdownType, _printerOptionDropDownData[dropdownType](this, GetPrinterOptionLogicService));
                result.Add(printerOptionData);
            }

            return await Task.FromResult(result);
        }


        /// <summary>
        /// Converts a dictionary of keyed strings to a list of NameItemModel objects.
        /// </summary>
        /// <param name="dataOriginal">The key/name pairs to convert.</param>
        /// <returns>List<see cref="NameItemModel"/></returns>
        private List<NameItemModel> ConverData(Dictionary<int, string> dataOriginal)
        {
            List<NameItemModel> result = [];
            NameItemModel item;
            // Items keep the dictionary's enumeration order and its int keys, so each returned
            // item carries the key that the source lists use. An empty dictionary gives an empty
            // list. A null one throws.
            foreach (var data in dataOriginal)
            {
                item = new NameItemModel(data.Key, data.Value);
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Asynchronously retrieves the names of all installed fonts on the system.
        /// </summary>
        /// <returns>A task that returns an array of font names as strings.</returns>
        public async Task<string[]> GetFonts()
        {
            // System.Drawing.Common supports only Windows on .NET 8, and on other platforms this
            // line throws PlatformNotSupportedException. The list shows the fonts installed on the
            // server, not on the client's machine.
            InstalledFontCollection installedFonts = new InstalledFontCollection();
            var fonts = installedFonts.Families;
            string[] result = new string[fonts.Length];
            for(int i = 0; i < fonts.Length; i++)
            {
                // Family names are copied in the order the collection returns them.
                result[i] = fonts[i].Name;
            }
            return await Task.FromResult(result);
        }
    }
}
