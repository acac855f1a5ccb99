using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;

namespace VELTATIA.TRS.Common.Configuration.AppSetting;

public class AppSetting
{
    /// <summary>
    ///     Static - Attribute
    ///     AppSettingSection.
    /// </summary>
    protected static NameValueCollection AppSettingSection { get; private set; } = new();


    /// <summary>
    ///     Public Static - Property
    ///     ConnectionString.
    /// </summary>
    public static string ConnectionString => AppSettingSection["ConnectionStrings:TRS50"];


    /// <summary>
    ///     IsConnectionStringEncrypted.
    /// </summary>
    public static bool IsConnectionStringEncrypted => bool.TryParse(AppSettingSection["ConnectionStrings:Encrypted"], out var isEncrypted) ? isEncrypted : false;


    /// <summary>
    ///     TrsDbCommandTimeout.
    /// </summary>
    public static int TrsDbCommandTimeout => !int.TryParse(AppSettingSection["ConnectionStrings:TrsDbCommandTimeout"], out var result) ? 60 : result;


    /// <summary>
    ///     LinkDBAccessPageSize.
    /// </summary>
    public static int LinkDBAccessPageSize => !int.TryParse(AppSettingSection["LinkDBAccess.PageSize"], out var result) ? 1000 : result;


    /// <summary>
    ///     CryptographyPublicKey.
    /// </summary>
    public static string CryptographyPublicKey => AppSettingSection["Cryptography:PublicKey"] ?? ConfigurationManager.AppSettings["CryptographyPublicKey"];


    /// <summary>
    ///     CryptographyIteration.
    /// </summary>
    public static int CryptographyIteration
    {
        get
        {
            // The "Cryptography:Iteration" key wins. The plain "CryptographyIteration" appSetting
            // is read only when the first key is absent. An empty string counts as present and is
            // not replaced.
            var stringCryptographyIteration = AppSettingSection["Cryptography:Iteration"] ?? ConfigurationManager.AppSettings["CryptographyIteration"];
            // A missing or non-numeric value falls back to 10000 iterations. Any parsed integer,
            // including zero or negative, is returned unchanged.
            return !int.TryParse(stringCryptographyIteration, out var result) ? 10000 : result;
        }
    }


    /// <summary>
    ///     CryptographyDBAlgorithm.
    /// </summary>
    public static string CryptographyDBAlgorithm => AppSettingSection["Cryptography:DBAlgorithm"] ?? ConfigurationManager.AppSettings["CryptographyDBAlgorithm"];


    /// <summary>
    ///     UsernameValidation.
    /// </summary>
    public static string UsernameValidation => AppSettingSection["Validation:UserName"];


    /// <summary>
    ///     EmailValidation.
    /// </summary>
    public static string EmailValidation => AppSettingSection["Validation:Email"];


    /// <summary>
    ///     Multitenancy mode enabled/disabled.
    /// </summary>
    public static bool MultiTenancyMode => bool.TryParse(AppSettingSection["MultiTenancy:Enabled"], out var multiTenancyMode) ? multiTenancyMode : false;


    /// <summary>
    ///     Multitenancy mode domain.
    /// </summary>
    public static string MultiTenancyDomain => AppSettingSection["MultiTenancy:Domain"];


    /// <summary>
    ///     MultiTenancy Saas Application Url.
    /// </summary>
    public static string SaasApplicationUrl => AppSettingSection["MultiTenancy:SaasApplicationUrl"];


    /// <summary>
    ///     MultiTenancy Support Prefix Domain.
    /// </summary>
    public static string SupportPrefixDomain => AppSettingSection["MultiTenancy:SupportPrefixDomain"];


    /// <summary>
    ///     Support User Name.
    /// </summary>
    public static string SupportUserName => AppSettingSection["MultiTenancy:SupportUserName"];


    /// <summary>
    ///     PreventSpecialUsername.
    /// </summary>
    public static string PreventSpecialUsername => "AgentAdmin";


    /// <summary>
    ///     SQLDbProviderCompareName.
    /// </summary>
    public static string SQLDbProviderCompareName => AppSettingSection["DbProviderCompareString:SQL"];


    /// <summary>
    ///     OracleDbProviderCompareName.
    /// </summary>
    public static string OracleDbProviderCompareName => AppSettingSection["DbProviderCompareString:Oracle"];


    public static string PostgreSQLDbProviderCompareName => AppSettingSection["DbProviderCompareString:PostgreSQL"];


    /// <summary>
    ///     LicenseISMConfigPath.
    /// </summary>
    public static string LicenseISMConfigPath => AppSettingSection["LicenseFile"];


    /// <summary>
    ///     LicenseXPConfigPath.
    /// </summary>
    public static string LicenseXPConfigPath => AppSettingSection["LicenseFile"];


