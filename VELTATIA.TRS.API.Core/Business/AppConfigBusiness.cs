/*
 * Reads application settings for the API. It turns the custom wildcard setting into a map from
 * wildcard character to regex fragment, returns a fixed, ordered list of multitenancy settings,
 * and reads raw keys. It also caches the database connection string, decrypting it first when the
 * settings mark it as encrypted, and searches that string to choose the database provider.
 */
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;
using System.Collections;
using System.Configuration;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.Core.Business
{
    public class AppConfigBusiness
    {

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string connectionString;

        /// <summary>
        /// Parses entries such as %:(.)* from the comma-separated setting. The first malformed
        /// entry stops parsing, and the entries added before it are kept. An entry is malformed if
        /// it has more than one colon, no colon, a key longer than one character, or a key already
        /// added. The defaults for * and ? are added afterwards, and only if they are missing. For
        /// example, the setting %:(.)* yields three entries: %, * and ?.
        /// </summary>
        public object InitializeWildcards()
        {
            string message = string.Empty;

            string customWildCards = ConfigurationManager.AppSettings["CustomWildCards"];
            Hashtable wildCardOperators = new Hashtable();

            if (!StringHelper.IsNullOrEmpty(customWildCards))
            {
                foreach (string words in customWildCards.Split(','))
                {
                    try
                    {
                        string[] operatorOne = words.Split(':');
                        if (operatorOne.Length > 2 || operatorOne[0].Length > 1) throw new Exception();
                        wildCardOperators.Add(operatorOne[0], operatorOne[1]);
                    }
                    catch (Exception e)
                    {
                        message = "There was an error processing wildcards for searching.";
                        Log.Error(message, e);
                        break;
                    }
                }
            }
            if (!wildCardOperators.ContainsKey("*"))
                wildCardOperators.Add("*", "(.)+");
            if (!wildCardOperators.ContainsKey("?"))
                wildCardOperators.Add("?", "(.)");
            return wildCardOperators;
        }

        /// <summary>
        /// The list has no keys, so its nine values are told apart only by position, and reordering
        /// or inserting changes what each index means. The work is synchronous, and Task.FromResult
        /// only wraps the finished list.
        /// </summary>
        public async Task<ArrayList> GetConfigMultitenancy()
        {
            try
            {
                ArrayList arrlst = new ArrayList();
                arrlst.Add(AppSetting.MultiTenancyMode);
                arrlst.Add(AppSetting.MultiTenancyDomain);
                arrlst.Add(AppSetting.SaasApplicationUrl);
                arrlst.Add(AppSetting.EmailValidation);
                arrlst.Add(AppSetting.SupportPrefixDomain);
                arrlst.Add(AppSetting.SupportUserName);
                arrlst.Add(AppSetting.PreventSpecialUsername);
                arrlst.Add(AppSetting.ApplicationProxyEnable);
                arrlst.Add(AppSetting.UserGroupAllowSetPrivilege);

                return await Task.FromResult(arrlst);
            }
            catch (Exception e)
            {
                Log.Error("GetConfigMultitenancy", e);
                throw;
            }
        }

        /// <summary>
        /// Returns null when the key is absent from appSettings.
        /// </summary>
        public string GetConfig(string configKey)
        {
            return ConfigurationManager.AppSettings[configKey];
        }

        /// <summary>
        /// The value is computed on first use and cached, but an empty result is computed again on
        /// each call. When the stored string is encrypted, it is decrypted with Rijndael, and every
        /// run of two backslashes in the result becomes a single backslash.
        /// </summary>
        protected string ConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(connectionString))
                {
                    if (AppSetting.IsConnectionStringEncrypted)
                    {
                        IEncodeString encodeString = CryptographyProvider.InitializeFactories().ExecuteCreation(CryptographyAlgorithm.Rijndael, AppSetting.ConnectionString);
                        connectionString = encodeString.DecryptValue.Replace("\\\\", "\\");
                    }
                    else
                    {
                        connectionString = AppSetting.ConnectionString;
                    }
                }

                return connectionString;
            }
        }


        /// <summary>
        /// Tests for the Oracle name first, then SQL Server, then PostgreSQL, so the first match
        /// wins. The Oracle and SQL Server tests only count a match after position 0, while the
        /// PostgreSQL test also counts a match at the very start. If nothing matches, the result is
        /// UNKNOWN.
        /// </summary>
        public DbProvider GetDbProvider()
        {
            if (ConnectionString.IndexOf(AppSetting.OracleDbProviderCompareName) > 0)
            {
                return DbProvider.Oracle;
            }
            else if (ConnectionString.IndexOf(AppSetting.SQLDbProviderCompareName) > 0)
            {
                return DbProvider.SqlServer;
            }
            else if (ConnectionString.IndexOf(AppSetting.PostgreSQLDbProviderCompareName) >= 0)
            {
                return DbProvider.PostgreSQL;
            }
            else
            {
                return DbProvider.UNKNOWN;
            }
        }
    }
}
