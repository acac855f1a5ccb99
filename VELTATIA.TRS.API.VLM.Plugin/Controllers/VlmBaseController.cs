using System;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;

using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.VLM.Plugin.Attributes;
using VELTATIA.TRS.API.VLM.Plugin.Resources;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    /// <summary>
    /// A base controller class for the VLM plugin controllers.
    /// It provides the configuration, the localized resources and the plugin dependencies.
    /// </summary>
    [VlmAuthorization]
    public abstract class VlmBaseController : BaseController
    {
        #region Attributes

        private IStringLocalizer _vmlLocalizer;

        /// <summary>
        /// Represents a string localizer instance that provides localized resource for plugin projects.
        /// </summary>
        protected IStringLocalizer VmlLocalizer
        {
            get
            {
                if (_vmlLocalizer == null)
                {
                    // The localizer is created on first use and cached for the lifetime of this
                    // controller instance.
                    _vmlLocalizer = LocalizerFactory().Create(typeof(VmlPluginResource));
                }

                return _vmlLocalizer;
            }
        }

        /// <summary>
        /// Represents a value provider for retrieving configuration settings defined on the appsettings.json file
        /// of the root project.
        /// </summary>
        protected Func<IConfiguration> GetConfiguration;

        /// <summary>
        /// The configuration path of the plugin assembly within this project.
        /// </summary>
        protected override string PluginConfigPath =>
            Path.GetDirectoryName(GetType().Assembly.Location);

        /// <summary>
        /// An <seealso cref="T:VlmPluginPackage"/> object consisting of the dependencies of its containers from within a registered plugin assembly.
        /// </summary>
        protected IPluginPackage PluginPackage { get; }

        /// <summary>
        /// An empty key means not loaded yet, so a configured empty key is read again on every
        /// access.
        /// </summary>
        private string pdfTronLicenseKey = string.Empty;

        /// <summary>
        /// A property that can be accessed within or inside this project containing information about
        /// the PDFTron license key defined within the appsettings.json file of the root project.
        /// </summary>
        protected string PDFTronLicenseKey
        {
            get
            {
                if (string.IsNullOrEmpty(pdfTronLicenseKey))
                {
                    // The key is read from configuration on every cache miss. The Encrypted flag
                    // defaults to false when absent.
                    pdfTronLicenseKey = GetConfiguration().GetValue<string>("PDFTron:LicenseKey:PDFNetSDK");
                    if (GetConfiguration().GetValue<bool>("PDFTron:Encrypted") && !string.IsNullOrEmpty(pdfTronLicenseKey))
                    {
                        // Triple DES decryption is applied only to a non-empty key when the
                        // Encrypted flag is set, and the decrypted value replaces the cached key.
                        IEncodeString encodeString = CryptographyProvider.InitializeFactories()
                                                    .ExecuteCreation(CryptographyAlgorithm.tripleDES, pdfTronLicenseKey, true);
                        pdfTronLicenseKey = encodeString.DecryptValue;
                    }
                }

                return pdfTronLicenseKey;
            }
        }
        #endregion


        /// <summary>
        /// This create an instance for <seealso cref="VlmBaseController"/>
        /// </summary>
        /// <param name="httpContextAccessor"></param>
        /// <param name="configuration"></param>
        public VlmBaseController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : base(httpContextAccessor)
        {
            GetConfiguration = () => configuration;
            // The plugin package comes from the request's service provider. The cast gives null if
            // it is not registered as VlmPluginPackage.
            PluginPackage = httpContextAccessor.HttpContext.RequestServices.GetService(typeof(VlmPluginPackage)) as VlmPluginPackage;
        }
    }
}
