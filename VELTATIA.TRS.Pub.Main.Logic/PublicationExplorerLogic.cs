using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration;
namespace VELTATIA.TRS.Pub.Main.Logic
{
    // Description : Contains methods to retrieve data from service layer and cache it
    //               It is used by the main explorer tree.
    public class PublicationExplorerLogic : IPublicationExplorerLogic
    {
        private readonly ILog Log =
            LogManager.GetLogger(
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [global::Unity.InjectionConstructor]
        public PublicationExplorerLogic()
        {
        }

        public IDictionary<long, IPrivileges> CategoryPrivs { get; set; }
        public IDictionary<long, IPrivileges> ProductPrivs { get; set; }
        public IDictionary<long, IPrivileges> PubTypePrivs { get; set; }
        public IDictionary<long, IPrivileges> PubPrivs { get; set; }

        // Checks a given objects for the user's READ, MODIFY and DELETE privileges
        public bool GetPrivilegesForObject(object privObj, out bool read, out bool modify, out bool delete)
        {
            Log.Debug("PublicationExplorerLogic - GetPrivilegesForObject: Start");

            read = false;
            modify = false;
            delete = false;

            try
            {
                // The cast throws InvalidCastException when privObj is not an IIdObject. The catch
                // then returns false and all three flags stay false.
                var pubExpService = (IIdObject)privObj;
                IPrivileges privs = null;
                // A dictionary indexer throws KeyNotFoundException when the ID has no entry, so
                // the method returns false and the flags stay false. If none of the four types
                // match, privs stays null and the method returns true with all flags false. A true
                // result therefore means the lookup did not fail, not that the user has any right.
                if (pubExpService is ICategory)
                    privs = CategoryPrivs[pubExpService.ID];
                else if (pubExpService is IProduct)
                    privs = ProductPrivs[pubExpService.ID];
                else if (pubExpService is IPublicationType)
                    privs = PubTypePrivs[pubExpService.ID];
                else if (pubExpService is IPublication)
                    privs = PubPrivs[pubExpService.ID];

                read = privs != null && privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS);
                modify = privs != null && privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS);
                delete = privs != null && privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_DELETE_ACCESS);
                Log.Debug("PublicationExplorerLogic - GetPrivilegesForObject: End");

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }

