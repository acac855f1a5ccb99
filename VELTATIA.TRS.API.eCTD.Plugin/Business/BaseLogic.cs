#region using
using Unity;
using Unity;
using VELTATIA.TRS.API.Core;
using log4net;
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Job.Logic;
using System.Security.Authentication;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Win.IO;
using System.IO;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public abstract class BaseLogic : ApiBaseLogic
    {
        private IServiceHelper _serviceHelper;
        private IProducts _product;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper.Invoke();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        protected IProducts EctdProduct
        {
            get
            {
                if (_product == null)
                {
                    // The product is looked up by the enum's name, "eCTD", and cached once found.
                    var productName = Enum.GetName(typeof(TrsProducts), TrsProducts.eCTD);
                    _product = GetProducts.Invoke()?.GetProductByName(productName);
                }
                return _product;
            }
        }

        protected IUser LoggedinUser
        {
            get
            {
                // Returns null when the service helper, the login service or the user is missing.
                // Otherwise the user's ProductId is set to the eCTD product on every read.
                var user = ServiceHelper?.LoginService?.User;
                if (user == null)
                {
                    return null;
                }
                user.ProductId = EctdProduct.ID;
                return user;
            }
        }

        /// <summary>
        /// Resolved from the assembly of the runtime type, so a derived class in another assembly
        /// gets that assembly's folder.
        /// </summary>
        protected override string PluginConfigPath { get => Path.GetDirectoryName(GetType().Assembly.Location); }

        public override void Dispose()
        {
            GetProducts = null;
            GetServiceHelper = null;
        }
    }
}
