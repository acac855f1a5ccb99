/*
 * Base class for admin plugin logic that gives subclasses lazily resolved services, permission
 * checks and a few small helpers. Unity property injection fills in the factory delegates, and
 * each wrapper property calls its factory on first read and keeps the result in a private field.
 * LoggedinUser reads the login service through ServiceHelper and stamps the eCTD product ID from
 * EctdProduct onto the user. Dispose clears most factories, so lazy properties read after it that
 * are guarded by a null-factory check return null.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.ISM.Admin.Logic.Dialogs;
using System;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using System.Text;
using System.Xml;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public class BaseAdminLogic : ApiBaseLogic
    {
        private TrsUser _trsUser;
        private IServiceHelper _serviceHelper;
        private IProducts _product;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private FolderManagementLogic _folderManagementLogic;
        private SubmissionStatusManagementLogic _submissionStatusManagementLogic;

        #region [User Services]

        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }
        /// <summary>
        /// Returns null while CreateTrsUser is unset; once created, the same user object is
        /// returned on every later read.
        /// </summary>
        public TrsUser VELVOVOUser
        {
            get
            {
                if (_trsUser == null && CreateTrsUser != null)
                {
                    _trsUser = CreateTrsUser();
                }

                return _trsUser;
            }
        }
        [Dependency]
        public Func<UserGroup> GetUserGroupService { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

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
        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        /// <summary>
        /// Looks up the product by the enum name of TrsProducts.Ectd; a null lookup result is not
        /// cached, so the next read queries again.
        /// </summary>
        protected IProducts EctdProduct
        {
            get
            {
                if (_product == null)
                {
                    string prodName = Enum.GetName(typeof(TrsProducts), (TrsProducts.Ectd));
                    IProducts trsProducts = GetProducts();
                    _product = trsProducts?.GetProductByName(prodName);
                }

                return _product;
            }
        }
        [Dependency("ISM")]
        public Func<ICSCLicense> CreateGarvanexLicenseService { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Logic.RegistryFactory> GetRegistryFactory { get; set; }

        /// <summary>
        /// Each read writes the eCTD product ID onto the login user object, so every holder of that
        /// object sees the changed ProductId.
        /// </summary>
        protected Common.Security.Interface.IUser LoggedinUser
        {
            get
            {
                var loginUser = ServiceHelper?.LoginService?.User;
                if (loginUser == null)
                    return null;

                loginUser.ProductId = EctdProduct.ID;
                return loginUser;
            }
        }

        [Dependency]
        public Func<FolderManagementLogic> GetFolderManagementLogic { get; set; }

        protected FolderManagementLogic FolderManagementLogic
        {
            get
            {
                if (_folderManagementLogic == null && this.GetFolderManagementLogic != null)
                {
                    _folderManagementLogic = this.GetFolderManagementLogic();
                }
                return  _folderManagementLogic;
            }
        }   
        /// <summary>
        /// Reads the "DEFAULT" combined privileges for whatever ProductId the user currently
        /// carries, which is the eCTD ID once LoggedinUser has been read. Either privilege flag is
        /// enough; a result that is not a Privileges instance gives false.
        /// </summary>
        public bool AllowModifyUserGroup()
        {
            Common.Security.Interface.IUser user = ServiceHelper.LoginService.User;
            if (user.GetCombinedPrivileges("DEFAULT", "", user.ProductId) is Privileges priv)
                return priv.GetPrivilege(Common.Data.Interface.Enums.AdminPrivileges.UserGroup_Modify)
                || priv.GetPrivilege(Common.Data.Interface.Enums.AdminPrivileges.Security_ModifyAdminPrivilege);

            return false;
        }

        /// <summary>
        /// A successful lookup is returned as is; only a thrown exception reaches the fallback text
        /// below.
        /// </summary>
        public virtual string GetString(IResourceService resourceService, string resourceId, object[] parameters)
        {
            try
            {
                return resourceService.GetString(resourceId, parameters);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }

            // Fallback keeps the resource ID and appends each non-empty parameter, e.g. id "x"
            // with {5, null, "a"} gives "x, 5, a", because Convert.ToString(null) is empty and is
            // skipped.
            var result = new StringBuilder(resourceId);
            foreach (var parameter in parameters)
            {
                string value = Convert.ToString(parameter);
                if (!StringHelper.IsNullOrEmpty(value, true))
                {
                    result.Append(string.Format(", {0}", value));
                }
            }
            return result.ToString();        
        }
        /// <summary>
        /// The attribute is created by exportDocument, so objNode must belong to that document; an
        /// existing attribute of the same name is replaced, and the same node is returned.
        /// </summary>
        public XmlNode CreateXmlNode(XmlDocument exportDocument, ref XmlNode objNode, string noteName, string noteValue)
        {
            var xmlAttribute = exportDocument.CreateAttribute(noteName);
            xmlAttribute.Value = noteValue;
            objNode.Attributes.Append(xmlAttribute);
            return objNode;
        }

        protected Common.Security.Interface.ISecurityObject GetSecurityObject(Common.Security.Interface.UserGroupType secuType, string secuKey)
        {
            // Any key that parses as Int64 is looked up by ID, so a name made only of digits such
            // as "123" is treated as an ID.
            bool isId = Int64.TryParse(secuKey, out Int64 secuKeyId);

            Common.Security.Interface.ISecurityObject secObj;
            // Every type other than User is resolved through the user group service.
            if (secuType == Common.Security.Interface.UserGroupType.User)
            {
                if (isId)
                {
                    // Calls the factory directly rather than reusing the cached VELVOVOUser.
                    secObj = this.CreateTrsUser().GetUser(secuKeyId, true);
                }
                else
                {
                    secObj = this.CreateTrsUser().GetUser(secuKey, false);
                }
            }
            else
            {
                if (isId)
                {
                    secObj = this.GetUserGroupService().GetUserGroup(secuKeyId);
                }
                else
                {
                    secObj = this.GetUserGroupService().GetUserGroup(secuKey);
                }
            }

            return secObj;
        }
        [Dependency]
        public Func<VELTATIA.TRS.Job.Logic.Clustering.ClusterManager> ClusterManager { get; set; }
        
        [Dependency]
        public Func<VELTATIA.TRS.Common.Security.Interface.ILoginService> GetLoginService { get; set; }

        [Dependency]
        public Func<SubmissionStatusManagementLogic> GetSubmissionStatusManagementLogic { get; set; }

        protected SubmissionStatusManagementLogic SubmissionStatusManagementLogic
        {
            get
            {
                if (_submissionStatusManagementLogic == null && GetSubmissionStatusManagementLogic != null)
                {
                    _submissionStatusManagementLogic = GetSubmissionStatusManagementLogic();
                }
                return _submissionStatusManagementLogic;
            }
        }

        #endregion [User Services]

        /// <summary>
        /// Uses the assembly of the runtime type, so a subclass in another assembly resolves to
        /// that assembly's folder.
        /// </summary>
        protected override string PluginConfigPath => Path.GetDirectoryName(this.GetType().Assembly.Location);

        /// <summary>
        /// The cached user, service helper, product and folder logic, and GetFolderManagementLogic,
        /// are not cleared, so values already resolved are still returned afterwards.
        /// </summary>
        public override void Dispose()
        {
            CreateTrsUser = null;
            GetUserGroupService = null;
            GetProducts = null;
            GetServiceHelper = null;
            GetRegistryFactory = null;
            ClusterManager = null;
            GetLoginService = null;
            _submissionStatusManagementLogic = null;
        }
    }
}