        // Checks a given category for the user's READ, MODIFY and DELETE privileges
        public bool GetPrivilegesForCategory(ICategory privObj)
        {
            Log.Debug("PublicationExplorerLogic - GetPrivilegesForCategory: Start");
            var tmpRead = false;
            var tmpModify = false;
            var tmpDelete = false;

            try
            {
                var privs = CategoryPrivs[privObj.ID];
                if (privs == null) return false;

                // These privileges are stored in a bit-wise fashion. When an individual privilege like READ is 
                // requested from its storage, it does a bitwise AND operation to identify the status of that
                // individual privilege. For example, the stored value is combination of all Category privileges
                // READ | MODIFY | DELETE, when a READ privilege is requested (READ & READ|MODIFY|DELETE) happens.
                tmpRead = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS);
                tmpModify = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS);
                tmpDelete = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_DELETE_ACCESS);

                return tmpRead || tmpModify || tmpDelete;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
            finally
            {
                Log.Debug("PublicationExplorerLogic - GetPrivilegesForCategory: End");
            }
        }

        // Check the user's READ, MODIFY and DELETE privileges for a given product
        public bool GetPrivilegesForProduct(IProduct privObj)
        {
            Log.Debug("PublicationExplorerLogic - GetPrivilegesForProduct: Start");
            var tmpRead = false;
            var tmpModify = false;
            var tmpDelete = false;
            try
            {
                var privs = ProductPrivs[privObj.ID];
                if (privs == null) return false;
                // These privileges are stored in a bit-wise fashion. When an individual privilege like READ is 
                // requested from its storage, it does a bitwise AND operation to identify the status of that
                // individual privilege. For example, the the stored value is combination of all Product privileges
                // READ | MODIFY | DELETE, when a READ privilege is requested (READ & READ|MODIFY|DELETE) happens.
                tmpRead = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS);
                tmpModify = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS);
                tmpDelete = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_DELETE_ACCESS);
                Log.Debug("PublicationExplorerLogic - GetPrivilegesForProduct: End");

                return tmpRead || tmpModify || tmpDelete;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }

        // Check the user's READ, MODIFY and DELETE privileges for a given publication type
        public bool GetPrivilegesForPubType(IPublicationType privObj)
        {
            Log.Debug("PublicationExplorerLogic - GetPrivilegesForPublicationType: Start");
            var tmpRead = false;
            var tmpModify = false;
            var tmpDelete = false;
            try
            {
                var privs = PubTypePrivs[privObj.ID];
                if (privs == null) return false;
                // These privileges are stored in a bit-wise fashion. When an individual privilege like READ is 
                // requested from its storage, it does a bitwise AND operation to identify the status of that
                // individual privilege. For example, the the stored value is combination of all PubType privileges
                // READ | MODIFY | DELETE, when a READ privilege is requested (READ & READ|MODIFY|DELETE) happens.
                tmpRead = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS);
                tmpModify = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS);
                tmpDelete = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_DELETE_ACCESS);
                Log.Debug("PublicationExplorerLogic - GetPrivilegesForPublicationType: End");

                return tmpRead || tmpModify || tmpDelete;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }

        // Check the user's READ, MODIFY and DELETE privileges for a given publication
        public bool GetPrivilegesForPublication(IPublication privObj)
        {
            Log.Debug("PublicationExplorerLogic - GetPrivilegesForPublication: Start");
            var tmpRead = false;
            var tmpModify = false;
            var tmpDelete = false;
            try
            {
                var privs = PubPrivs[privObj.ID];
                if (privs == null) return false;
                // These privileges are stored in a bit-wise fashion. When an individual privilege like READ is 
                // requested from its storage, it does a bitwise AND operation to identify the status of that
                // individual privilege. For example, the the stored value is combination of all Publication privileges
                // READ | MODIFY | DELETE, when a READ privilege is requested (READ & READ|MODIFY|DELETE) happens.
                tmpRead = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS);
                tmpModify = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS);
                tmpDelete = privs.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_DELETE_ACCESS);
                Log.Debug("PublicationExplorerLogic - GetPrivilegesForPublication: End");

                return tmpRead || tmpModify || tmpDelete;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }

        // Grant the MODIFY privilege on a given new object to the current user
        public void AssignPrivilegeToNewPubObj(object o)
        {
            Log.Debug("PublicationExplorerLogic - AssignPrivilegeToNewPubObj: Start");

            // All cached objects are cleared before the grant, so later reads do not show
            // privileges from before the grant.
            GetObjectCacheManagerService().ClearAll();

            IPrivileges privileges = new Privileges(typeof(AccessPrivileges));

            // Only MODIFY is set in this privilege set. READ and DELETE are left unset.
            privileges.SetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS, true);

            IGrantedObject grantedObjService = null;
            var pub = o as IPublication;
            if (pub != null)
                grantedObjService = GetGrantedPublicationsByPublicationAndPrivileges(pub, privileges);
            else if (o is ICategory || o is IProduct || o is IPublicationType)
                grantedObjService = GetGrantedObjectWith4Param(
                    ProductsService.GetProductByName(TrsProducts.PUBLISHER.ToString()).ID,
                    ObjectType.PUB_EXPLORER,
                    (IIdObject)o,
                    privileges);
            else
                return;

            grantedObjService.Grant(ServiceHelper.LoginService.User);

            Log.Debug("PublicationExplorerLogic - AssignPrivilegeToNewPubObj: End");
        }

        // Compare the name of a new child node with the name of all siblings
        public bool HasCollision(string name, ArrayList siblings)
        {
            foreach (string s in siblings)
            {
                if (s == name)
                {
                    return true;
                }
            }

            return false;
        }

        // Refresh privileges table in the case of logging out as one user and logging in as a new user.
        public void RefreshPrivilegesHashtables()
        {
            Log.Debug("PublicationExplorerLogic - RefreshPrivilegesHashtables: Start");
            IDictionary<long, IPrivileges> catPrivs;
            IDictionary<long, IPrivileges> prodPrivs;
            IDictionary<long, IPrivileges> pubTypePrivs;
            IDictionary<long, IPrivileges> pubPrivs;
            GrantedPublicationsService.GetCombinePrivilegeTable(
                ServiceHelper.LoginService.User,
                out catPrivs,
                out prodPrivs,
                out pubTypePrivs,
                out pubPrivs);
            CategoryPrivs = catPrivs;
            ProductPrivs = prodPrivs;
            PubTypePrivs = pubTypePrivs;
            PubPrivs = pubPrivs;
            Log.Debug("PublicationExplorerLogic - RefreshPrivilegesHashtables: End");
        }

        // Change the name for a given object (renaming the TreeNode)
        public void UpdateNode(object obj, string newName)
        {
            Log.Debug("PublicationExplorerLogic - UpdateNode: Start");

            // If the obj is of type Category then clone it, modify it and save the 
            // clone back to database

            if (obj is ICategory)
            {
                ICategory cat = GetCategoryService();
                cat.DataModel = ((IWCFObject<IpubExplorer>)obj).DataModel;
                if (cat.Name != newName)
                {
                    cat.Name = newName;
                    (cat as IWCFObject<IpubExplorer>).UpdateDb();
                }
            }
            else if (obj is IProduct)
            {
                var prod = GetProductService();
                prod.DataModel = ((IWCFObject<IpubExplorer>)obj).DataModel;
                if (prod.Name != newName)
                {
                    prod.Name = newName;
                    (prod as IWCFObject<IpubExplorer>).UpdateDb();
                }
            }
            else if (obj is IPublicationType)
            {
                var pubType = GetPublicationTypeService();
                pubType.DataModel = ((IWCFObject<IpubExplorer>)obj).DataModel;
                if (pubType.Name != newName)
                {
                    pubType.Name = newName;
                    (pubType as IWCFObject<IpubExplorer>).UpdateDb();
                }
            }
            else if (obj is IPublication)
            {
                var pub = obj as IPublication;
                if (pub.Name != newName)
                {
                    pub.Name = newName;
                    (pub as IWCFObject<IpubPublication>).UpdateDb();
                }
            }

            AssignPrivilegeToNewPubObj(obj);
            RefreshPrivilegesHashtables();
            Log.Debug("PublicationExplorerLogic - UpdateNode: End");
        }

        /// <summary>
        /// Saves the wizard's publication in a fixed order: cover pages and tab, then the
        /// publication row, volumes and tables of contents, then the root node, custom variables
        /// and pub nodes. Each branch tests WizType, so one wizard type can run several of these
        /// steps. The work is synchronous; the returned task is already complete. Any exception is
        /// logged and rethrown, so rows inserted before the failure stay in the database.
        /// </summary>
        public async Task<PublicationResultType> SavePublication(ICustomObject customObject, CancellationToken isCancelToken)
        {
            try
            {
                PublicationResultType result = new PublicationResultType();
                result.ResultType = 1;

                var completedPanelLogic = GetCompletedPanel(customObject);

                var origTemplateID = 0L;

                if (completedPanelLogic.CustomObject.TemplatePublication != null)
                {
                    origTemplateID = completedPanelLogic.CustomObject.TemplatePublication.ID;
                }


                // Save coverpage into database
                if (completedPanelLogic.Publication.CoverPage != null)
                    completedPanelLogic.Publication.CoverPage.InsertDb();

                // Save default node coverpage into database
                if (completedPanelLogic.Publication.DefaultNodeCoverPage != null)
                    completedPanelLogic.Publication.DefaultNodeCoverPage.InsertDb();

                // Save tab in DB if any.
                if (completedPanelLogic.Publication.Tab != null)
                    completedPanelLogic.Publication.Tab.InsertDb();

                System.Collections.SortedList customVars = null;

                if (completedPanelLogic.CustomObject.WizType == Framework.Interface.Enums.WizType.WIZTYPE_PUBLICATION)
                {
                    // The publication's custom variables are copied here, before any insert,
                    // because ResetCustomVars further down clears them. The template then gets its
                    // original variables back, so the wizard's edits do not stay on the template.
                    // This dereferences TemplatePublication, so a publication wizard needs a
                    // template.
                    customVars = (System.Collections.SortedList)completedPanelLogic.Publication.CustomVars.Clone();
                    completedPanelLogic.CustomObject.TemplatePublication.CustomVars = completedPanelLogic.CustomObject.OrigTemplateCustomVars;
                }

                // A basic-phase wizard never inserts a publication row here, and its changes are
                // saved only through UpdateDb further down. Every other wizard type inserts the
                // publication before its volumes and tables, so those children can refer to it.
                if (completedPanelLogic.CustomObject.WizType != Framework.Interface.Enums.WizType.WIZTYPE_BASIC_PHASE)
                {
                    // inserting the publication
                    completedPanelLogic.Publication.InsertDb();

                    // Volumes are inserted only when the wizard type is not COA. A COA wizard gets
                    // its single default volume from CreateDefaultVolume further down.
                    if (completedPanelLogic.CustomObject.WizType != Framework.Interface.Enums.WizType.WIZTYPE_COA)
                    {
                        foreach (IVolume vol in completedPanelLogic.Publication.Volumes)
                        {
                            //this volume must be assigned a publication
                            vol.Publication = completedPanelLogic.Publication;

                            vol.InsertDb();
                        }
                    }
                }
                //Save table of contents
                if (completedPanelLogic.Publication.Tables != null)
                {
                    foreach (ITable table in completedPanelLogic.Publication.Tables)
                    {
                        table.InsertDb();
                    }
                }

                if (completedPanelLogic.CustomObject.WizType == Framework.Interface.Enums.WizType.WIZTYPE_BASIC_PHASE)
                {
                    // Save the interim pub into database
                    completedPanelLogic.CleanUpClone();
                }
                //Save root node in database
                if (completedPanelLogic.Publication.RootNode == null)
                {
                    IPubNode rootNode = completedPanelLogic.GetOutlineNodeService();
                    // The root node gets an ID of -1 and is only attached to the publication in
                    // memory, not inserted here.
                    rootNode.ID = -1;
                    rootNode.Publication = completedPanelLogic.Publication;

                    completedPanelLogic.Publication.RootNode = rootNode;
                }

                //This part restores one default volume in case the publication is a BB Standalone

                if (completedPanelLogic.CustomObject.WizType == Framework.Interface.Enums.WizType.WIZTYPE_BB_STANDALONE ||
                    completedPanelLogic.CustomObject.WizType == Framework.Interface.Enums.WizType.WIZTYPE_COA ||
                    completedPanelLogic.CustomObject.WizType == Framework.Interface.Enums.WizType.WIZTYPE_WIP)
                {
                    completedPanelLogic.Publication.Volumes.Clear();

                    var defaultVol = completedPanelLogic.Volume.CreateDefaultVolume(
                        completedPanelLogic.Publication);
                }

                if (completedPanelLogic.CustomObject.WizType == Framework.Interface.Enums.WizType.WIZTYPE_PUBLICATION)
                {
                    // ResetCustomVars and UpdateCustomVars can change PublicationStatus, so the
                    // status is kept here and set again afterwards. The custom variables copied
                    // before the insert are put back between those two calls.
                    var tempStatus = completedPanelLogic.Publication.PublicationStatus;

                    completedPanelLogic.Publication.ResetCustomVars();

                    completedPanelLogic.Publication.CustomVars = customVars;

                    completedPanelLogic.Publication.UpdateCustomVars();

                    completedPanelLogic.Publication.PublicationStatus = tempStatus;

                    // If CreatePubNodes throws, the error is logged and passed on, and the
                    // UpdateDb that follows does not run.
                    try
                    {
                        completedPanelLogic.CreatePubNodes(origTemplateID);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("CreatePubNodes throw error: ", ex);
                        throw;
                    }

                    completedPanelLogic.Publication.UpdateDb();
                }

                if (completedPanelLogic.CustomObject.WizType == Framework.Interface.Enums.WizType.WIZTYPE_BASIC_PHASE)
                {
                    completedPanelLogic.Publication.UpdateDb();
                }

                // Volume tables and the new publication's privileges are created only for wizard
                // types other than basic phase and publication.
                if (completedPanelLogic.CustomObject.WizType != Framework.Interface.Enums.WizType.WIZTYPE_BASIC_PHASE
                    &&
                    (completedPanelLogic.CustomObject.WizType !=
                     Framework.Interface.Enums.WizType.WIZTYPE_PUBLICATION))
                {
                    //This part creates the volume table from the informations specified in the nvo n_pub_volume

                    foreach (IVolume volume in completedPanelLogic.Publication.Volumes)
                    {
                        // Insertion of volume table data with functions inside volume class itself
                        volume.CreateVolumeTable();
                    }

                    completedPanelLogic.AssignPrivilege();
                }

                result.DataFromServer = completedPanelLogic.Publication;
                // The result is already computed, so Task.FromResult only wraps it. ResultType is
                // set to 1 before any of the saving starts.
                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Log.Error("SavePublication throw error: ", ex);
                throw;
            }
        }

        protected IEctdApplication EctdApplication
        {
            get
            {
                if(_ectdApplication == null && GetEctdApplicationService != null)
                {
                    _ectdApplication = GetEctdApplicationService();
                }
                return _ectdApplication;
            }
        }

        /// <summary>
        /// Returns null when no submission in the application has the given ID. Submissions are
        /// looked up by the application's name, not its ID.
        /// </summary>
        public ISubmission FindSubmission(long applicationId, long submissionId)
        {
            var app = EctdApplication.GetApplication(applicationId);

            foreach (ISubmission sub in EctdApplication.GetSubmisisons(app.Name))
            {
                if (sub.ID == submissionId)
                {
                    return sub;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the values ordered by their sorted keys. For example, keys {3:"c", 1:"a"} give
        /// ["a","c"]. Sort throws when the keys cannot be compared with each other.
        /// </summary>
        public ICollection GetSortedHashValues(Hashtable ht)
        {
            ArrayList myArrayList = new ArrayList(ht.Keys);
            myArrayList.Sort();
            object[] outArrayList = new object[myArrayList.Count];

            for (int i = 0; i < myArrayList.Count; i++)
            {
                outArrayList[i] = ht[myArrayList[i]];
            }
            return outArrayList;
        }

        // Check a given access privilege of the user for a given publication
        public bool HasAccessPrivilege(long pubId, AccessPrivileges accessPrivileges)
        {
            Log.Debug("PublicationExplorerLogic - HasAccessPrivilege: Start");
            try
            {
                var privs = PubPrivs[pubId];
                if (privs == null) return false;
                var hasPrivilege = privs.GetPrivilege(accessPrivileges);
                Log.Debug("PublicationExplorerLogic - HasAccessPrivilege: End");

                return hasPrivilege;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }

        // Check a given admin privilege of the user for a given product
        public bool HasAdminPrivilege(long productId, AdminPrivileges adminPrivileges)
        {
            Log.Debug("PublicationExplorerLogic - HasAdminPrivilege: Start");
            try
            {
                // The user's privileges for the product are reloaded before they are read, so a
                // change made since login takes effect.
                ServiceHelper.LoginService.User.RefreshPrivileges(productId);
                var privs = ServiceHelper.LoginService.User.GetCombinedPrivileges("DEFAULT", "", productId);
                if (privs == null)
                {
                    return false;
                }
                var hasPrivilege = privs.GetPrivilege(adminPrivileges);
                Log.Debug("PublicationExplorerLogic - HasAdminPrivilege: End");

                return hasPrivilege;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return false;
            }
        }

        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Each lazy getter calls its Unity factory once, on first use, and keeps the result. It
        /// returns null when the factory was not injected.
        /// </summary>
        public IServiceHelper ServiceHelper {
            get {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [global::Unity.Dependency]
        public Func<IProducts> GetProductsService { get; set; }

        private IProducts _productsService;
        public IProducts ProductsService
        {
            get
            {
                if(_productsService == null && GetProductsService != null)
                {
                    _productsService = GetProductsService();
                }
                return _productsService;
            }
        }

        [global::Unity.Dependency]
        public Func<IGrantedPublications> GetGrantedPublicationsService { get; set; }

        private IGrantedPublications _grantedPublicationsService;
        protected IGrantedPublications GrantedPublicationsService
        {
            get
            {
                if (_grantedPublicationsService == null && GetGrantedPublicationsService != null)
                {
                    _grantedPublicationsService = GetGrantedPublicationsService();
                }
                return _grantedPublicationsService;
            }
        }


        [global::Unity.Dependency]
        public Func<IPublication, IPrivileges, IGrantedPublications> GetGrantedPublicationsByPublicationAndPrivileges { get; set; }

        [global::Unity.Dependency]
        public Func<IPublicationController> GetPublicationController { get; set; }
        private IPublicationController _publicationController;
        public IPublicationController PublicationController
        {
            get
            {
                if (_publicationController == null && GetPublicationController != null)
                    _publicationController = GetPublicationController();
                return _publicationController;
            }
        }


        [global::Unity.Dependency]
        public Func<IPublication> GetPublicationService { get; set; }

        private IPublication _publicationService;
        public IPublication PublicationService
        {
            get
            {
                if (_publicationService == null && GetPublicationService != null)
                    _publicationService = GetPublicationService();
                return _publicationService;
            }
        }

        [global::Unity.Dependency]
        public Func<IProduct> GetProductService {get;set;}

        [global::Unity.Dependency]
        public Func<IPublicationType> GetPublicationTypeService {get;set;}

        [global::Unity.Dependency]
        public Func<ICategory> GetCategoryService { get; set; }

        [global::Unity.Dependency]
        public Func<IPublicationFactory> GetPublicationFactoryService {get;set;}

        [global::Unity.Dependency]
        public Func<IPublicationFactorySingleton> GetPublicationFactorySingleton {get;set;}

        [global::Unity.Dependency]
        public Func<ObjectCacheManager> GetObjectCacheManagerService {get;set;}

        [global::Unity.Dependency]
        public Func<long, ObjectType, IIdObject, IPrivileges, IGrantedObject> GetGrantedObjectWith4Param {get;set;}

        [global::Unity.Dependency]
        public Func<ICustomObject> GetCustomObject { get; set;}

        [global::Unity.Dependency]
        public Func<IPublication, Boolean, ICloneWorker> GetCloneWorker { get; set; }


        [global::Unity.Dependency]
        public Func<ICustomObject, ICompletedPanelLogic> GetCompletedPanel { get; set; }

        [global::Unity.Dependency]
        public Func<ICustomObject, PubFromEctdWorker> CreatePubFromEctdWorker {get;set;}

        [global::Unity.Dependency]
        public Func<PdfLibraryHelper> PdfLibraryHelper { get; set; }

        [global::Unity.Dependency]
        public Func<IEctdApplication> GetEctdApplicationService { get; set; }

        private IEctdApplication _ectdApplication;
    }
}
