/*
 * Reads every recent-dossier entry under the current user's widget registry key, updates or adds
 * the entry for one publication, and writes the whole set back. OpenRecentDossiersKey opens or
 * creates that key. SaveRecentDossier deserializes each stored XML value, changes the in-memory
 * list, then clears the key and reserializes every entry before saving the registry. The three
 * injected delegates must be set before SaveRecentDossier runs.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models.RecentDossier
{
    /// <summary>
    /// Records an opened publication in the user's recent dossier list, the one the dashboard
    /// widget reads: the "User Logon" registry, user key, "Dossiers.Widget\recent-dossiers", one
    /// XML-serialized RecentDossier per value named "ProductId.Key". Publications are stored under
    /// the publishing product's id, so eCTD entries (product 0) are left as they are.
    /// </summary>
    public class RecentDossier : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string UserLogonFactoryKey = "User Logon";
        private const string DossierWidgetsKey = "Dossiers.Widget";
        private const string RecentDossierName = "recent-dossiers";

        [Dependency]
        public Func<RegistryFactory> GetRegistryFactory { get; set; }

        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        /// <summary>
        /// Reopening a publication only refreshes its date. A new one is added; when the
        /// publishing product already holds twice the widget limit, its oldest entry makes room.
        /// </summary>
        public async Task<bool> SaveRecentDossier(long publicationKey, int widgetMaximumRecords)
        {
            try
            {
                // Resolves the publishing product by the enum name of TrsProducts.Pub; an ID
                // outside the Int32 range throws and the method returns false.
                int productId = Convert.ToInt32(GetProducts().GetProductByName(Enum.GetName(typeof(TrsProducts), TrsProducts.Pub)).ID);
                var dossierSettings = OpenRecentDossiersKey(out IRegistry registry);
                var recentDossiers = new List<RecentDossiersModel>();
                var serializer = new XmlSerializer(typeof(RecentDossiersModel));
                foreach (var name in dossierSettings.GetValueNames())
                {
                    // Values that are null or empty are skipped rather than failing the whole
                    // read.
                    var xml = dossierSettings.GetValue(name)?.ToString();
                    if (!string.IsNullOrEmpty(xml))
                    {
                        using (TextReader reader = new StringReader(xml))
                        {
                            // Malformed XML throws here, so the method returns false before
                            // anything is rewritten or saved.
                            if (serializer.Deserialize(reader) is RecentDossiersModel model)
                            {
                                recentDossiers.Add(model);
                            }
                        }
                    }
                }

                var existing = recentDossiers.FirstOrDefault(d => d.ProductId == productId && d.ApplicationKey == publicationKey);
                if (existing != null)
                {
                    existing.RecentDate = DateTime.Now;
                }
                else
                {
                    var publications = recentDossiers.Where(d => d.ProductId == productId).OrderByDescending(d => d.RecentDate).ToList();
                    // Only entries of the publishing product count toward the limit. With a limit
                    // of 5 and 10 stored entries, the oldest is dropped and the new one is added,
                    // leaving 10. The Count > 0 check keeps Last() from running on an empty list
                    // when the limit is 0 or less.
                    if (publications.Count >= widgetMaximumRecords * 2 && publications.Count > 0)
                    {
                        recentDossiers.Remove(publications.Last());
                    }

                    // A publication key above int.MaxValue throws here and the method returns false.
                    recentDossiers.Add(new RecentDossiersModel { ProductId = productId, ApplicationKey = Convert.ToInt32(publicationKey), RecentDate = DateTime.Now });
                }

                // Entries of every product are cleared and rewritten from the list, with each
                // value name rebuilt from ProductId and ApplicationKey.
                dossierSettings.DeleteAllValues();
                foreach (var dossier in recentDossiers)
                {
                    using (var writer = new StringWriter())
                    {
                        serializer.Serialize(writer, dossier);
                        dossierSettings.SetValue($"{dossier.ProductId}.{dossier.ApplicationKey}", writer.ToString());
                    }
                }

                // None of the changes are kept until this call.
                registry.Save();

                // All the work above is synchronous, and the result is only wrapped in a completed
                // task.
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("SaveRecentDossier thrown error", ex);
            }

            return await Task.FromResult(false);
        }

        private IRegistryKey OpenRecentDossiersKey(out IRegistry registry)
        {
            var user = ServiceHelper().LoginService.User.Name;
            registry = GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);
            // Each level is opened with writable set to false and created only when it is missing.
            var userKey = registry.Users.OpenSubKey(user, false) ?? registry.Users.CreateSubKey(user);
            var widgetSettings = userKey.OpenSubKey(DossierWidgetsKey, false) ?? userKey.CreateSubKey(DossierWidgetsKey);
            return widgetSettings.OpenSubKey(RecentDossierName, false) ?? widgetSettings.CreateSubKey(RecentDossierName);
        }

        public void Dispose()
        {
            // After Dispose, SaveRecentDossier hits a null delegate inside OpenRecentDossiersKey,
            // which is caught and logged, so the method returns false.
            GetRegistryFactory = null;
            ServiceHelper = null;
        }
    }
}
