/*
 * Base for the plugin's logic classes. It gives lazily created access to injected services, the
 * logged-in user tied to the publication product, lookup of users or groups by ID or name, a
 * privilege summary, and privilege checks run through command services resolved from the plugin's
 * container. Unity fills the [Dependency] factory properties. The constructor taking
 * IHttpContextAccessor sets the localizer factory and the plugin package from the request's
 * services, while the parameterless one leaves both unset.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.API.NeeS.Plugin.Resources;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Main.Base;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;
using Unity;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public abstract class BaseNeeSLogic : ApiBaseLogic
    {
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Cached on first read; if no factory was injected it returns null and tries again on the
        /// next read.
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


        [Dependency]
        public Func<ITrsApplication> GetTrsApplicationFunc { get; set; }
        private ITrsApplication _trsApplicationFunc;
        /// <summary>
        /// Same lazy pattern as ServiceHelper: created once from the injected factory, or null with
        /// a retry on the next read if the factory is unset.
        /// </summary>
        protected ITrsApplication TrsApplication
        {
            get
            {
                if (_trsApplicationFunc == null && GetTrsApplicationFunc != null)
                {
                    _trsApplicationFunc = GetTrsApplicationFunc();
                }
                return _trsApplicationFunc;
            }
        }

        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        private IProducts _product;
        /// <summary>
        /// Finds the product whose name is the Publication member of TrsProducts. A null result
        /// isn't cached, so the lookup repeats on the next read.
        /// </summary>
        public IProducts PubProduct
        {
            get
            {
                if (_product == null)
                {
                    var prodName = Enum.GetName(typeof(TrsProducts), TrsProducts.Publication);
                    _product = GetProducts()?.GetProductByName(prodName);
                }
                return _product;
            }
        }

        /// <summary>
        /// Each read stamps the user with the publication product's ID, so later privilege calls on
        /// that user use this product. This needs PubProduct to resolve whenever a user is logged
        /// in.
        /// </summary>
        protected IUser LoggedinUser
        {
            get
            {
                IUser user = ServiceHelper?.LoginService?.User;
                if (user != null)
                {
                    user.ProductId = PubProduct.ID;
                }
                return user;
            }
        }

        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        [Dependency]
        public Func<UserGroup> GetUserGroupService { get; set; }

        /// <summary>
        /// Set only by the constructor that takes IHttpContextAccessor.
        /// </summary>
        protected Func<IStringLocalizerFactory> LocalizerFactory { get; set; }


        private IStringLocalizer _neeSLocalizer;
        /// <summary>
        /// Created on first read from the request's localizer factory, for the plugin's resource
        /// type.
        /// </summary>
        protected IStringLocalizer NeeSLocalizer
        {
            get
            {
                if (_neeSLocalizer == null)
                {
                    _neeSLocalizer = LocalizerFactory().Create(typeof(NeeSPluginResource));
                }
                return _neeSLocalizer;
            }
        }

        public BaseNeeSLogic()
        {

        }

        /// <summary>
        /// The localizer lambda reads HttpContext only when NeeSLocalizer is first used, but
        /// PluginPackage is read at once, so a request context must exist at construction. If no
        /// NeeSPluginPackage is registered, the as cast leaves it null.
        /// </summary>
        public BaseNeeSLogic(IHttpContextAccessor httpContextAccessor)
        {
            LocalizerFactory = () =>
            {
                var service = httpContextAccessor.HttpContext.RequestServices.GetService(typeof(IStringLocalizerFactory));

                return (IStringLocalizerFactory)service;
            };
            PluginPackage = httpContextAccessor.HttpContext.RequestServices.GetService(typeof(NeeSPluginPackage)) as NeeSPluginPackage;

        }

        protected IPluginPackage PluginPackage { get; }

        /// <summary>
        /// A key that parses as a long is treated as an ID, and any other key as a name.
        /// UserGroupType.SecuType looks up a user and any other type looks up a group. For example,
        /// "42" with SecuType calls GetUser(42, true), while "admin" calls GetUser("admin", false).
        /// </summary>
        protected ISecurityObject GetSecurityObject(UserGroupType secuType, string secuKey)
        {
            long secuId = 0;
            bool isId = long.TryParse(secuKey, out secuId);
            ISecurityObject user;

            if (secuType == UserGroupType.SecuType)
            {
                if (isId)
                {
                    user = CreateTrsUser().GetUser(secuId, true);
                }
                else
                {
                    user = CreateTrsUser().GetUser(secuKey, false);
                }
            }
            else
            {
                if (isId)
                {
                    user = GetUserGroupService().GetUserGroup(secuId);
                }
                else
                {
                    user = GetUserGroupService().GetUserGroup(secuKey);
                }
            }
            return user;
        }

        /// <summary>
        /// Only a user gets privileges; a group or null leaves CurrentUser null and the reset flags
        /// false. RefreshPrivileges runs before GetCombinedPrivileges so the combined set reflects
        /// the product ID just stamped on the user.
        /// </summary>
        protected PrivilegeInfo GetPrivilegeInfo(ISecurityObject secuObj)
        {
            var pi = new PrivilegeInfo();
            pi.CurrentUser = secuObj as IUser;
            // Set only when the security object is an IUser.
            if (pi.CurrentUser != null)
            {
                pi.CurrentUser.ProductId = PubProduct.ID;
            }
            pi.HasModifyPrivilege = false;
            pi.HasPublicationCreatePrivilege = false;
            pi.HasImportPriviledge = false;
            if (pi.CurrentUser != null)
            {
                pi.CurrentUser.RefreshPrivileges(pi.CurrentUser.ProductId);
                if (pi.CurrentUser != null)
                {
                    pi.CurrentUserPriviledge = pi.CurrentUser.GetCombinedPrivileges("DEFAULT", "", pi.CurrentUser.ProductId);
                    if (pi.CurrentUserPriviledge != null)
                    {
                        pi.HasPublicationCreatePrivilege = pi.CurrentUserPriviledge.GetPrivilege(AdminPrivileges.CreatePublication);
                        pi.HasImportPriviledge = pi.CurrentUserPriviledge.GetPrivilege(AdminPrivileges.Import);
                        pi.HasExportPriviledge = pi.CurrentUserPriviledge.GetPrivilege(AdminPrivileges.Export);
                        pi.HasModifyPrivilege = pi.CurrentUserPriviledge.GetPrivilege(AdminPrivileges.ModifyPublicationStructure);
                    }
                }
            }
            return pi;
        }

        /// <summary>
        /// Resolved from the runtime type, so a derived class in another assembly gets that
        /// assembly's folder.
        /// </summary>
        protected override string PluginConfigPath => Path.GetDirectoryName(GetType().Assembly.Location);

        /// <summary>
        /// Resolves the command registered under this name from the plugin container. The cast
        /// throws if that registration is a different type, and PluginPackage must be set.
        /// </summary>
        public async Task<bool> HasAccessPrivileges(long publicationId, params AccessPrivileges[] accessPrivileges)
        {
            var request = (CheckPublicationAccessPrivilegeCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("CheckPublicationAccessPrivilegeCommandService");
            request.PublicationId = publicationId;
            request.Privileges = accessPrivileges;

            return await request.HasPrivilege();
        }

        /// <summary>
        /// Same as HasAccessPrivileges but for admin privileges, with no publication.
        /// </summary>
        public async Task<bool> HasAdminPrivileges(params AdminPrivileges[] adminPrivileges)
        {
            var request = (CheckPublicationAdminPrivilegeCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("CheckPublicationAdminPrivilegeCommandService");
            request.Privileges = adminPrivileges;

            return await request.HasPrivilege();
        }


        /// <summary>
        /// Only the two factories are cleared; the cached service helper and product stay, so
        /// ServiceHelper and PubProduct still return them afterwards.
        /// </summary>
        public override void Dispose()
        {
            GetProducts = null;
            GetServiceHelper = null;
        }
    }
}
