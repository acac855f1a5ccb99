/*
 * Builds the help links for the products this installation is licensed for.
 * GetHelpInformationByLicense checks each TrsProducts name against the admin license counts and
 * maps ISM to Administration. It adds Validation when LicenseBusiness reports a validation-product
 * license, then returns the matches in the order of a fixed module list. GetHelpFileUrl reads a
 * URL and title for each of those products from configuration and keeps only products where both
 * are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.API.Core.Models;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;

namespace VELTATIA.TRS.API.Core.Business
{
    public class HelpFile : IDisposable
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IConfiguration _configuration;
        public const string ADMIN = "Administration";
        private GARVANEX.License.Interface.ILicense _licenseService;
        [Dependency("ISM")]
        public Func<GARVANEX.License.Interface.ILicense> GetLicenseService { get; set; }
        
        [Dependency("ISM")]
        public Func<ICSCLicense> AdminLicense { get; set; }

        /// <summary>
        /// Resolves the license service once through the injected delegate and keeps it; stays null
        /// while the delegate is unset.
        /// </summary>
        protected GARVANEX.License.Interface.ILicense LicenseService
        {
            get
            {
                if ((_licenseService == null) && (GetLicenseService != null))
                {
                    _licenseService = GetLicenseService();
                }
                return _licenseService;
            }
        }
        
        [Dependency]
        public Func<LicenseBusiness> LicenseBusinessFunc { get; set; }

        public HelpFile(IConfiguration configuration)
        {
            _configuration = configuration;
        }


        public async Task<IList<(string Title, string Url, string Product)>> GetHelpFileUrl()
        {
           var products = await GetHelpInformationByLicense();
            IList<(string Title, string Url, string Product)> output = new List<(string Title, string Url, string Product)>();
            foreach (var item in products)
            {
                try
                {
                    // For product "RPS" this reads "HelpFile:RPS:Url" and "HelpFile:RPS:Title"; a
                    // missing key gives the empty-string default.
                    string url = _configuration.GetValue<string>($"HelpFile:{item}:Url", "");
                    string title = _configuration.GetValue<string>($"HelpFile:{item}:Title", "");
                    if (!(string.IsNullOrEmpty(title) || string.IsNullOrEmpty(url)))
                    {
                        output.Add((title, url, item));
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one product is logged and the loop moves on to the next.
                    Log.Error("GetHelpFileUrl throws exception", ex);
                }             
            }
            return await Task.FromResult(output);
        }

        private async Task<IList<string>> GetHelpInformationByLicense()
        {
            IList<string> licenses = new List<string>();
            // This list fixes both which names can be returned and their order; a licensed name
            // not listed here is dropped.
            IList<string> allModule = new List<string> {"eCTDXPress", "RPS", "VELVOVOPublisher", "Viewer", ADMIN, "Validation", "VLM"};    
            var names = Enum.GetNames(typeof(TrsProducts));
            foreach (var name in names)
            {
                try
                {
                    // A count above zero counts as licensed; a name whose lookup throws is logged
                    // at info level and skipped.
                    if (AdminLicense().LicenseInfo[name] > 0)
                    {
                        // ISM is renamed so it matches the Administration entry of the module
                        // list.
                        licenses.Add(name == "ISM" ? ADMIN : name);
                    }
                } catch(Exception)
                {
                    Log.Info("GetHelpInformationByLicense product can not get NumberOfLicense");
                }             
            }
            // The extra license check runs only when no product count already added Validation,
            // which also avoids a duplicate entry.
            if (!licenses.Contains("Validation") && LicenseBusinessFunc().HasLicenseOnValProduct())
            {
                licenses.Add("Validation");
            }
            // Output order follows the module list: licenses {VLM, Administration} yield
            // [Administration, VLM].
            return await Task.FromResult(allModule.Where(item => licenses.Contains(item)).ToList());
        }

        public void Dispose()
        {
        }
    }
}
