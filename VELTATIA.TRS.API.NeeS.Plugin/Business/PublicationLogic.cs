/*
 * Serves the publication operations of a web API: opening a publication for the logged-in user or
 * for another security key, listing publications and templates, creating a publication from a
 * model, from a template or from parsed submissions, renaming it or changing its type, checking
 * privileges and licenses, and recording recent dossiers. Collaborating services come from
 * injected factory delegates, and most of them are resolved once per instance behind protected
 * getters. Opened publications are kept in a per-user cache under keys built by
 * GetPublicationCacheKey; GetPublication fills it and ClosePublication clears it. Creation runs
 * CreatePublication, then InitDataPublication, then SetObjectAddPublication and the per-area
 * SetObject helpers, then saves, assigns privileges and writes audit entries.
 */
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using VELTATIA.TRS.API.Core.Models;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Main.Base;
using VELTATIA.TRS.API.NeeS.Plugin.Models.RecentDossier;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Works on publications for the current HTTP request's user through the base class, which
    /// supplies the login service, the localizer, the security lookups and the privilege helpers
    /// used below.
    /// </summary>
    public class PublicationLogic : BaseNeeSLogic
    {
        #region Variables

        /// <summary>
        /// Each field holds the instance first returned by the matching factory delegate, so every
        /// later access to the wrapping property on this object reuses one service instead of
        /// resolving a new one.
        /// </summary>
        private IPublicationExplorerLogic _publicationExplorer;
        private PublicationExplorerLogic _publicationExplorerLogic;
        private IEctdApplication _ectdApplication;
        private IGrantedSubmission _grantedSubmission;
        private PubOptionVolumeLogic _pubOptionVolumeLogic;
        private PubOptionOutputLogic _pubOptionOutputLogic;
        private PubOptionTableLogic _pubOptionTableLogic;
        private PubOptionTabLogic _pubOptionTabLogic;
        private PubOptionCrossReferenceLogic _pubOptionCrossReferenceLogic;
        private PubOptionPDFLogic _pubOptionPDFLogic;
        private PubOptionBookmarkLogic _pubOptionBookmarkLogic;
        private PubOptionNodeCoverLogic _pubOptionNodeCoverLogic;
        private PubOptionCustomVariablesLogic _pubOptionCustomVariablesLogic;
        private PublicationIntegration _publicationIntegration;
        private IOutlineNode _outlineNode;
        private NeeSTableManagerLogic _neesTableManagerlogicFunc;

        /// <summary>
        /// Unity fills these [Dependency] properties by setter injection after construction, so
        /// none of them is available inside the constructor. Calling a delegate asks the container
        /// for an instance.
        /// </summary>
        [Dependency]
        public Func<IPublicationExplorerLogic> GetPublicationExplorerService { get; set; }

        [Dependency]
        public Func<PublicationExplorerLogic> GetPublicationExplorerLogic { get; set; }

        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationService
        {
            get;
            set;
        }

        [Dependency]
        public Func<IGrantedSubmission> GetGrantedSubmission
        { get; set; }

        [Dependency]
        public Func<PubOptionVolumeLogic> GetPubOptionVolumeLogic { get; set; }

        [Dependency]
        public Func<PubOptionOutputLogic> GetPubOptionOutputLogic { get; set; }

        [Dependency]
        public Func<PubOptionTableLogic> GetPubOptionTableLogic { get; set; }

        [Dependency]
        public Func<PubOptionTabLogic> GetPubOptionTabLogic { get; set; }

        [Dependency]
        public Func<PubOptionCrossReferenceLogic> GetPubOptionCrossReferenceLogic { get; set; }

        [Dependency]
        public Func<PubOptionPDFLogic> GetPubOptionPDFLogic { get; set; }

        [Dependency]
        public Func<PubOptionBookmarkLogic> GetPubOptionBookmarkLogic { get; set; }

        [Dependency]
        public Func<PubOptionNodeCoverLogic> GetPubOptionNodeCoverLogic { get; set; }

        [Dependency]
        public Func<PubOptionCustomVariablesLogic> GetPubOptionCustomVariablesLogic { get; set; }

        [Dependency]
        public Func<PublicationIntegration> GetPublicationIntegration { get; set; }

        [Dependency]
        public Func<IOutlineNode> GetOutlineNode
        {
            get;
            set;
        }

        [Dependency]
        public Func<NeeSTableManagerLogic> GetTableManagerlogicFunc { get; set; }

        /// <summary>
        /// Unlike the delegates above, this one and the three that follow have no memoizing
        /// property, so every use calls the delegate again and gets whatever the container hands
        /// out for that call.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        [Dependency]
        public Func<IPublication> GetPublicationService { get; set; }

        [Dependency]
        public Func<IConfiguration> GetConfiguration { get; set; }

        [Dependency]
        public Func<RecentDossier> GetRecentDossier { get; set; }

        #endregion Variables

        #region Properties

        /// <summary>
        /// A single static logger shared by all instances and named after the declaring type. The
        /// create, init and rename paths log through it before rethrowing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns null while no factory is injected. If the factory itself returns null the field
        /// stays null, and the next access calls the factory again. The first non-null instance is
        /// kept for the lifetime of this object. All the getters below follow the same pattern.
        /// </summary>
        protected IPublicationExplorerLogic PublicationExplorerService
        {
            get
            {
                if (_publicationExplorer == null && GetPublicationExplorerService != null)
                {
                    _publicationExplorer = GetPublicationExplorerService();
                }
                return _publicationExplorer;
            }
        }

        protected PublicationExplorerLogic PublicationExplorerLogicService
        {
            get
            {
                if (_publicationExplorerLogic == null && GetPublicationExplorerLogic != null)
                {
                    _publicationExplorerLogic = GetPublicationExplorerLogic();
                }
                return _publicationExplorerLogic;
            }
        }

        protected IEctdApplication EctdApplication
        {
            get
            {
                if (_ectdApplication == null && GetEctdApplicationService != null)
                {
                    _ectdApplication = GetEctdApplicationService();
                }

                return _ectdApplication;
            }
        }

        private IGrantedSubmission GrantedSubmission
        {
            get
            {
                if (_grantedSubmission == null && GetGrantedSubmission != null)
                {
                    _grantedSubmission = GetGrantedSubmission();
                }
                return _grantedSubmission;
            }
        }

        protected PubOptionVolumeLogic PubOptionVolumeLogic
        {
            get
            {
                if (_pubOptionVolumeLogic == null && GetPubOptionVolumeLogic != null)
                {
                    _pubOptionVolumeLogic = GetPubOptionVolumeLogic();
                }

                return _pubOptionVolumeLogic;
            }
        }

        protected PubOptionOutputLogic PubOptionOutputLogic
        {
            get
            {
                if (_pubOptionOutputLogic == null && GetPubOptionOutputLogic != null)
                {
                    _pubOptionOutputLogic = GetPubOptionOutputLogic();
                }

                return _pubOptionOutputLogic;
            }
        }

        protected PubOptionTableLogic PubOptionTableLogic
        {
            get
            {
                if (_pubOptionTableLogic == null && GetPubOptionTableLogic != null)
                {
                    _pubOptionTableLogic = GetPubOptionTableLogic();
                }

                return _pubOptionTableLogic;
            }
        }

        protected PubOptionTabLogic PubOptionTabLogic
        {
            get
            {
                if (_pubOptionTabLogic == null && GetPubOptionTabLogic != null)
                {
                    _pubOptionTabLogic = GetPubOptionTabLogic();
                }

                return _pubOptionTabLogic;
            }
        }

        protected PubOptionCrossReferenceLogic PubOptionCrossReferenceLogic
        {
            get
            {
                if (_pubOptionCrossReferenceLogic == null && GetPubOptionCrossReferenceLogic != null)
                {
                    _pubOptionCrossReferenceLogic = GetPubOptionCrossReferenceLogic();
                }

                return _pubOptionCrossReferenceLogic;
            }
        }

        protected PubOptionPDFLogic PubOptionPDFLogic
        {
            get
            {
                if (_pubOptionPDFLogic == null && GetPubOptionPDFLogic != null)
                {
                    _pubOptionPDFLogic = GetPubOptionPDFLogic();
                }

                return _pubOptionPDFLogic;
            }
        }

        protected PubOptionBookmarkLogic PubOptionBookmarkLogic
        {
            get
            {
                if (_pubOptionBookmarkLogic == null && GetPubOptionBookmarkLogic != null)
                {
                    _pubOptionBookmarkLogic = GetPubOptionBookmarkLogic();
                }

                return _pubOptionBookmarkLogic;
            }
        }

        protected PubOptionNodeCoverLogic PubOptionNodeCoverLogic
        {
            get
            {
                if (_pubOptionNodeCoverLogic == null && GetPubOptionNodeCoverLogic != null)
                {
                    _pubOptionNodeCoverLogic = GetPubOptionNodeCoverLogic();
                }

                return _pubOptionNodeCoverLogic;
            }
        }

        protected PubOptionCustomVariablesLogic PubOptionCustomVariablesLogic
        {
            get
            {
                if (_pubOptionCustomVariablesLogic == null && GetPubOptionCustomVariablesLogic != null)
                {
                    _pubOptionCustomVariablesLogic = GetPubOptionCustomVariablesLogic();
                }

                return _pubOptionCustomVariablesLogic;
            }
        }

        protected PublicationIntegration PublicationIntegration
        {
            get
            {
                if (_publicationIntegration == null && GetPublicationIntegration != null)
                {
                    _publicationIntegration = GetPublicationIntegration();
                }

                return _publicationIntegration;
            }
        }

        protected IOutlineNode OutlineNode
        {
            get
            {
                if (_outlineNode == null && GetOutlineNode != null)
                {
                    _outlineNode = GetOutlineNode();
                }

                return _outlineNode;
            }
        }

        protected NeeSTableManagerLogic TableManagerlogicFunc
        {
            get
            {
                if (_neesTableManagerlogicFunc == null && GetTableManagerlogicFunc != null)
                {
                    _neesTableManagerlogicFunc = GetTableManagerlogicFunc();
                }

                return _neesTableManagerlogicFunc;
            }
        }

        /// <summary>
        /// The wrapped service is built by Lazy on the first read of Value, which only
        /// GetInforPublication does, so constructing this class does not create it.
        /// </summary>
        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Core.Logic.Publication> PublicationSercice { get; set; }

        private string StatusNone => "[None]";

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The accessor goes straight to the base class, which uses it to reach the current
        /// request's context. This class keeps no per-request state of its own besides the memoized
        /// services.
        /// </summary>
        public PublicationLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Get publication by id
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="useCache"></param>
        /// <returns></returns>
        public async Task<IPublication?> GetPublication(long pubId, bool useCache = true)
        {

            // The cache manager is scoped by user name and by this type's full name, so each user
            // has an isolated store that ClosePublication can clear as a whole.
            string userName = GetServiceHelper().LoginService.User.Name;
            ICacheManager cacheManager = GetCacheFactory().GetCacheManager(userName, typeof(PublicationLogic).FullName);
            // Example: user "user1" and pubId 42 give the key "IPublication_user1_42".
            string pubKey = GetPublicationCacheKey(userName, pubId);

            IPublication? publication = null;
            // With useCache false the read is skipped, but a publication fetched below still
            // overwrites the entry. A call that bypasses the cache therefore refreshes it for
            // later cached calls.
            if (useCache)
            {
                publication = cacheManager.GetData(pubKey) as IPublication;
            }

            if (publication == null)
            {
                //Call to DMS for current user access
                publication = PublicationExplorerService.GetPublicationService().Open(pubId, LoggedinUser);
                // When Open yields nothing, any stale entry under this key is removed, so a
                // publication that has lost access or been deleted is not served from the cache
                // later.
                if (publication == null)
                {
                    cacheManager.RemoveData(pubKey);
                    return await Task.FromResult<IPublication?>(null);
                }
                // The entry stays until RemoveData above or ClosePublication's ClearCache removes
                // it. Callers with useCache true all share this one object, so changes they make
                // to it are visible to one another.
                cacheManager.AddOrUpdatePermanently(pubKey, publication!);//use permanent cache
            }

            // No real awaiting happens; the method completes synchronously and wraps the result in
            // an already finished task.
            return await Task.FromResult(publication);
        }

        /// <summary>
        /// Get publication by id for the security key
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="useCache"></param>
        /// <param name="securityKey"></param>
        /// <returns></returns>
        public async Task<IPublication?> GetPublication(string securityKey, long pubId, bool useCache = true)
        {
            // Example: logged-in user "u1", security key "k9" and pubId 7 give the key
            // "IPublication_u1_k9_7". The same user passing "u1" as the key gets
            // "IPublication_u1_7".
            string userName = GetServiceHelper().LoginService.User.Name;
            ICacheManager cacheManager = GetCacheFactory().GetCacheManager(userName, typeof(PublicationLogic).FullName);
            // Another user's key gets an entry of its own; the logged-in user's own name shares
            // the entry of GetPublication(pubId), so both see one publication object.
            string pubKey = GetPublicationCacheKey(securityKey == userName ? userName : userName + "_" + securityKey, pubId);

            IPublication? publication = null;
            if (useCache)
            {
                publication = cacheManager.GetData(pubKey) as IPublication;
            }

            if (publication == null)
            {
                //Call to DMS for security offline user access
                ISecurityObject user = GetSecurityObject(UserGroupType.User, securityKey);
                publication = PublicationExplorerService.GetPublicationService().Open(pubId, user as IUser);
                if (publication == null)
                {
                    cacheManager.RemoveData(pubKey);
                    return await Task.FromResult<IPublication?>(null);
                }
                cacheManager.AddOrUpdatePermanently(pubKey, publication!);//use permanent cache
            }

            return await Task.FromResult(publication);
        }

        /// <summary>
        /// GetPublicationTemplate
        /// </summary>

        /// <returns></returns>
        public async Task<List<PublicationModel>> GetPublicationTemplate()
        {
            //init publication template object to get publication template
            IPublication publicationService = PublicationExplorerService.GetPublicationService();
            // The custom object wraps the publication service, and its Publication then replaces
            // the local reference, so the templates come from the wrapped instance.
            ICustomObject customObject = PublicationExplorerService.GetCustomObject();

            customObject.Initialize(publicationService);
            publicationService = customObject.Publication;

            List<PublicationModel> publicationTemplateList = new List<PublicationModel>();

            // If GetTemplates does not return a PublicationCollection, the as-cast yields null and
            // the method returns an empty list without the "<None>" entry.
            PublicationCollection? templates = publicationService.GetTemplates() as PublicationCollection;

            if (templates != null)
            {
                // Sort the collection using base logic
                templates.Sort();

                //All
                var publicationTemplateModel = new PublicationModel { Name = "<None>", OutputType = OutputType.None };
                // The "<None>" placeholder comes first and keeps the default ID, which lets a
                // caller offer "no template". Example: two templates produce three entries, the
                // placeholder followed by both templates in sorted order.
                publicationTemplateList.Add(publicationTemplateModel);

                foreach (IPublication pub in templates)
                {
                    publicationTemplateModel = new PublicationModel
                    {
                        ID = pub.ID,
                        Name = pub.Name,

                        OutputType = pub.PubOptions.OutputType,
                        OutputLocation = pub.OutPutLocation
                    };
                    publicationTemplateList.Add(publicationTemplateModel);

                }
            }

            return await Task.FromResult(publicationTemplateList);
        }

        /// <summary>
        /// CreatePublication
        /// </summary>
        /// <param name="newPublicationModel"></param>
        /// <returns></returns>
        public async Task<CreatePublicationModel> CreatePublication(PublicationModel newPublicationModel, CancellationToken isCancelToken)
        {
            // Builds the whole publication in memory first and only then saves it. Privilege
            // assignment and the audit entries use the object returned by the server, so they
            // depend on the save having succeeded.
            try
            {
                //Init IpubPub
                var customObject = await InitDataPublication(newPublicationModel);//Set value properties by each PropertyModel

                // The cancellation token only reaches the save. The in-memory preparation before
                // it is not cancellable.
                var pubResultType = await PublicationExplorerService.SavePublication(customObject, isCancelToken);

                //Assign privilege.
                PublicationExplorerService.AssignPrivilegeToNewPubObj(pubResultType.DataFromServer);

                //Write the audit msg time save as template      
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(pubResultType.DataFromServer.ID, 8, "AuditTrail.Publication.Added.2", newPublicationModel.Name, ServiceHelper.LoginService.User.Name));
                // Two audit entries are written with the same message key: one keyed by the new
                // publication's ID and one keyed by the current user's ID, each with its own
                // numeric code.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Publication.Added.2", newPublicationModel.Name, ServiceHelper.LoginService.User.Name));

                // The returned ID is the server-assigned ID from the save result, not the model's
                // ID.
                return new CreatePublicationModel() { ResultType = pubResultType.ResultType, PublicationId = pubResultType.DataFromServer.ID, };
            }
            catch (Exception ex)
            {
                Log.Error("CreatePublication throw error: ", ex);
                // A bare throw keeps the original stack trace after logging. Callers still see the
                // exception.
                throw;
            }
        }

        /// <summary>
        /// InitDataPublication
        /// </summary>
        /// <param name="newPublicationModel"></param>
        /// <returns></returns>
        public async Task<ICustomObject> InitDataPublication(PublicationModel newPublicationModel)
        {
            try
            {
                // Starts from a fresh publication service object. Only non-template publications
                // get a type chain; templates are left without a publication type.
                IPublication newPublication = PublicationExplorerService.GetPublicationService();

                if (!newPublicationModel.IsTemplate)
                {
                    // The category, product and type are looked up by IDs from the model and
                    // linked through the type, so newPublication.PublicationType.Product.Category
                    // ends up pointing at the category resolved here.
                    var category = await this.PublicationExplorerLogicService.GetCategoryObject(newPublicationModel.CategoryID);
                    var product = await this.PublicationExplorerLogicService.GetProductObject(newPublicationModel.CategoryID, newPublicationModel.ProductID);
                    var publicationTypeSource = await this.PublicationExplorerLogicService.GetPublicationTypeObject(newPublicationModel.CategoryID, newPublicationModel.ProductID, newPublicationModel.PublicationTypeID);

                    newPublication.PublicationType = publicationTypeSource;
                    newPublication.PublicationType.Product = product;
                    newPublication.PublicationType.Product.Category = category;
                }

                // The custom object is initialized from the publication, and its Publication is
                // used from here on, because later steps read and write state held by the custom
                // object.
                var customObject = PublicationExplorerService.GetCustomObject();
                customObject.Initialize(newPublication);
                newPublication = customObject.Publication;

                // SetObjectAddPublication may return a different instance (the custom object's
                // original publication or an opened template), so the result must be reassigned
                // before the option areas are applied.
                newPublication = await SetObjectAddPublication(customObject, newPublication, newPublicationModel);

                //VolumeTable
                var volumeModel = await this.PubOptionVolumeLogic.GetVolumeData(newPublication);
                volumeModel.VolumeSize = newPublicationModel.VolumeSize.ToString();
                SetObjectVolume(ref newPublication, volumeModel);

                //Output
                var outputModel = await this.PubOptionOutputLogic.GetOutputData(newPublication);
                // The output location is copied from the creation model inside SetObjectOutput
                // before saving.
                SetObjectOutput(ref newPublication, outputModel, newPublicationModel);

                //Table //neeS does not support
                var tableModel = await this.PubOptionTableLogic.GetTableData(newPublication);
                SetObjectTable(customObject, ref newPublication, tableModel);
                // The table location is assigned directly from the model, not through the table
                // logic.
                newPublication.TableLocation = newPublicationModel.TableLocation;

                //Tab
                var tabModel = await this.PubOptionTabLogic.GetTabData(newPublication);
                SetObjectTab(ref newPublication, tabModel);

                //CrossReference
                var crossReferenceModel = await this.PubOptionCrossReferenceLogic.GetCrossReferenceData(newPublication);
                SetObjectCrossReference(ref newPublication, crossReferenceModel);

                //PDF
                var pdfModel = await this.PubOptionPDFLogic.GetPDFData(newPublication);
                SetObjectPdf(ref newPublication, pdfModel);

                //Bookmark
                var bookmarkModel = await this.PubOptionBookmarkLogic.GetBookmarkData(newPublication);
                SetObjectBookmark(ref newPublication, bookmarkModel);

                //NodeCover
                var nodeCoverModel =
                    await this.PubOptionNodeCoverLogic.GetNodeCoverData(newPublication);
                SetObjectNodeCover(ref newPublication, nodeCoverModel);

                //Custom variables // now, don't supported
                var customVariableModel = new PubOptionCustomVariablesModel
                {
                    CustomVariables = await this.PubOptionCustomVariablesLogic.GetCustomVariablesData(newPublication)
                };
                // The custom variables read above go through SetObjectCustomVariables, which
                // leaves the publication unchanged.
                SetObjectCustomVariables(ref newPublication, customVariableModel);

                // The adjusted publication goes back into the custom object, which SavePublication
                // receives.
                customObject.Publication = newPublication;

                // With a template ID other than zero that is not used only as a property source,
                // the built publication also becomes the custom object's TemplatePublication.
                if (newPublicationModel.PublicationTemplateID != 0 && !newPublicationModel.UsePropertiesPubTemplate)
                {
                    customObject.TemplatePublication = newPublication;
                }

                // A publication without an outline gets a placeholder root with ID -1 bound to it.
                // The node comes from the factory delegate directly, not from the memoized
                // OutlineNode property, so the cached _outlineNode instance is not reused.
                if (customObject.Publication.RootNode == null)
                {
                    var rootNode = GetOutlineNode();
                    rootNode.ID = -1;
                    rootNode.Publication = customObject.Publication;

                    customObject.Publication.RootNode = rootNode;
                }

                return customObject;
            }
            catch (Exception ex)
            {
                Log.Error("InitDataPublication throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Chooses the base publication object and the wizard type from the model's template and
        /// submission choices, then fills region, DTD and ICH version and the name. The returned
        /// instance may differ from the one passed in.
        /// </summary>
        public async Task<IPublication> SetObjectAddPublication(ICustomObject customObject,
            IPublication newPublication, PublicationModel newPublicationModel)
        {
            try
            {
                // When SelectFromeCTD is false, later branches set WizType again, so the final
                // value is SubmissionTemplate or SubmissionOriginal and Template does not remain.
                if (customObject != null && newPublicationModel.IsTemplate)
                {
                    customObject.WizType = WizType.Template;
                }

                IPublication? publicationTemplateSource = null;
                // A template is looked up in the list only when its ID is positive and it is not
                // used just as a property source. An ID with no match leaves the source null and
                // takes the original-publication path.
                PublicationCollection? templates = newPublication.GetTemplates() as PublicationCollection; //Template obj
                if (newPublicationModel.PublicationTemplateID > 0 && !newPublicationModel.UsePropertiesPubTemplate)
                {
                    //load template publicatoin
                    publicationTemplateSource =
                        templates?.OfType<IPublication>().Where(x => x.ID.Equals(newPublicationModel.PublicationTemplateID)).FirstOrDefault();
                }

                // The submission list and option bits are reset first, so a custom object reused
                // from an earlier call does not carry old submissions or flags.
                if (customObject != null)
                {
                    customObject.SubmissionInfos.Clear();
                    customObject.PubFromEctdOptionBits = PubFromEctdOptionBits.None;
                }

                //add for eCTD publication
                if (newPublicationModel.SelectFromeCTD && customObject != null)
                {
                    customObject.WizType = WizType.Submission;
                    // Parsed submissions are added in the order GetSortedHashValues returns them.
                    // The last one later decides the region and versions.
                    var submissions = this.PublicationIntegration.ParseSubmisionInfo(newPublicationModel.NeesSubmissionInfo);
                    customObject.SubmissionInfos.AddRange(PublicationExplorerService.GetSortedHashValues(submissions));

                    //trailer attachment outline and contents
                    if (newPublicationModel.LeaveEmptyOutline)
                    {
                        // The bits are combined with OR. Example: LeaveEmptyOutline and
                        // PdfRenditionOnly both true set both flags, and NotMigrateLinks adds a
                        // third.
                        customObject.PubFromEctdOptionBits |= PubFromEctdOptionBits.Trail_Attachments_Outline_Contents;
                    }

                    //Export PDF from Rendition Only
                    if (newPublicationModel.PdfRenditionOnly)
                    {
                        customObject.PubFromEctdOptionBits |= PubFromEctdOptionBits.Publish_From_PDF_Only;
                    }

                    //Migrate Links
                    if (newPublicationModel.NotMigrateLinks)
                    {
                        customObject.PubFromEctdOptionBits |= PubFromEctdOptionBits.Do_Not_Migrate_Links;
                    }
                }

                if (publicationTemplateSource != null)
                {
                    //load all template properties
                    publicationTemplateSource =
                        PublicationExplorerService.GetPublicationService().Open(publicationTemplateSource.ID, LoggedinUser);
                    if (customObject != null)
                    {
                        if (newPublicationModel.SelectFromeCTD == false)
                        {
                            customObject.WizType = WizType.SubmissionTemplate;
                        }

                        customObject.TemplatePublication = publicationTemplateSource;
                    }
                }
                else
                {
                    //for original publication type
                    if (customObject != null)
                    {
                        if (newPublicationModel.SelectFromeCTD == false)
                        {
                            customObject.WizType = WizType.SubmissionOriginal;
                        }
                    }
                }


                // Both references are captured before newPublication is replaced below, because
                // the template and region steps still need them.
                IPublication? templatePublication = customObject.TemplatePublication;
                IPublication? originalPublication = customObject.OriginalPublication;

                if (publicationTemplateSource == null)
                {
                    // Without a template source, the publication passed in is dropped and the
                    // custom object's original publication is used instead.
                    newPublication = originalPublication;
                    if (newPublicationModel.PublicationTemplateID > 0 && newPublicationModel.UsePropertiesPubTemplate)
                    {
                        //from properties: template
                        IPublication templatePub = await GetPublication(newPublicationModel.PublicationTemplateID, true);
                        PublicationTemplateUtilities util = new PublicationTemplateUtilities();
                        util.SetPubFromTemplate(newPublication, templatePub);
                    }
                }
                else
                {
                    // The opened template object itself becomes the new publication. Only the
                    // publication type chosen earlier is carried over onto it.
                    var PublicationTypeIndex = newPublication.PublicationType;
                    newPublication = publicationTemplateSource;
                    newPublication.PublicationType = PublicationTypeIndex;
                    // SortedList.Clone gives a shallow copy, so the keys and values are shared but
                    // later changes to the template's list do not affect this snapshot.
                    customObject.OrigTemplateCustomVars = (SortedList)publicationTemplateSource.CustomVars.Clone(); // Original custom variables
                }

                // The output type always comes from the model, whichever base object was chosen.
                newPublication.PubOptions.OutputType = newPublicationModel.OutputType;

                if (templatePublication != null)
                {
                    // Template values are applied first, with null turned into an empty string.
                    // Submission data below, when present, overrides them.
                    newPublication.PubOptions.Region = templatePublication.Region ?? string.Empty;
                    newPublication.PubOptions.DTDVersion = templatePublication.DtdVersion ?? string.Empty;
                    newPublication.PubOptions.IchVersion = templatePublication.IchVersion ?? string.Empty;
                }

                if (customObject.SubmissionInfos.Count > 0)
                {
                    // Only the last submission info is used, and both IDs are taken from it.
                    long submissionID = customObject.SubmissionInfos[customObject.SubmissionInfos.Count - 1].SubmissionID;
                    long applicationID = customObject.SubmissionInfos[customObject.SubmissionInfos.Count - 1].ApplicationID;
                    //region cache
                    ISubmission submission = PublicationExplorerService.FindSubmission(applicationID, submissionID);
                    if (submission != null)
                    {
                        newPublication.PubOptions.Region = submission.Region;
                        newPublication.PubOptions.DTDVersion = submission.Version;
                        string ich = customObject.SubmissionInfos[customObject.SubmissionInfos.Count - 1].Ich;
                        // A missing ICH value falls back to the plugin's "DefaultIch" setting.
                        // Otherwise the second space-separated token is used: "ICH 3.2" gives
                        // "3.2". A value without a space leaves no second token, so indexing
                        // throws; the catch below logs and rethrows it.
                        if (string.IsNullOrEmpty(ich))
                        {
                            newPublication.PubOptions.IchVersion = PluginConfig.GetConfigValue("DefaultIch");
                        }
                        else
                        {
                            newPublication.PubOptions.IchVersion = ich.Split(' ')[1];
                        }
                    }
                }

                // The name is set last, so it replaces any name that came from the template or the
                // original publication.
                newPublication.Name = newPublicationModel.Name;
            }
            catch (Exception ex)
            {
                Log.Error("SetObjectAddPublication thrown error", ex);
                throw;
            }

            return newPublication;
        }

        /// <summary>
        /// The volume logic may assign a new object to the reference, and the caller's variable
        /// follows that change.
        /// </summary>
        public void SetObjectVolume(ref IPublication newPublication, PubOptionVolumeModel volumeModel)
        {
            //Volume and table
            this.PubOptionVolumeLogic.SaveVolume(ref newPublication, volumeModel);
        }

        /// <summary>
        /// The creation model's output location overrides the location read from the publication
        /// before the output logic saves.
        /// </summary>
        public void SetObjectOutput(ref IPublication newPublication, PubOptionOutputModel outputModel, PublicationModel newPublicationModel)
        {
            outputModel.OutPutLocation = newPublicationModel.OutputLocation;
            this.PubOptionOutputLogic.SaveOutput(ref newPublication, outputModel);
        }

        public void SetObjectTable(ICustomObject customObject, ref IPublication newPublication, PubOptionTableModel tableModel)
        {
            IPublication? templatePublication = customObject?.TemplatePublication;
        }

        /// <summary>
        /// These helpers pass the publication by ref to the matching option logic, so the caller's
        /// variable sees any replacement made by the save.
        /// </summary>
        private void SetObjectTab(ref IPublication newPublication, PubOptionTabModel tabModel)
        {
            this.PubOptionTabLogic.SaveTab(ref newPublication, tabModel);
        }

        private void SetObjectCrossReference(ref IPublication newPublication, PubOptionCrossReferenceModel crossReferenceModel)
        {
            this.PubOptionCrossReferenceLogic.SaveCrossReference(ref newPublication, crossReferenceModel);
        }

        private void SetObjectPdf(ref IPublication newPublication, PubOptionPDFModel pdfModel)
        {
            this.PubOptionPDFLogic.SavePDF(ref newPublication, pdfModel);
        }

        private void SetObjectBookmark(ref IPublication newPublication, PubOptionBookmarkModel bookmarkModel)
        {
            this.PubOptionBookmarkLogic.SaveBookmark(ref newPublication, bookmarkModel);
        }

        private void SetObjectNodeCover(ref IPublication newPublication, PubOptionNodeCoverModel nodeCoverModel)
        {
            this.PubOptionNodeCoverLogic.SaveNodeCover(ref newPublication, nodeCoverModel);
        }

        private void SetObjectCustomVariables(ref IPublication newPublication,
            PubOptionCustomVariablesModel customVariableModel)
        {
            //Do nothing
        }

        /// <summary>
        /// Builds nested explorer models one level at a time by recursion: a publication type holds
        /// its product's model, which holds its category's model. If namedObject does not implement
        /// the expected interface, the nested model is null.
        /// </summary>
        public PublicationExplorerModel<TObject> GeneratePublicationExplorer<TObject>(PubExplorerType pubExplorerType, INamedObject namedObject) where TObject : NamedObjectModel
        {
            var publicationExplorerModel = new PublicationExplorerModel<TObject>(namedObject);
            publicationExplorerModel.PubExplorerType = pubExplorerType;
            switch (pubExplorerType)
            {
                case PubExplorerType.Publication_Type:
                    var publicationType = namedObject as IPublicationType;

                    // The as-cast yields null when TObject is not the model type of this case, so
                    // Object is left null instead of an exception being thrown.
                    publicationExplorerModel.Object = new PublicationTypeModel(namedObject)
                    {
                        Product = publicationType != null ? this.GeneratePublicationExplorer<ProductModel>(PubExplorerType.Product, publicationType.Product) : null
                    } as TObject;
                    break;

                case PubExplorerType.Product:
                    var product = namedObject as IProduct;

                    publicationExplorerModel.Object = new ProductModel(namedObject)
                    {
                        Category = product != null ? this.GeneratePublicationExplorer<CategoryModel>(PubExplorerType.Category, product.Category) : null
                    } as TObject;
                    break;

                case PubExplorerType.Category:
                    publicationExplorerModel.Object = new CategoryModel(namedObject) as TObject;
                    break;

                // For any other explorer type, Object keeps whatever the PublicationExplorerModel
                // constructor gave it.
                default:
                    break;
            }

            return publicationExplorerModel;
        }

        /// <summary>
        /// GetPublications
        /// </summary>

        /// <returns></returns>
        public async Task<IList<SimplePublicationModel>> GetPublications(CancellationToken cancellationToken)
        {
            var publications = new List<SimplePublicationModel>();
            // The using block times the whole listing and logs the duration when the block is
            // left, including an early return.
            using (LogTimerFactory.DMSTimer(Log, "Get Publication List API"))
            {
                var pubCollection = PublicationExplorerService.GetPublicationService().GetPublicationsOptimize() as PublicationCollection;
                if (pubCollection != null)
                {
                    foreach (IPublication pub in pubCollection)
                    {
                        // Cancellation returns an empty list, not the publications gathered so
                        // far.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return await Task.FromResult(new List<SimplePublicationModel>(0));
                        }
                        // Each publication is handled in its own try, so one failing entry is
                        // logged and skipped while the others are still returned.
                        try
                        {
                            // Publications without a type are skipped without logging. Those whose
                            // chain does not reach a category name are logged and skipped.
                            if (pub.PublicationType != null)
                            {
                                var pubExplorerModel = GeneratePublicationExplorer<PublicationTypeModel>(
                                    PubExplorerType.Publication_Type, pub.PublicationType);
                                if (pubExplorerModel != null && pubExplorerModel.Object?.Product?.Object?.Category?.Name != null)
                                {
                                    publications.Add(new SimplePublicationModel(pub, pubExplorerModel));
                                }
                                else
                                {
                                    Log.Error("GetPublications failed to get data for publication: '" + pub.Name + "'");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("GetPublications failed to get data for publication: '" + pub.Name + "'", ex);
                        }
                    }
                }
            }

            return await Task.FromResult(publications);
        }

        /// <summary>
        /// GetPublicationRename
        /// </summary>
        /// <param name="publicationID"></param>
        /// <returns></returns>
        public async Task<PublicationRenameModel?> GetPublicationRename(long publicationID)
        {
            // Uses the cached publication when present. LoadPrivileges must run before
            // GetPrivilegesForPublication so the privilege check works on loaded data.
            var publication = await GetPublication(publicationID);
            publication.LoadPrivileges();
            PublicationRenameModel publicationRenameModel = new PublicationRenameModel(publication.ID, publication.Name, true, publication.OutputType, publication.OutPutLocation);
            IPubOptions? pubOptions = publication.PubOptions;
            //Make sure there is a license on the region/dtd of the original publication
            if (pubOptions != null && !string.IsNullOrEmpty(pubOptions.Region) && !string.IsNullOrEmpty(pubOptions.DTDVersion))
            {
                string region = pubOptions.Region;
                string version = pubOptions.DTDVersion;
                // A region and DTD pair with no matching region package marks the rename model as
                // unlicensed. The check is skipped if either value is empty.
                var regionMef = TrsApplication.FindRegionMefPackage(region, version);
                if (regionMef == null) //YES: Display a message that you need to have a valid license
                {
                    publicationRenameModel.Message = NeeSLocalizer["NeeSPlugin.CREATE_PUBLICATION_LICENSE", region, version].Value;
                    publicationRenameModel.HasLicenseOnPublication = false;
                }
            }
            // If both checks fail, this message overwrites the license message, though both flags
            // stay false.
            if (!publication.GetPrivilegesForPublication())
            {
                publicationRenameModel.Message = NeeSLocalizer["NeeSPlugin.CREATE_PUBLICATION_PRIVILEGES"].Value;
                publicationRenameModel.HasPriOnPublication = false;
            }

            if (publication.PublicationType != null)
            {
                // The IDs are taken from the type, product and category chain, so the caller can
                // show or change the current classification.
                publicationRenameModel.CategoryID = publication.PublicationType.Product.Category.ID;
                publicationRenameModel.ProductID = publication.PublicationType.Product.ID;
                publicationRenameModel.PublicationTypeID = publication.PublicationType.ID;
                publicationRenameModel.PublicationTypeName = publication.PublicationType.Name;
            }

            return await Task.FromResult(publicationRenameModel);
        }

        /// <summary>
        /// CheckPublicationExists
        /// </summary>

        /// <param name="publicationName"></param>
        /// <param name="categoryID"></param>
        /// <param name="productID"></param>
        /// <param name="publicationTypeID"></param>
        /// <returns></returns>
        public async Task<bool> CheckPublicationExists(string publicationName, long categoryID, long productID, long publicationTypeID)
        {
            // The type object is resolved from the three IDs, and the name check is made against
            // that type.
            var publicationTypeObj = await this.PublicationExplorerLogicService.GetPublicationTypeObject(categoryID, productID, publicationTypeID);

            if (PublicationExplorerService.PublicationService.PublicationExists(publicationName, publicationTypeObj))
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(false);

        }

        public async Task<bool> CheckPrivilegeRename(PublicationRenameModel publicationModel)
        {
            // Privilege tables are refreshed first, so the checks below use current data, not data
            // loaded earlier.
            PublicationExplorerService.RefreshPrivilegesHashtables();
            var publication = await GetPublication(publicationModel.ID);
            // No type on the publication, or the same type ID as requested, means no type change
            // and no further checks.
            if (publication.PublicationType == null || publicationModel.PublicationTypeID == publication.PublicationType.ID)
            {
                return await Task.FromResult(true);
            }

            var publicationTypeObj = await this.PublicationExplorerLogicService.GetPublicationTypeObject(publicationModel.CategoryID, publicationModel.ProductID, publicationModel.PublicationTypeID);

            //01.check privilege user has for original publication -> rename for publication.
            //Note accessPrivileges are set for the logged in security object. 
            //(This could be a group with in which case it will have ALL the privilege possiblities)
            ISecurityObject user = GetSecurityObject(UserGroupType.User, ServiceHelper.LoginService.User.DataModel.UserName);
            // A modify privilege in this info satisfies every one of the three checks below.
            // Otherwise each check needs a modify or delete privilege on its own object.
            PrivilegeInfo info = GetPrivilegeInfo(user);
            bool read = false;
            bool modify = false;
            bool delete = false;
            GetPrivilegesForSelectedNode(out read, out modify, out delete, publication);
            var hasModifyPriOnPublication = info.HasModifyPrivilege || modify || delete;

            //02.check privilege user has for new publication type -> rename for publicationType.
            read = false;
            modify = false;
            delete = false;
            // This step checks the publication's current type object; the next one checks the
            // target type resolved from the model's IDs. All three checks must pass for a true
            // result.
            bool hasNewPubType = PublicationExplorerService.GetPrivilegesForObject(publication.PublicationType, out read, out modify, out delete);
            var hasModifyPriOnPublicationType = info.HasModifyPrivilege || modify || delete;
            //03.check privilege user has for template manager.
            read = false;
            modify = false;
            delete = false;
            bool hasTemplateManager = PublicationExplorerService.GetPrivilegesForObject(publicationTypeObj, out read, out modify, out delete);
            var hasModifyPriOnTemplateManager = info.HasModifyPrivilege || modify || delete;

            return (hasModifyPriOnPublication && hasModifyPriOnPublicationType && hasModifyPriOnTemplateManager) ? await Task.FromResult(true) : await Task.FromResult(false);
        }

        public async Task<bool> RenamePublication(PublicationRenameModel publicationModel)
        {
            try
            {
                // This is the cached instance by default, so the name and type changes below also
                // appear to other cached readers of it.
                var publication = await GetPublication(publicationModel.ID);
                var originalPubName = publication.Name;

                if (publication.Name != publicationModel.Name)
                {
                    // The name is updated and audited before the type privilege check, so a later
                    // false return still leaves the rename in effect.
                    PublicationExplorerService.UpdateNode(publication, publicationModel.Name);

                    //Write the audit msg time save as template      
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(publication.ID, 8, "AuditTrail.Publication.Renamed.3", originalPubName, publicationModel.Name, ServiceHelper.LoginService.User.Name));
                }

                if (publication.PublicationType == null || publicationModel.PublicationTypeID != publication.PublicationType.ID)
                {
                    var publicationTypeNew = await this.PublicationExplorerLogicService.GetPublicationTypeObject(publicationModel.CategoryID, publicationModel.ProductID, publicationModel.PublicationTypeID);
                    // CheckPrivilegeRename fetches the publication again through the cache and
                    // repeats the type-change test, then applies the three privilege checks.
                    var readCheck = await CheckPrivilegeRename(publicationModel);
                    if (readCheck)
                    {
                        publication.PublicationType = publicationTypeNew;
                        // UpdateDb is called only on the type-change path. The name change relies
                        // on UpdateNode above.
                        publication.UpdateDb();
                    }
                    else
                    {
                        return await Task.FromResult(false);
                    }
                }

                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("RenamePublication throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Get privleges for the selected node
        /// </summary>
        /// <param name="read"></param>
        /// <param name="modify"></param>
        /// <param name="delete"></param>
        /// <param name="objectChange"></param>
        /// <returns></returns>
        private bool GetPrivilegesForSelectedNode(out bool read, out bool modify, out bool delete, Object? objectChange)
        {
            // The outputs are cleared before the null check, so callers get false values when
            // there is no object.
            read = false;
            modify = false;
            delete = false;

            if (objectChange == null)
            {
                return false;
            }

            return PublicationExplorerService.GetPrivilegesForObject(objectChange, out read, out modify, out delete);
        }

        /// <summary>
        /// Open publication by pubId
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="useCache"></param>
        /// <returns></returns>
        public async Task<ApiResult> OpenPublication(long pubId, bool useCache = false)
        {
            // The default useCache of false always reopens through the service and refreshes the
            // cache entry, so opening shows current server data.
            var apiResult = new ApiResult();
            var errorMessage = new ErrorMessage();

            try
            {
                using (LogTimerFactory.DMSTimer(Log, $"Open Publication API: pubid={pubId}, useCache={useCache}"))
                {
                    var publication = await GetPublication(pubId, useCache);
                    publication.LoadPrivileges();
                    IPubOptions? pubOptions = publication.PubOptions;
                    //Make sure there is a license on the region/dtd of the publication
                    if (pubOptions != null && !string.IsNullOrEmpty(pubOptions.Region) && !string.IsNullOrEmpty(pubOptions.DTDVersion))
                    {
                        string region = pubOptions.Region;
                        string version = pubOptions.DTDVersion;
                        // A missing region package stops the open with a license error before any
                        // privilege check runs.
                        var regionMef = TrsApplication.FindRegionMefPackage(region, version);
                        if (regionMef == null) //YES: Display a message that you need to have a valid license
                        {
                            apiResult.Success = false;
                            apiResult.Messages.Add(errorMessage.Create(NeeSLocalizer["NeeSPlugin.ProductName"].Value, NeeSLocalizer["NeeSPlugin.OPEN_PUBLICATION_LICENSE", region, version].Value, MessageType.Error));
                            return apiResult;
                        }
                    }
                    // Either publication privileges or template-manager privilege allows the open.
                    // Only when both are missing is an error returned.
                    if (!publication.GetPrivilegesForPublication() && !publication.IsHasTemplateManagerPrivilege())
                    {
                        //does not have privileges for this publication, warn and quit
                        apiResult.Success = false;
                        apiResult.Messages.Add(errorMessage.Create(NeeSLocalizer["NeeSPlugin.ProductName"].Value, NeeSLocalizer["NeeSPlugin.OPEN_PUBLICATION_PRIVILEGES"].Value, MessageType.Error));
                        return apiResult;
                    }

                    // Retrieve publication privileges
                    PrivilegeInfo info = GetPrivilegeInfo(LoggedinUser);
                    bool hasPublicationDeletePrivilege = publication.Privileges.GetPrivilege(AccessPrivileges.Delete_Publication);
                    bool hasPublicationClonePrivilege = publication.Privileges.GetPrivilege(AccessPrivileges.Clone_Publication);
                    bool hasPublicationExportPrivilege = publication.Privileges.GetPrivilege(AccessPrivileges.Export_Publication);
                    // This blocks on the task's Result instead of awaiting it. The ID is converted
                    // to long by formatting and parsing it.
                    var IsEnabledExecutesRecreateTablesCoverPages = TableManagerlogicFunc.IsEnabledExecutesRecreateTablesCoverPages(long.Parse(publication.ID.ToString())).Result;

                    // Clone is allowed if any of clone, export, delete or the user's general
                    // modify privilege is held. Example: delete alone enables both the delete and
                    // clone flags.
                    var publicationModel = new PublicationModel(publication)
                    {
                        HasPublicationDeletePrivilege = hasPublicationDeletePrivilege,
                        HasPublicationClonePrivilege = (hasPublicationClonePrivilege || hasPublicationExportPrivilege || hasPublicationDeletePrivilege || info.HasModifyPrivilege),
                        OutputType = pubOptions?.OutputType ?? OutputType.None,
                        PublicationType = publication.IsTemplate ? null :
                        GeneratePublicationExplorer<PublicationTypeModel>(PubExplorerType.Publication_Type, publication.PublicationType),
                        IsEnabledExecutesRecreateTablesCoverPages = IsEnabledExecutesRecreateTablesCoverPages
                    };
                    //update privileges if has template manager privilege
                    if (publication.IsHasTemplateManagerPrivilege())
                    {
                        // Template-manager privilege turns all four action flags on, whatever the
                        // individual privileges computed above were.
                        AssignTemplateManagerPrivileges(publicationModel);
                    }

                    apiResult.Result.Add(publicationModel);

                    return apiResult;
                }
            }
            catch (Exception ex)
            {
                // Any exception gives a generic open error message instead of reaching the caller.
                Log.Error(ex.Message, ex);
                apiResult.Messages.Add(errorMessage.Create(NeeSLocalizer["NeeSPlugin.ProductName"].Value, NeeSLocalizer["NeeSPlugin.OPEN_PUBLICATION_UNKNOW"].Value, MessageType.Error));
                return apiResult;
            }

        }

        public async Task<ApiResult> PrivilegePublication(long pubId)
        {
            var apiResult = new ApiResult();
            var errorMessage = new ErrorMessage();

            try
            {
                const string loggerActionName = nameof(PrivilegePublication);
                using (LogTimerFactory.DMSTimer(Log, $"{loggerActionName} API: pubid={pubId}"))
                {
                    PrivilegeInfo info = this.GetPrivilegeInfo(LoggedinUser);
                    // The result property is named after cloning, but its value comes from the
                    // Delete_Publication access privilege.
                    var isPub = await HasAccessPrivileges(pubId, AccessPrivileges.Delete_Publication);

                    apiResult.Result.Add(new { IsPriClonePublicationEnabled = isPub });
                    return apiResult;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                apiResult.Messages.Add(errorMessage.Create(NeeSLocalizer["NeeSPlugin.ProductName"].Value, NeeSLocalizer["NeeSPlugin.OPEN_PUBLICATION_UNKNOW"].Value, MessageType.Error));
                return apiResult;
            }
        }


        /// <summary>
        /// AssignTemplateManagerPrivileges
        /// </summary>
        /// <param name="publication"></param>
        public void AssignTemplateManagerPrivileges(PublicationModel publication)
        {
            try
            {
                // A null model is ignored. Otherwise the clone, delete, modify and rename flags
                // are all set to true.
                if (publication == null) return;

                publication.HasPublicationClonePrivilege = true;
                publication.HasPublicationDeletePrivilege = true;
                publication.HasPublicationModifyPrivilege = true;
                publication.HasPublicationRenamePrivilege = true;

            }
            catch (Exception ex)
            {
                Log.Error("AssignTemplateManagerPrivileges has thrown an exception", ex);
            }
        }

    /// <summary>
    /// Example: user "user1" with pubId 42 gives "IPublication_user1_42". Both GetPublication
    /// overloads and ClosePublication depend on this format staying the same.
    /// </summary>
    protected string GetPublicationCacheKey(string user, long pubId)
    {
      return string.Format("IPublication_{0}_{1}", user, pubId);
    }
    
        /// <summary>
        /// ClosePublication
        /// </summary>
        /// <returns></returns>
        public Task ClosePublication(long publicationKey)
        {
          // Without a logged-in user name there is no cache to find, so nothing is cleared.
          string? userName = GetServiceHelper().LoginService.User?.Name;
          if (userName == null)
          {
            return Task.CompletedTask;
          }
          var cacheFactory = GetCacheFactory();

          // Clear Publication cache
          ICacheManager cacheManager = cacheFactory.GetCacheManager(userName, typeof(PublicationLogic).FullName);
          // ClearCache removes every entry in this user's publication store, not only the given
          // publication, because publicationKey is not used to build a key.
          cacheManager.ClearCache();

          // Clear Attribute cache
          ICacheManager attributeCacheManager = cacheFactory.GetCacheManager(userName, typeof(NeeSNodeAttributeLogic).FullName);
          // The node attribute cache of the same user is cleared too, so attribute data is not
          // reused after closing.
          attributeCacheManager.ClearCache();

          return Task.CompletedTask;
        }

        /// <summary>
        /// WriteRecentDossier
        /// </summary>
        /// <param name="publicationKey"></param>
        /// <returns></returns>
        public async Task<bool> WriteRecentDossier(long publicationKey)
        {
            // ConfigurationBinder.GetValue returns 0 when the key is missing, and that value is
            // passed on as the record limit.
            int widgetMaximumRecords = GetConfiguration().GetValue<int>("Dashboard:WidgetMaximumRecords");
            bool res = await this.GetRecentDossier().SaveRecentDossier(publicationKey, widgetMaximumRecords);
            // A failed save is logged and returned as false, not thrown.
            if (res == false)
            {
                Log.Error($"Cannot write application key {publicationKey} to Recent Dossier");
            }

            return await Task.FromResult(res);
        }

        /// <summary>
        /// CheckPublicationPrivilege
        /// </summary>
        /// <param name="publicationKey"></param>
        /// <returns></returns>
        public async Task<(bool IsHasPrivilege, bool IsHasLicense)> CheckPublicationPrivilege(long publicationKey)
        {

            var apiResult = new ApiResult();
            // Check if user has access to this publication
            bool IsHasPrivilege = true;
            bool IsHasLicense = true;

            try
            {
                // Always reads fresh from the service with useCache false. The result still
                // overwrites the cached entry.
                var publication = await GetPublication(publicationKey, false);

                //Make sure licence region dtd avalable
                IPubOptions? pubOptions = publication.PubOptions;

                //Make sure there is a license (sku) for the region/dtd of the publication
                if (pubOptions != null && !string.IsNullOrEmpty(pubOptions.Region))
                {
                    string regionName = pubOptions.Region;
                    //filter rule
                    var regionInfoQuery = TrsApplication.RegionDtdInfos.Where(r => r.RegionName.Equals(regionName, StringComparison.CurrentCultureIgnoreCase));
                    //filter dtd
                    if (regionInfoQuery.Count() != 0 && !string.IsNullOrEmpty(pubOptions.DTDVersion))
                    {
                        string dtdVersion = pubOptions.DTDVersion;
                        regionInfoQuery = regionInfoQuery.Where(r => r.RegionDTDVersion.Equals(dtdVersion, StringComparison.CurrentCultureIgnoreCase));
                    }

                    // An empty region skips this check, so such a publication counts as licensed.
                    if (regionInfoQuery == null || !regionInfoQuery.Any())
                    {
                        IsHasLicense = false;
                    }
                }

                publication.LoadPrivileges();

                if (!publication.GetPrivilegesForPublication() && !publication.IsHasTemplateManagerPrivilege())
                {
                    // Either publication privileges or template-manager privilege keeps access.
                    // Only when both are missing is it denied.
                    IsHasPrivilege = false;
                }

                return await Task.FromResult((IsHasPrivilege, IsHasLicense));
            }
            catch (Exception ex)
            {
                Log.Error("CheckPublicationPrivilege throw error: ", ex);
                // On error, access is denied, while the license flag keeps whatever was computed
                // before the exception.
                IsHasPrivilege = false;
                return await Task.FromResult((IsHasPrivilege, IsHasLicense));
            }
        }
        #endregion Public Methods

        #region Summary
        /// <summary>
        /// GetInforPublication
        /// </summary>
        /// <param name="pubId"></param>
        /// <returns></returns>
        public async Task<IPublication?> GetInforPublication(long pubId)
        {
            // Reads the Lazy value, which creates the service on the first call, and wraps its
            // synchronous result in a completed task.
            return await Task.FromResult(PublicationSercice.Value.GetInforPublicationSimple(pubId));
        }
        #endregion

        #region Create Publication by Id
        /// <summary>
        /// CreatePublicationById
        /// </summary>
        /// <param name="publicationModel"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<long> CreatePublicationById(PublicationModel publicationModel, CancellationToken cancellationToken)
        {
            // Holds the ID to return. It stays 0 when the source publication cannot be opened, and
            // callers get 0 instead of an exception.
            long publicationService = 0;
            try
            {
                // The source publication is opened for the logged-in user. The model's category,
                // product and type are applied to it and it is inserted again as a new record.
                var publication = PublicationExplorerService.GetPublicationService().Open(publicationModel.ID, LoggedinUser);
                ICategory Category = await this.PublicationExplorerLogicService.GetCategoryObject(publicationModel.CategoryID);
                IProduct Product = await this.PublicationExplorerLogicService.GetProductObject(publicationModel.CategoryID, publicationModel.ProductID);
                IPublicationType publicationTypeSource = await this.PublicationExplorerLogicService.GetPublicationTypeObject(publicationModel.CategoryID, publicationModel.ProductID, publicationModel.PublicationTypeID);

                if (publication != null)
                {
                    // Save Custom variables
                    SortedList customVars = new SortedList();
                    // The custom variables are copied before insert and reset, so the clone can
                    // get the source's values back afterwards.
                    if (publication.CustomVars != null && publication.CustomVars.Count > 0)
                    {
                        customVars = (SortedList)publication.CustomVars.Clone();
                    }

                    //Save publicationType
                    publication.PublicationType = publicationTypeSource;
                    publication.PublicationType.Product = Product;
                    publication.PublicationType.Product.Category = Category;

                    //Save PubOptionsOutput
                    publication.PubOptions.OutputType = publicationModel.OutputType;

                    //Save OutputLocation
                    publication.Name = publicationModel.Name;
                    publication.OutPutLocation = publicationModel.OutputLocation;
                    // InsertDb runs before privileges are assigned and custom variables are saved,
                    // and those later steps use publication.ID as it stands after the insert.
                    publication.InsertDb();
                    //Assign privilege.
                    PublicationExplorerService.AssignPrivilegeToNewPubObj(publication);

                    //Save Custom variables
                    string status = publication.PublicationStatus;
                    publication.ResetCustomVars();
                    publication.CustomVars = customVars;
                    //save custom variable to DB
                    publication.UpdateCustomVars();
                    publication.PublicationStatus = status;
                    publication.UpdateDb();

                    //Write the audit msg time save as template      
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(publication.ID, 8, "AuditTrail.Publication.Added.2", publication.Name, ServiceHelper.LoginService.User.Name));
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Publication.Added.2",
                       publication.Name, ServiceHelper.LoginService.User.Name));

                    publicationService = publication.ID;
                }
            }
            catch (Exception ex)
            {
                Log.Error("CreatePublicationById throw error: ", ex);
                throw;
            }
            return publicationService;
        }
        #endregion
    }
}
