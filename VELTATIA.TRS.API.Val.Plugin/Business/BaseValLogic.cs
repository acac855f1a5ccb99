using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.IO;
using System;

namespace VELTATIA.TRS.API.Val.Plugin.Business
{
    /// <summary>
    /// Base for plugin business logic. Unity property injection supplies the factories, and the
    /// values they produce are cached lazily in fields.
    /// </summary>
    public abstract class BaseValLogic : ApiBaseLogic
    {
        #region Properties
        private IServiceHelper _serviceHelper;
        private IProducts _product;

        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// IServiceHelper
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                // The factory is called at most once per instance while it returns non-null. If
                // the factory is absent, the property returns null.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [global::Unity.Dependency]
        public Func<IProducts> GetProducts { get; set; }

        /// <summary>
        /// Validation Product
        /// </summary>
        protected IProducts ValidationProduct
        {
            get
            {
                // The product lookup is cached once found. A null result is not cached, so the
                // lookup is tried again on the next access.
                if (_product == null)
                {
                    string productName = Enum.GetName(typeof(TrsProducts), TrsProducts.TradeSecret);
                    // If GetProducts was never injected, or was cleared by Dispose, this line
                    // throws instead of returning null.
                    _product = GetProducts()?.GetProductByName(productName.ToString());
                }
                return _product;
            }
        }

        /// <summary>
        /// Gets the Requested user information.
        /// </summary>
        /// <value>
        /// The Requested user information.
        /// </value>
        protected IUser LoggedinUser
        {
            get
            {
                // Returns null when there is no helper, login service or user.
                IUser loggedInUser = ServiceHelper?.LoginService?.User;
                if (loggedInUser == null)
                    return null;
                // This writes the product id into the shared user object on every read. It throws
                // if the product cannot be found.
                loggedInUser.ProductId = ValidationProduct.ID;
                return loggedInUser;
            }
        }

        protected override string PluginConfigPath => Path.GetDirectoryName(this.GetType().Assembly.Location);

        #endregion


        #region Dispose

        /// <summary>
        /// Only the factories are cleared. Cached service helper and product stay in place, so
        /// properties already read keep working after disposal.
        /// </summary>
        public override void Dispose()
        {
            GetProducts = null;
            GetServiceHelper = null;
        }

        #endregion
    }
}
