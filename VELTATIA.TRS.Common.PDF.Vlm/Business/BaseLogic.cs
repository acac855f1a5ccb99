/*
 * Lazily resolves the service helper and product catalog from injected factories, identifies the
 * logged-in user under the VLM product, and checks admin privileges for that user. LoggedinUser
 * stamps the VLM product ID onto the user on each read, and CheckCurrentPrivelege passes that ID
 * when combining the user's privileges.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    public class BaseLogic : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private IServiceHelper _serviceHelper = null;
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }


        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        private IProducts _products = null;
        protected IProducts Products
        {
            get
            {
                if (_products == null)
                {
                    _products = GetProducts();
                }
                return _products;
            }
        }

        private IProducts _product;

        protected IProducts VlmProduct
        {
            get
            {
                // Resolved through the factory rather than the Products cache, by the enum name of
                // TrsProducts.VLM; a null product is not cached and is looked up again on the next
                // read.
                if (_product == null)
                {
                    var productName = Enum.GetName(typeof(TrsProducts), TrsProducts.VLM);
                    var products = GetProducts();
                    _product = products?.GetProductByName(productName);
                }

                return _product;
            }
        }

        protected IUser LoggedinUser
        {
            get
            {
                // A null service helper, login service or user each give null; otherwise the same
                // user object is returned with its ProductId overwritten.
                var loggedinUser = ServiceHelper?.LoginService?.User;
                if (loggedinUser == null) return null;

                loggedinUser.ProductId = VlmProduct.ID;
                return loggedinUser;
            }
        }

        public bool CheckCurrentPrivelege(AdminPrivileges adminPriv)
        {
            try
            {
                var user = LoggedinUser;

                // Any exception, including one from a null user, is logged and reported as false;
                // a result that is not a Privileges instance also gives false.
                var loggedinUsersPrivileges = user.GetCombinedPrivileges("DEFAULT", "", LoggedinUser.ProductId) as Privileges;
                if (loggedinUsersPrivileges == null) return false;

                return loggedinUsersPrivileges.GetPrivilege(adminPriv);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("CheckCurrentPrivelege threw exception.", ex);
                return false;
            }
        }

        #region IDisposable Members
        public virtual void Dispose()
        {
            // Helper and product objects already cached stay set; only later first-time
            // resolutions are blocked.
            GetProducts = null;
            GetServiceHelper = null;
        }
        #endregion
    }
}