    /// <summary>
    ///     LicenseRegionalConfigPath.
    /// </summary>
    public static string LicenseRegionalConfigPath => AppSettingSection["LicenseFile:Regional"];


    /// <summary>
    ///     LicenseViewerConfigPath.
    /// </summary>
    public static string LicenseViewerConfigPath => AppSettingSection["LicenseFile"];
    
    
    /// <summary>
    ///     LicenseRPSConfigPath.
    /// </summary>
    public static string LicenseRPSConfigPath => AppSettingSection["LicenseFile"];


    /// <summary>
    ///     SubSiteNameConfig.
    /// </summary>
    public static string SubSiteNameConfig => AppSettingSection["SubSiteName"];


    /// <summary>
    ///     DisabledStatusesConfig.
    /// </summary>
    public static long[] DisabledStatusesConfig
    {
        get
        {
            var ids = AppSettingSection["DisabledStatusSubmission"];
            // Splits on ';', drops blank and non-numeric entries, and keeps order and duplicates.
            // For example, "3;abc; ;7;3" gives [3, 7, 3]. A missing key gives an empty array,
            // never null.
            return ids?.Split(';')
                      .Where(s => !string.IsNullOrWhiteSpace(s))
                      .Select(s => (success: long.TryParse(s, out var v), value: v))
                      .Where(x => x.success)
                      .Select(x => x.value)
                      .ToArray() ?? Array.Empty<long>();
        }
    }

    public static object UserGroupAllowSetPrivilege => new { Action = "administrators" };

    /// <summary>
    ///     IPAddressBlockTime.
    /// </summary>
    public static int IPAddressBlockTime
    {
        get
        {
            // A missing or unparsable value becomes 15, and so does a negative one. Zero passes
            // through as a valid value.
            var blockTime = !int.TryParse(AppSettingSection["IPAddress:BlockedTime"], out var result) ? 15 : result;
            if (blockTime < 0)
                blockTime = 15;

            return blockTime;
        }
    }


    /// <summary>
    ///     IPAddressClickedRange.
    /// </summary>
    public static int IPAddressClickedRange
    {
        get
        {
            // The same rules apply as for the block time: the default is 15 and negatives are
            // replaced by 15, while zero is kept.
            var clickTime = !int.TryParse(AppSettingSection["IPAddress:ClickedRange"], out var result) ? 15 : result;

            if (clickTime < 0)
                clickTime = 15;

            return clickTime;
        }
    }


    /// <summary>
    ///     ApplicationProxyEnable.
    /// </summary>
    public static bool ApplicationProxyEnable
    {
        get
        {
            // The configuration read here comes straight from ConfigurationManager, not from the
            // merged section, so settings added through Initialize do not affect it. On a failed
            // parse TryParse leaves the result false, so anything but "true"/"false" disables the
            // proxy.
            bool.TryParse(ConfigurationManager.AppSettings["ApplicationProxyEnable"], out var result);
            return result;
        }
    }


    public AppSetting()
    {
        // Every instance merges appSettings into the shared static collection: keys not set yet
        // only, so settings given through Initialize keep their value and none reads back twice.
        if (ConfigurationManager.GetSection("appSettings") is NameValueCollection section)
            lock (AppSettingSection) foreach (string key in section) if (AppSettingSection[key] == null) AppSettingSection[key] = section[key];
    }


    /// <summary>
    ///     Initialize.
    /// </summary>
    /// <param name="appendNodes">Settings to append.</param>
    public void Initialize(NameValueCollection appendNodes)
    {
        // A null or empty collection leaves the current settings untouched.
        if (appendNodes == null || appendNodes.Count < 1)
            return;

        // A key given again (each host of one process initializes) replaces its value.
        lock (AppSettingSection) foreach (string key in appendNodes) AppSettingSection[key] = appendNodes[key];
    }


    /// <summary>
    ///     Public - Indexer
    ///     Provides read access.
    /// </summary>
    /// <value>The value.</value>
    /// <param name='key'> Key of value. </param>
    public string this[string key] => AppSettingSection?[key];


    /// <summary>
    ///     ContainsKey.
    /// </summary>
    /// <param name="key">Key of value.</param>
    /// <returns>ContainsKey result.</returns>
    public bool Contains(string key)
    {
        return AppSettingSection.AllKeys.Contains(key);
    }

    public static double SessionIdleTime
    {
        get
        {
            // Parsing uses the current culture, so a value like "0.5" may not parse under a
            // comma-decimal culture and then falls back to 20.
            var sessionIdleTime = !double.TryParse(AppSettingSection["Tokens:SessionIdleTime"], out var result) ? 20 : result;

            return sessionIdleTime;
        }
    }
}
