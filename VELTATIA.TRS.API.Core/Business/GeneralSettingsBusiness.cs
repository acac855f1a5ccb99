/*
 * Reads the custom sign-in logo and the re-branding data from the system registry, where each
 * value is stored as numbered string chunks that are joined back together in order.
 * LoadGeneralSettings first tries a cache entry keyed by the logo config name. Only on a miss does
 * it open or create the Common and Custom Logo keys, take the logo name and chunk count from the
 * info value, concatenate the chunks and cache the one-element list. GetReBrandingData reads its
 * chunks the same way but neither caches nor creates keys. Registry and cache access both come
 * from injected factory delegates.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Cache;

namespace VELTATIA.TRS.API.Core.Business
{
    public class GeneralSettingsBusiness
    {
        private const string CUSTOMSIGNINLOGO = "Custom Signin Logo";
        /// <summary>
        /// Separator inside the logo info value, which holds the name before it and the chunk count
        /// after it: "a.png:LogoName:3" yields name "a.png" and 3 chunks.
        /// </summary>
        private const string LOGONAME = ":LogoName:";
        private const string LOGOBINARY = "Logo Binary";
        private const string LOGOINFO = "Logo Info";
        private const string REBRANDINGDATA = "Re-Branding Data";
        private const string REBRANDINGDATABINARY = "Re-Branding Data Binary";
        protected readonly string ConfigName = "Custom Logo";

        [Dependency]
        public Func<RegistryFactory> GetRegistryFactory { get; set; }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        public Task<IList<GeneralSettingsModel>> LoadGeneralSettings()
        {
            IList<GeneralSettingsModel> models = new List<GeneralSettingsModel>();
            GeneralSettingsModel model = new GeneralSettingsModel();
            // The cache manager is scoped by this class's full name, and the stored entry is the
            // whole model list rather than single values.
            ICacheManager cacheManager = GetCacheFactory().GetCacheManager(string.Empty, typeof(GeneralSettingsBusiness).FullName);
            // A cached list is returned as is, so registry changes are not seen until that cache
            // entry is replaced.
            if (cacheManager.GetData(ConfigName) is IList<GeneralSettingsModel> cacheModels)
            {
                return Task.FromResult(cacheModels);
            }
            IRegistry reg = GetRegistryFactory().CreateRegistry("UserLogonFactoryKey");
            // Opening falls back to creating, so a first load on an empty registry writes the
            // Common and Custom Logo keys.
            IRegistryKey common = reg.System.OpenSubKey("Common") ?? reg.System.CreateSubKey("Common");
            IRegistryKey key = common.OpenSubKey(ConfigName) ?? common.CreateSubKey(ConfigName);

            var logoinfo = key.GetValue(LOGOINFO)?.ToString() ?? string.Empty;
            var len = 0;
            var LogoName = string.Empty;
            var LogoB64String = string.Empty;
            if (!string.IsNullOrEmpty(logoinfo))
            {
                // The info value must contain the separator and a number after it: without the
                // separator, index [1] throws, and a non-numeric count makes int.Parse throw.
                LogoName = logoinfo.Split(LOGONAME)[0];
                len = int.Parse(logoinfo.Split(LOGONAME)[1]);
            }
            // With no info value, len stays 0 and no chunk is read; a missing chunk contributes an
            // empty string rather than stopping the loop.
            for (int i = 0; i < len; ++i)
            {
                LogoB64String += key.GetValue(LOGOBINARY + i.ToString())?.ToString() ?? string.Empty;
            }

            // All three must hold, otherwise the empty model from the start of the method is kept.
            if (!string.IsNullOrEmpty(LogoB64String) && !string.IsNullOrEmpty(LogoName) && len > 0)
            {
                model = new GeneralSettingsModel
                {
                    SigninLogoName = LogoName,
                    StringValue = LogoB64String,
                    ValueName = CUSTOMSIGNINLOGO,
                    IsUpload = !string.IsNullOrEmpty(LogoB64String)
                };

            }

            // Set on both paths so the default model still carries the logo value name, with its
            // other fields left at their defaults.
            model.ValueName = CUSTOMSIGNINLOGO;

            models.Add(model);
            // The result is cached even when no logo was found.
            cacheManager.AddOrUpdate(ConfigName, models);
            return Task.FromResult(models);
        }

        /// <summary>
        /// The re-branding data saved under "Common/Re-Branding Data": its value of that name holds
        /// the chunk count, the chunks "Re-Branding Data Binary0" onward are joined in order. Nothing
        /// saved gives a model with an empty StringValue; the registry is not written.
        /// </summary>
        public GeneralSettingsModel GetReBrandingData()
        {
            var model = new GeneralSettingsModel { ValueName = REBRANDINGDATA, StringValue = string.Empty };
            IRegistryKey key = GetRegistryFactory().CreateRegistry("UserLogonFactoryKey").System.OpenSubKey("Common")?.OpenSubKey(REBRANDINGDATA);
            // TryParse fails on a null or non-numeric count, which returns the empty model; a
            // count of 0 or less skips the loop.
            if (key == null || !int.TryParse(key.GetValue(REBRANDINGDATA)?.ToString(), out int count))
            {
                return model;
            }
            for (int i = 0; i < count; ++i)
            {
                model.StringValue += key.GetValue(REBRANDINGDATABINARY + i.ToString())?.ToString() ?? string.Empty;
            }
            model.IsUpload = !string.IsNullOrEmpty(model.StringValue);
            return model;
        }
    }
}
