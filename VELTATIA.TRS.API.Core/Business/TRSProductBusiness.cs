/*
 * Builds a product list for each TrsProducts enum value from the TRSProduct configuration section
 * and returns it as a completed task. A failure partway through is logged, and the entries
 * gathered so far are returned.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;
using System.Reflection;

namespace VELTATIA.TRS.API.Core.Business
{
    public class TRSProductBusiness
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));
        private readonly IConfiguration _configuration;

        public TRSProductBusiness(IConfiguration configuration) 
        {
            _configuration = configuration;
        }

        public Task<IList<(string, string, string, string)>> GetTRSProduct()
        {
            IList<(string, string, string, string)> list = new List<(string, string, string, string)>();

            try
            {
                foreach (var product in (TrsProducts[])Enum.GetValues(typeof(TrsProducts)))
                {
                    string productName = product.ToString();
                    // Each value is read from TRSProduct:{enum name}:{setting}, and absent
                    // settings read as empty strings. The Name setting goes into hostName and the
                    // Hostname setting into baseUrl.
                    string hostName = _configuration.GetValue<string>(string.Format("TRSProduct:{0}:Name", productName), "");
                    string baseUrl = _configuration.GetValue<string>(string.Format("TRSProduct:{0}:Hostname", productName), "");
                    string homepageUrl = _configuration.GetValue<string>(string.Format("TRSProduct:{0}:Homepage", productName), "");
                    if (!string.IsNullOrEmpty(productName) && !string.IsNullOrEmpty(homepageUrl))
                    {
                        list.Add((productName, baseUrl.TrimEnd('/'), hostName, homepageUrl));
                    }
                }
            }
            catch (Exception ex) 
            {
                Log.Error("GetTRSProduct throws exception", ex);
            }

            return Task.FromResult(list);
        }
    }
}
