/*
 * Builds licence reports for a multi-product installation, checks per-user seat and privilege
 * rules, and sends licence-expiry notifications, all from licence, product, user and notification
 * services injected through Unity. GetLicenseInformtionCurrent collects a "Maximum" row from the
 * admin licence and a "Current" row from per-product usage, then GetColumns picks the visible
 * columns and LicenseInformationModel folds some products into descriptions.
 * HasExceedNumberOfLicense hands out seats newest logon first to decide whether one user still
 * fits. CheckLicenseNotification builds a reminder plan for each host, stores it through
 * NotificationMessageBusiness, and sends at most one reminder per run. The cached ValidProducts
 * list and the viewer licence factory, which GetValidProducts may clear, are state shared by
 * several methods.
 */
using GARVANEX.License.Interface;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Job.Logic.Clustering;
using VELTATIA.TRS.Unity.Container;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Configuration;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Unity;
using Unity;
using Unity.Injection;
using Unity.Resolution;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// Most collaborators are public properties filled by Unity property injection, many as Func
    /// factories, so each call such as AdminLicenseFunc() goes back to the container; whether
    /// repeated calls share one instance depends on the registrations. The constructor sets only
    /// the configuration, the DMS repository factory and the notification service, so the injected
    /// properties must be filled before any other member is used.
    /// </summary>
    public class LicenseBusiness : IDisposable
    {
        /// <summary>
        /// The logger is named after the declaring type; failures caught in this class are logged
        /// here instead of being thrown.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<NoticationService> _noticationService { get; set; }

        /// <summary>
        /// Admin licence factory under the ISM registration name. Its LicenseInfo maps a product
        /// name to a licensed count and serves as the "maximum" side of every count check; it also
        /// supplies active-user lists and privilege data sets.
        /// </summary>
        [Dependency(nameof(TrsProducts.ISM))]
        public Func<ICSCLicense> AdminLicenseFunc { get; set; }


        /// <summary>
        /// Viewer-registered licence factory. GetValidProducts sets this property to null when
        /// reading the viewer licence fails, and GetEnableProducts and HasLicenseOnValProduct then
        /// behave as if no viewer licence exists.
        /// </summary>
        [Dependency(nameof(TrsProducts.Viewer))]
        public Func<ICSCLicense> ViewerGARVANEXLicenseFunc { get; set; }

        /// <summary>
        /// Product catalogue factory; GetProductsList and GetProductByName supply the product names
        /// and IDs that the licence lookups need.
        /// </summary>
        [Dependency]
        public Func<IProducts> GetProductsService { get; set; }

        /// <summary>
        /// ISM licence object; CheckInstallModule reads its NumberOfLicense feature options.
        /// Dispose sets it to null.
        /// </summary>
        [Dependency(nameof(TrsProducts.ISM))]
        public ILicense License { get; set; }

        /// <summary>
        /// The ILicenseService factories below are resolved by product name; CheckLicenseProduct
        /// picks one of them by name to read that product's ILicense for expiry checks.
        /// </summary>
        [Dependency(nameof(TrsProducts.Viewer))]
        public Func<ILicenseService> ViewerLicense { get; set; }

        [Dependency(nameof(TrsProducts.eCTDXPress))]
        public Func<ILicenseService> ECTDLicense { get; set; }

        [Dependency(nameof(TrsProducts.Regional))]
        public Func<ILicenseService> RegionalLicense { get; set; }

        [Dependency(nameof(TrsProducts.RPS))]
        public Func<ILicenseService> RPSLicense { get; set; }

        /// <summary>
        /// Feature-level ISM licence service, separate from the ICSCLicense factory
        /// AdminLicenseFunc even though both use the ISM name; HasFeature, HasFeatureDemo,
        /// FeatureSupported and CheckEnabledLicenseForFeature are all read through it.
        /// </summary>
        [Dependency(nameof(TrsProducts.ISM))]
        public Func<ILicenseService> AdminLicense { get; set; }

        /// <summary>
        /// Localizer factory; product titles and description keys come from
        /// "TrsProduct.Name.{product}" entries, and notification texts come from the "Msg.License"
        /// entries.
        /// </summary>
        [Dependency]
        public Func<IStringLocalizer<CommonResource>> GetLocalizer { get; set; }

        /// <summary>
        /// Cluster manager factory; its current agent server count is reported as JobQueue usage
        /// instead of a user count.
        /// </summary>
        [Dependency]
        public Func<ClusterManager> ClusterManager { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private TrsUser VelvovoUser
        {
            get
            {
                return GetTrsUserService.Value;
            }
        }

        private UserGroup UserGroup
        {
            get
            {
                return GetTrsGroupService.Value;
            }
        }

        /// <summary>
        /// DMS metadata repository factory, set by the constructor and used by CheckValidDriver to
        /// read the list of known drivers.
        /// </summary>
        [Dependency]
        public Func<IDmsMetaRepository> DmsMetaRepositoryFactory { get; set; }

        /// <summary>
        /// Configuration source for the help-file link and the ApiPlugins settings used to locate
        /// plugin assemblies.
        /// </summary>
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Filled on first use and kept for the life of this instance.
        /// </summary>
        protected List<string> ValidProducts
        {
            get
            {
                // Because the list is computed only when the field is still null, licence changes
                // made after the first read are not seen by this instance.
                if (_validProducts == null)
                {
                    _validProducts = GetValidProducts();
                }
                return _validProducts;
            }
        }

        /// <summary>
        /// Resolved under the RPS registration name, the same name RPSLicense uses.
        /// </summary>
        [Dependency(nameof(TrsProducts.RPS))]
        public Func<ILicenseService> ECTD4License { get; set; }

        /// <summary>
        /// Format used for every date this class stores or shows, such as plan entries and expiry
        /// dates: two-digit month, two-digit day, four-digit year.
        /// </summary>
        private const string dateFormat = "MM/dd/yyyy";

        /// <summary>
        /// Invariant culture, so a plan date written with dateFormat parses back with the same
        /// format whatever the thread culture is.
        /// </summary>
        private CultureInfo provider = CultureInfo.InvariantCulture;

        /// <summary>
        /// The notification service is wrapped in a lambda, so every later call of
        /// _notificationMessageService returns this same instance.
        /// </summary>
        public LicenseBusiness(IConfiguration configuration, NotificationMessageBusiness notificationMessageService, Func<IDmsMetaRepository> dmsMetaRepositoryFactory)
        {
            _configuration = configuration;
            DmsMetaRepositoryFactory = dmsMetaRepositoryFactory;
            _notificationMessageService = (() => notificationMessageService);
        }

        #region Getting Infomation

        [Dependency]
        public Lazy<TrsUser> GetTrsUserService { get; set; }

        [Dependency]
        public Lazy<UserGroup> GetTrsGroupService { get; set; }

        [Dependency]
        public Lazy<ILoginService> LoginService { get; set; }

        /// <summary>
        /// Hands back the admin licence's product-to-count map as is, without the zeroing that
        /// ValidateNumberLicenseCount applies.
        /// </summary>
        public IDictionary<string, int> GetLicenseInformtion()
        {
            return AdminLicenseFunc().LicenseInfo;
        }

        /// <summary>
        /// Backing field for ValidProducts; null until the first read.
        /// </summary>
        private List<string> _validProducts;

        /// <summary>
        /// Another ISM-registered ICSCLicense factory. GetLicenseInformtionCurrent casts its result
        /// to a concrete licence type to read the total licence count, and GetPrivilegesByProduct
        /// passes it to the active-user checks.
        /// </summary>
        [Dependency(nameof(TrsProducts.ISM))]
        public Func<ICSCLicense> GetGARVANEXLicense { get; set; }

        /// <summary>
        /// Repository factory whose GetLicense data set lists the users of a product for
        /// GetActiveUserList.
        /// </summary>
        [Dependency]
        public Func<IDBUserGroupRepository> GetDBUserGroupRepository { get; set; }

        /// <summary>
        /// Set once in the constructor; CheckLicenseNotification calls it to get the service that
        /// stores the reminder state and sends the messages.
        /// </summary>
        private Func<NotificationMessageBusiness> _notificationMessageService;

        /// <summary>
        /// Get license information
        /// </summary>
        /// <returns></returns>
        public LicenseInformationModel GetLicenseInformtionCurrent()
        {
            // Product name to licensed count. The ISM and Global writes below go into the
            // dictionary the factory returned, not into a copy.
            var maximumLincenseInfor = AdminLicenseFunc().LicenseInfo;
            // The as cast yields null when the factory returns any other ICSCLicense type, and the
            // call then throws before any result is built.
            var licenseCount = (GetGARVANEXLicense() as GARVANEXLicense).GetTotalNumberOfLicenses();
            // ISM and Global both show the total licence count from the admin licence rather than
            // their own entries.
            maximumLincenseInfor["ISM"] = licenseCount;
            maximumLincenseInfor["Global"] = licenseCount;
            // The "Maximum" row must come first: LicenseInformationModel reads
            // licenseItems.FirstOrDefault() to decide which products to fold.
            // ValidateNumberLicenseCount sets every product missing from ValidProducts to 0 in
            // this row.
            var licenseItems = new List<LicenseInformationItemModel>
            {
                new LicenseInformationItemModel("Maximum", ValidateNumberLicenseCount(maximumLincenseInfor))
            };
            // licenseInfor collects used counts for the "Current" row; descriptionLincenseInfos
            // maps a formatted product name to the text shown under its column.
            var licenseInfor = new Dictionary<string, int>();
            var descriptionLincenseInfos = new Dictionary<string, string>();
            // Every catalogue product is loaded; the filter below drops those the admin licence
            // does not grant.
            var products = GetProductsService().GetProductsList().Cast<IProducts>().ToList();

            // Running total of used seats; ISM usage is not added to it.
            int sumNumberUsedLincense = 0;
            // Keeps only products that have a key in the admin licence with a positive count; the
            // Any over Keys adds nothing beyond that test.
            var validProducts = products.Where(product => maximumLincenseInfor.Keys.Any(max => maximumLincenseInfor.ContainsKey(product.Name) && maximumLincenseInfor[product.Name] > 0)).ToList();

            foreach (IProducts product in validProducts)
            {
                if (product.Name == "JobQueue")
                {
                    // Counts running agent servers, not users, so the JobQueue figure is a server
                    // count.
                    var numberOfUsed = ClusterManager().GetCurrentAgentServer();
                    licenseInfor.Add(product.Name, numberOfUsed);
                    sumNumberUsedLincense += numberOfUsed;
                }
                else if (product.Name == "Validation")
                {
                    // Validation usage is the number of active ISM users holding the Validate
                    // privilege, not users of a Validation product record.
                    var numberOfUsed = NumberOfLicenseValidation();
                    licenseInfor.Add(product.Name, numberOfUsed);
                    sumNumberUsedLincense += numberOfUsed;
                }
                else if (product.Name == "ISM")
                {
                    // ISM usage is reported in the row but left out of the running total.
                    var numberOfUsed = NumberOfLicense(product);
                    licenseInfor.Add("ISM", numberOfUsed);
                }
                else
                {
                    // Every other product counts active users for its product ID through the admin
                    // licence.
                    var numberOfUsed = NumberOfLicense(product);
                    licenseInfor.Add(product.Name, numberOfUsed);
                    sumNumberUsedLincense += numberOfUsed;
                }
                // Each valid product gets a description entry; Dictionary.Add throws if two
                // products format to the same key.
                AddDescriptionInformation(descriptionLincenseInfos, product);
            }

            // SSO is counted only when the feature is present and supported and the licence allows
            // more than zero SSO users.
            if (AdminLicense().HasFeature("SSO", "NumberOfLicense"))
            {
                // FeatureSupported returning null means the licence names the feature without
                // supporting it, so no SSO usage is shown.
                if (AdminLicense().License.FeatureSupported("SSO", "NumberOfLicense") != null)
                {
                    if (maximumLincenseInfor.ContainsKey("SSO") && maximumLincenseInfor["SSO"] > 0)
                    {
                        // SSO usage is the number of active SSO users reported by the admin
                        // licence.
                        var numberOfUsed = AdminLicenseFunc().GetActiveSsoUsers().Count;
                        licenseInfor.Add("SSO", numberOfUsed);
                        sumNumberUsedLincense += numberOfUsed;

                        if (AdminLicense().HasFeatureDemo("SSO", "NumberOfLicense"))
                        {
                            // The key "sso" matches the lowercase keys that FormatProductName
                            // produces; a demo licence adds its remaining-days text here.
                            descriptionLincenseInfos.Add("SSO".ToLower(), GetAdditionalInformation("SSO", "NumberOfLicense", AdminLicense));
                        }
                    }
                }
            }
            // Products that are not in ValidProducts are shown as 0 in both the maximum and
            // current rows.
            licenseItems.Add(new LicenseInformationItemModel("Current", ValidateNumberLicenseCount(licenseInfor)));

            // The About-box part of the result (DMS support list, licence holder, licence type and
            // key) is built separately and attached unchanged.
            var productLicenseInformtion = GetProductLicenseInformtion();
            // Columns come only from validProducts, while both rows keep every admin licence key;
            // LicenseInformationModel then removes the folded columns.
            return LicenseInformationModel(GetColumns(validProducts), licenseItems, productLicenseInformtion, descriptionLincenseInfos);
        }

        /// <summary>
        /// Gives out licence seats product by product to active users, newest last logon first,
        /// then returns false only if userName belongs to a product whose seats all went to other
        /// users. Returns true for a user who is in no licensed product.
        /// </summary>
        public bool HasExceedNumberOfLicense(string userName)
        {
            var maximumLincenseInfor = AdminLicenseFunc().LicenseInfo;
            // Same filter as GetLicenseInformtionCurrent: only products with a positive admin
            // licence count are considered.
            var products = GetProductsService().GetProductsList().Cast<IProducts>().ToList().Where(product => maximumLincenseInfor.Keys.Any(max => maximumLincenseInfor.ContainsKey(product.Name) && maximumLincenseInfor[product.Name] > 0)).ToList();
            // Per product: user name to last-logon text. This is the pool that seats are handed
            // out from.
            var activeUserAllLicense = new Dictionary<string, Dictionary<string, string>>();
            // Per product: the users who received a seat in the pass below.
            var userModelInValidProduct = new Dictionary<string, List<StatusUserWithPrivilege>>();
            var allAcitveUser = new List<StatusUserWithPrivilege>();
            // Per product: how many seats have been handed out so far.
            var productNameWithTotalUser = new Dictionary<string, int>();

            // JobQueue and ISM are left out of the seat count here; Validation users come from ISM
            // privileges instead of a product user list.
            foreach (IProducts product in products)
            {
                if (product.Name == "JobQueue")
                {
                    continue;
                }
                else if (product.Name == "Validation")
                {
                    // Returns null only when no ISM product exists; the empty replacement keeps
                    // the Validation entry so later lookups find the key.
                    var listValidationUser = CheckActiveValUserExceedLicense();
                    if (listValidationUser == null)
                    {
                        listValidationUser = new Dictionary<string, string>();
                    }
                    // CheckActiveValUserExceedLicense builds a Dictionary, so the as cast keeps
                    // the object rather than yielding null.
                    activeUserAllLicense.Add(product.Name, listValidationUser as Dictionary<string, string>);
                }
                else if (product.Name == "ISM")
                {
                    continue;
                }
                else
                {
                    // GetActiveUserList also builds a Dictionary, so the cast matches; its keys
                    // are the user names the seat pass compares against.
                    activeUserAllLicense.Add(product.Name, GetActiveUserList(product.ID) as Dictionary<string, string>);
                }
            }
            foreach (var product in activeUserAllLicense)
            {
                foreach (var user in activeUserAllLicense[product.Key])
                {
                    // This test compares a StatusUserWithPrivilege with a string, so it does not
                    // stop duplicates; the GroupBy below keeps one entry per user name.
                    if (!allAcitveUser.Any(activeUser => activeUser.Equals(user.Key)))
                    {
                        allAcitveUser.Add(new StatusUserWithPrivilege()
                        {
                            UserName = user.Key,
                            LastLogonDateString = user.Value,
                            Valid = true
                        });
                    }
                }
            }

            // Users with no parseable last logon date have no LastLogonDate and are dropped, so
            // they never take a seat.
            var distintActiveUserByName = allAcitveUser.Where(u => u.LastLogonDate.HasValue).GroupBy(u => u.UserName).Select(g => g.OrderByDescending(u => u.LastLogonDate).First()).OrderByDescending(u => u.LastLogonDate).ToList();

            // Users are processed newest logon first, so earlier users win seats. Example: product
            // A allows 2 and users X, Y and Z (newest to oldest) are all in A: X and Y get seats
            // and Z gets none.
            foreach (var user in distintActiveUserByName)
            {
                // The products whose user lists contain this user, matched with exact case.
                var validProductContainUser = activeUserAllLicense.Where(product => product.Value.Any(activeUser => activeUser.Key.Equals(user.UserName))).ToList();

                bool isExceedLicenseProduct = false;
                // A user is given seats only if none of their products is already full; one full
                // product keeps the user out of all of them.
                foreach (var product in validProductContainUser)
                {
                    // A product with no key yet has handed out zero seats, so it cannot be full.
                    if (productNameWithTotalUser.ContainsKey(product.Key))
                    {
                        // Each key here passed the positive-count filter on the admin licence, so
                        // the lookup in maximumLincenseInfor finds it.
                        if (productNameWithTotalUser[product.Key] >= maximumLincenseInfor[product.Key])
                        {
                            isExceedLicenseProduct = true;
                        }
                    }
                }

                if (!isExceedLicenseProduct)
                {
                    foreach (var product in validProductContainUser)
                    {
                        // The first seat for a product creates its counter and its holder list.
                        if (!productNameWithTotalUser.ContainsKey(product.Key))
                        {
                            productNameWithTotalUser.Add(product.Key, 0);
                        }
                        productNameWithTotalUser[product.Key] += 1;
                        if (!userModelInValidProduct.ContainsKey(product.Key))
                        {
                            var listUserInProduct = new List<StatusUserWithPrivilege>();
                            listUserInProduct.Add(user);
                            userModelInValidProduct.Add(product.Key, listUserInProduct);
                        }
                        else
                        {
                            userModelInValidProduct[product.Key].Add(user);
                        }
                    }
                }
            }

            // Only products that list userName are checked. Example: product A allows 1 seat and
            // X, who logged on more recently, took it; asking for Y finds Y not among the holders
            // and the count 1 at the limit, so the answer is false.
            foreach (var item in activeUserAllLicense.Where(product => product.Value.Any(activeUser => activeUser.Key.Equals(userName))).ToList())
            {
                if (userModelInValidProduct.ContainsKey(item.Key))
                {
                    // userName is matched case-insensitively against seat holders but with exact
                    // case when finding the user's products.
                    if (!userModelInValidProduct[item.Key].Any(user => user.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase)) && userModelInValidProduct[item.Key].Count >= maximumLincenseInfor[item.Key])
                    {
                        return false;
                    }
                }
            }
            // Also reached when the user is in no product, or when every product that lists them
            // still has room or already holds them.
            return true;
        }

        /// <summary>
        /// When eCTDXPress is licensed, VLM and Validation usage is folded into the eCTDXPress
        /// description and their columns are removed; with only Publisher licensed, VLM is folded
        /// into the Publisher description. VLM's column is removed in every case.
        /// </summary>
        private LicenseInformationModel LicenseInformationModel(List<LicenseInformationColumnModel> licenseInformationColumnModels, List<LicenseInformationItemModel> licenseItems, AboutUsInformationModel licenseInfo, Dictionary<string, string> descriptionLincenseInfos)
        {
            // VLM is always folded; its usage moves into a description and its column is removed
            // at the end.
            var productMoved = new List<string>()
            {
                nameof(TrsProducts.VLM)
            };
            // Reads the first item, the "Maximum" row, which is always present.
            bool ectdxpress = licenseItems.FirstOrDefault().Ectdxpress > 0;
            bool publisher = licenseItems.FirstOrDefault().Publisher > 0;
            // The text is built up across all folded products and written into one description
            // entry.
            string description = string.Empty;
            int usedLicenses = 0;
            int totalLicenses = 0;
            // Admin licence counts, used as the denominator in each "used/total" text.
            var total = AdminLicenseFunc().LicenseInfo;
            var products = GetProductsService().GetProductsList().Cast<IProducts>().ToList();

            if (ectdxpress)
            {
                // With eCTDXPress licensed, Validation is folded as well, which also removes its
                // column.
                productMoved.Add(nameof(TrsProducts.Validation));

                products.Where(x => productMoved.Contains(x.Name)).ToList().ForEach(productItem =>
                {
                    // A product is described only if it is valid for this instance and has a
                    // positive admin count.
                    if (ValidProducts.Contains(productItem.Name) && total.ContainsKey(productItem.Name) && total[productItem.Name] > 0)
                    {
                        // Validation usage comes from the ISM Validate privilege count and VLM
                        // usage from active users; for example 3 of 10 gives "VLM: 3/10 used
                        // <br/>".
                        usedLicenses = productItem.Name == nameof(TrsProducts.Validation) ? NumberOfLicenseValidation() : NumberOfLicense(productItem);
                        totalLicenses = total[productItem.Name];
                        description += $"{productItem.Name}: {usedLicenses}/{totalLicenses} used <br/>";
                    }
                    return;
                });
                // The indexer assignment replaces the entry AddDescriptionInformation may have
                // made for eCTDXPress instead of throwing on a duplicate key.
                descriptionLincenseInfos[FormatProductName(products.Find(x => x.Name == nameof(TrsProducts.eCTDXPress)))] = description;
            }
            else if (!ectdxpress && publisher)
            {
                products.Where(x => productMoved.Contains(x.Name)).ToList().ForEach(productItem =>
                {
                    if (ValidProducts.Contains(productItem.Name))
                    {
                        usedLicenses = NumberOfLicense(productItem);
                        // This branch does not test that total has the key; a product that is
                        // valid only through the viewer licence would make this lookup throw.
                        totalLicenses = total[productItem.Name];
                        description += $"{productItem.Name}: {usedLicenses}/{totalLicenses} used <br/>";
                    }
                    return;
                });
                // Writes the folded text into the Publisher entry, replacing any earlier text
                // there.
                descriptionLincenseInfos[FormatProductName(products.Find(x => x.Name == nameof(TrsProducts.VELVOVOPublisher)))] = description;
            }

            // A column is dropped when its Title equals a folded product's name string;
            // AdditionalInformation carries the text changed above.
            return new LicenseInformationModel
            {
                Columns = licenseInformationColumnModels.Where(productItem => !productMoved.Contains(productItem.Title)).ToList(),
                LicenseInformation = licenseInfo,
                LicenseItems = licenseItems,
                AdditionalInformation = descriptionLincenseInfos
            };
        }

        public AboutUsInformationModel GetProductLicenseInformtion()
        {
            var licenseInformation = new AboutUsInformationModel();
            bool isGetLicenseInfo = false;
            
            try
            {
                // Tests the factory property, not the object it returns.
                if (AdminLicense != null)
                {
                    var licenseInfo = AdminLicense().License;
                    if (licenseInfo != null)
                    {
                        // Every DMS feature below is looked up under this one module name.
                        var dmsAgent = "DMS Agent";
                        var featureEnable = "FirstDoc";
                        var featureEnableSharePoint = "SharePoint";
                        var featureEnableFP = "FirstPoint";
                        var isSupportDctm = AdminLicense().HasFeature(dmsAgent, "Documentum");
                        var isSupportFD = AdminLicense().HasFeature(dmsAgent, featureEnable);
                        var isEnableSharePoint = AdminLicense().HasFeature(dmsAgent, featureEnableSharePoint);
                        var isEnableFP = AdminLicense().HasFeature(dmsAgent, featureEnableFP);
                        var isSupportOpentext = AdminLicense().HasFeature(dmsAgent, "OpenText");
                        var isSupportTortenexVault = AdminLicense().HasFeature(dmsAgent, "TortenexVault");
                        var isSupportAmazonS3 = AdminLicense().HasFeature(dmsAgent, "AmazonS3");
                        var isSupportCara = AdminLicense().HasFeature(dmsAgent, "Cara");
                        var isSupportFileSystem = AdminLicense().HasFeature(dmsAgent, "File System");
                        // Enablement check for a DMS feature, always called with true as the third
                        // argument.
                        Func<string, string, bool> supportProduct = (module, feature) => AdminLicense().CheckEnabledLicenseForFeature(module, feature, true);
                        //Demo mode
                        Func<string, string, bool> GetDemo = (module, feature) => AdminLicense().HasFeatureDemo(module, feature);

                        // File System is always the first DMS entry: taken from the licence when
                        // the feature exists, otherwise added as supported with no description.
                        if (isSupportFileSystem)
                        {
                            var fileSystem = AdminLicense().License.FeatureSupported(dmsAgent, "File System");
                            if (fileSystem != null)
                            {
                                licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                                {
                                    DMSName = fileSystem.Name,
                                    Supported = supportProduct(dmsAgent, "File System"),
                                    Description = GetDemo(dmsAgent, "File System") ? GetAdditionalInformation(dmsAgent, "File System", AdminLicense) : string.Empty
                                });
                            }
                        }
                        else
                        {
                            // File System is listed as supported even when the licence has no File
                            // System feature.
                            licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                            {
                                DMSName = "File System",
                                Supported = true
                            });
                        }

                        // Each block below follows the same pattern: HasFeature gates it,
                        // FeatureSupported supplies the displayed name and drops the entry when
                        // null, and demo text is added only in demo mode. Entries appear in the
                        // order of these blocks.
                        if (isSupportDctm)
                        {
                            var dctm = AdminLicense().License.FeatureSupported(dmsAgent, "Documentum");
                            if (dctm != null)
                            {
                                licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                                {
                                    DMSName = dctm.Name,
                                    Supported = supportProduct(dmsAgent, "Documentum"),
                                    Description = GetDemo(dmsAgent, "Documentum") ? GetAdditionalInformation(dmsAgent, "Documentum", AdminLicense) : string.Empty
                                });
                            }
                        }

                        if (isSupportFD)
                        {
                            var fd = AdminLicense().License.FeatureSupported(dmsAgent, featureEnable);
                            if (fd != null)
                            {
                                licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                                {
                                    DMSName = fd.Name,
                                    Supported = supportProduct(dmsAgent, featureEnable),
                                    Description = GetDemo(dmsAgent, featureEnable) ? GetAdditionalInformation(dmsAgent, featureEnable, AdminLicense) : string.Empty
                                });
                            }
                        }

                        if (isEnableSharePoint)
                        {
                            var eSharePoint = AdminLicense().License.FeatureSupported(dmsAgent, featureEnableSharePoint);
                            if (eSharePoint != null)
                            {
                                licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                                {
                                    DMSName = eSharePoint.Name,
                                    Supported = supportProduct(dmsAgent, featureEnableSharePoint),
                                    Description = GetDemo(dmsAgent, featureEnableSharePoint) ? GetAdditionalInformation(dmsAgent, featureEnableSharePoint, AdminLicense) : string.Empty
                                });
                            }
                        }

                        if (isEnableFP)
                        {
                            var efp = AdminLicense().License.FeatureSupported(dmsAgent, featureEnableFP);
                            if (efp != null)
                            {
                                licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                                {
                                    DMSName = efp.Name,
                                    Supported = supportProduct(dmsAgent, featureEnableFP),
                                    Description = GetDemo(dmsAgent, featureEnableFP) ? GetAdditionalInformation(dmsAgent, featureEnableFP, AdminLicense) : string.Empty
                                });
                            }
                        }

                        if (isSupportOpentext)
                        {
                            var eOpentext = AdminLicense().License.FeatureSupported(dmsAgent, "OpenText");
                            if (eOpentext != null)
                            {
                                licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                                {
                                    DMSName = eOpentext.Name,
                                    Supported = supportProduct(dmsAgent, "OpenText"),
                                    Description = GetDemo(dmsAgent, "OpenText") ? GetAdditionalInformation(dmsAgent, "OpenText", AdminLicense) : string.Empty
                                });
                            }
                        }

                        if (isSupportTortenexVault)
                        {
                            var eTortenexVault = AdminLicense().License.FeatureSupported(dmsAgent, "TortenexVault");
                            if (eTortenexVault != null)
                            {
                                licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                                {
                                    DMSName = eTortenexVault.Name,
                                    Supported = supportProduct(dmsAgent, "TortenexVault"),
                                    Description = GetDemo(dmsAgent, "TortenexVault") ? GetAdditionalInformation(dmsAgent, "TortenexVault", AdminLicense) : string.Empty
                                });
                            }
                        }

                        if (isSupportAmazonS3)
                        {
                            var eAmazonS3 = AdminLicense().License.FeatureSupported(dmsAgent, "AmazonS3");
                            if (eAmazonS3 != null)
                            {
                                licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                                {
                                    DMSName = eAmazonS3.Name,
                                    Supported = supportProduct(dmsAgent, "AmazonS3"),
                                    Description = GetDemo(dmsAgent, "AmazonS3") ? GetAdditionalInformation(dmsAgent, "AmazonS3", AdminLicense) : string.Empty
                                });
                            }
                        }

                        if (isSupportCara)
                        {
                            var eCara = AdminLicense().License.FeatureSupported(dmsAgent, "Cara");
                            if (eCara != null)
                            {
                                licenseInformation.DMSSupport.Add(new LicenseDMSSupportModel()
                                {
                                    DMSName = eCara.Name,
                                    Supported = supportProduct(dmsAgent, "Cara"),
                                    Description = GetDemo(dmsAgent, "Cara") ? GetAdditionalInformation(dmsAgent, "Cara", AdminLicense) : string.Empty
                                });
                            }
                        }

                        // These fields are set only after all DMS entries were added, so an
                        // exception in any DMS block leaves them unset while the entries already
                        // added stay.
                        licenseInformation.LicenseTo = licenseInfo.RegisteredTo;
                        licenseInformation.Lease = licenseInfo.LicenseType;
                        // Builds the "Subscription - N months" text from the licence's start and
                        // end dates.
                        licenseInformation.LicenseType = GetLicenseType(licenseInfo);
                        licenseInformation.LicenseKeys.Add(licenseInfo.SerialNumber);
                        // Marks that the licence was read without error; the administration
                        // version line below depends on it.
                        isGetLicenseInfo = true;
                    }
                }
            }
            catch
            {
                Log.Info("There is no license for admin on About Box");
            }
            var fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            licenseInformation.ProductName = "VELTATIA Total Regulatory Solutions";
            licenseInformation.CopyRight = fileInfo.LegalCopyright;
            // The help link falls back to "" when the setting is missing; string.Format with no
            // arguments returns the key unchanged.
            licenseInformation.ThridPartyLink = _configuration.GetValue<string>(string.Format("HelpFile:OpenSourceThirdParty:Url"), "");
            // This read is outside the try, so a failure of the admin licence factory here reaches
            // the caller.
            var licenseInfor = AdminLicenseFunc().LicenseInfo;

            // The administration line needs both a successful licence read and a positive ISM
            // count.
            if (isGetLicenseInfo && licenseInfor.ContainsKey("ISM") && licenseInfor["ISM"] > 0)
            {
                licenseInformation.ProductVersions.Add($"TRS Administration {fileInfo.ProductName}");
            }

            return licenseInformation;
        }

        /// <summary>
        /// Version lines are added only for plugin assemblies whose licensed product has a positive
        /// count; Reports is always listed, and Validation passes when the admin or the viewer
        /// licence grants it.
        /// </summary>
        public AboutUsInformationModel GetAboutUsLicenseInformtion()
        {
            // Same licence header as GetProductLicenseInformtion but without DMS entries; version
            // lines come from plugin assemblies on disk instead.
            var licenseInformation = new AboutUsInformationModel();

            bool isGetLicenseInfo = false;
            try
            {
                if (AdminLicense != null)
                {
                    var licenseInfo = AdminLicense().License;
                    if (licenseInfo != null)
                    {
                        var field = licenseInfo.GetType().GetField("LicenseDocument");

                        // Header fields are set only when the admin licence object could be read;
                        // otherwise they stay at their defaults.
                        licenseInformation.LicenseKeys.Add(licenseInfo.SerialNumber);
                        licenseInformation.LicenseTo = licenseInfo.RegisteredTo;
                        licenseInformation.Lease = licenseInfo.LicenseType;
                        isGetLicenseInfo = true;
                    }
                }
            }
            catch
            {
                // Licence read failures here are only logged, and the plugin scan below still
                // runs.
                Log.Info("There is no license for admin on About Box");
            }
            var fileInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            licenseInformation.ProductName = "VELTATIA Total Regulatory Solutions";
            licenseInformation.CopyRight = fileInfo.LegalCopyright;
            licenseInformation.ThridPartyLink = _configuration.GetValue<string>(string.Format("HelpFile:OpenSourceThirdParty:Url"), "");
            var licenseInfor = AdminLicenseFunc().LicenseInfo;
            // The four ApiPlugins settings tell the locator where to look and which folders and
            // DLL names to load; each falls back to "".
            var baseApi = _configuration.GetValue<string>(string.Format("ApiPlugins:PluginPath"), "");
            var dirNamePattern = _configuration.GetValue<string>(string.Format("ApiPlugins:DirPattern"), "");
            var nestedDir = _configuration.GetValue<string>(string.Format("ApiPlugins:NestedDir"), "");
            var dllPattern = _configuration.GetValue<string>(string.Format("ApiPlugins:DllPattern"), "");
            var apiLocator = new APILocator();
            // Each loaded plugin assembly may add lines below depending on its name and the
            // licensed counts.
            var assemblies = apiLocator.LoadAPIPlugins(baseApi, dirNamePattern, nestedDir, dllPattern);

            foreach (var assembly in assemblies)
            {
                // Plugins are recognised by substrings of the assembly name, so one assembly whose
                // name matches several patterns adds several lines.
                var moduleName = assembly.GetName().Name;
                var fileVersionAttribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute));
                var productVersionAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
                var metadataAttributes = assembly.GetCustomAttributes<AssemblyMetadataAttribute>();
                // Uses the file version, falling back to the product attribute; a plugin with
                // neither leaves version null and the Split below throws.
                var version = !string.IsNullOrEmpty(fileVersionAttribute?.Version) ? fileVersionAttribute.Version : productVersionAttribute?.Product;
                var rcVersion = metadataAttributes.FirstOrDefault(metadata => metadata.Key.Equals("BuildNumber", StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
                // Only a four-part version is reformatted; any other shape is used as it stands
                // with no RC suffix.
                var arrVersion = version.Split('.');
                if (arrVersion.Length == 4)
                {
                    // The third and fourth version parts decide how many parts are kept.
                    int.TryParse(arrVersion[2], out var major);
                    int.TryParse(arrVersion[3], out var minor);
                    if (major > 0 && minor > 0 || (major == 0 && minor > 0))
                    {
                        version = string.Format("{0} RC{1}", String.Join('.', arrVersion.Take(4)), rcVersion);
                    }
                    else if (major > 0 && minor == 0)
                    {
                        version = string.Format("{0} RC{1}", String.Join('.', arrVersion.Take(3)), rcVersion);
                    }
                    else if (major == 0 && minor > 0)
                    {
                        version = string.Format("{0} RC{1}", String.Join('.', arrVersion.Take(4)), rcVersion);
                    }
                    else
                    {
                        version = string.Format("{0} RC{1}", String.Join('.', arrVersion.Take(2)), rcVersion);
                    }
                }

                // The single & still evaluates both sides; the result is the same as &&.
                if (moduleName.Contains("Admin.Plugin") & isGetLicenseInfo && licenseInfor.ContainsKey("ISM") && licenseInfor["ISM"] > 0)
                {
                    licenseInformation.ProductVersions.Add($"TRS Administration {version}");
                }
                if (moduleName.Contains("eCTD.Plugin") && licenseInfor.ContainsKey("eCTDXPress") && licenseInfor["eCTDXPress"] > 0)
                {
                    licenseInformation.ProductVersions.Add($"TRS eCTDXPress {version}");
                }
                if (moduleName.Contains("NeeS.Plugin") && licenseInfor.ContainsKey("VELVOVOPublisher") && licenseInfor["VELVOVOPublisher"] > 0)
                {
                    licenseInformation.ProductVersions.Add($"TRS Publisher {version}");
                }
                // The Reports line is added whenever its plugin is present, with no licence check.
                if (moduleName.Contains("Report.Plugin"))
                {
                    licenseInformation.ProductVersions.Add($"TRS Reports {version}");
                }
                // Validation counts as licensed through the admin Validation entry or through
                // Viewer plus the viewer ViewerValidation entry.
                if (moduleName.Contains("Val.Plugin") && HasLicenseOnValProduct())
                {
                    licenseInformation.ProductVersions.Add($"TRS Submission Validation {version}");
                }
                if (moduleName.Contains("VLM.Plugin") && licenseInfor.ContainsKey("VLM") && licenseInfor["VLM"] > 0)
                {
                    licenseInformation.ProductVersions.Add($"TRS Virtual Link Manager {version}");
                }
                if (moduleName.Contains("Viewer.Plugin") && licenseInfor.ContainsKey("Viewer") && licenseInfor["Viewer"] > 0)
                {
                    licenseInformation.ProductVersions.Add($"TRS Viewer {version}");
                }
                if (moduleName.Contains("RPS.Plugin") && licenseInfor.ContainsKey("RPS") && licenseInfor["RPS"] > 0)
                {
                    // The RPS plugin is shown under the eCTD4 label.
                    licenseInformation.ProductVersions.Add($"TRS eCTD4 {version}");
                }
            }
            return licenseInformation;
        }

        /// <summary>
        /// Pads with trailing zeros or truncates to exactly four characters: "12" becomes "1200"
        /// and "123456" becomes "1234".
        /// </summary>
        private string AdjustString(string input)
        {
            // A null input throws on Length.
            int currentLength = input.Length;

            if (currentLength < 4)
            {
                int zerosNeeded = 4 - currentLength;
                // PadRight to total width 4 appends the needed '0' characters on the right.
                input = input.PadRight(currentLength + zerosNeeded, '0');
            }
            else if (currentLength > 4)
            {
                input = input.Substring(0, 4);
            }

            return input;
        }

        /// <summary>
        /// Global is never a column; ISM always gets a column with a lowercase key; other products
        /// need a NumberOfLicense option in the ISM licence.
        /// </summary>
        private List<LicenseInformationColumnModel> GetColumns(List<IProducts> products)
        {
            // Global is removed before any column is built.
            products = products.Where(a => a.Name != "Global").ToList();
            var licenseInformation = new List<LicenseInformationColumnModel>();
            // One variable is reused; every added column is a new instance.
            var column = new LicenseInformationColumnModel();
            foreach (var item in products)
            {
                // ISM's column uses the lowercase key "ism" plus a localized title, matching the
                // lowercase key style of the description map.
                if (item.Name == TrsProducts.ISM.ToString())
                {
                    column = new LicenseInformationColumnModel(TrsProducts.ISM.ToString().ToLower(), GetLocalizer()[$"TrsProduct.Name.{TrsProducts.ISM}"]);
                    licenseInformation.Add(column);
                    continue;
                }
                // Other products get a column only when the ISM licence has a NumberOfLicense
                // option for them that converts to an integer.
                if (CheckInstallModule(item.Name))
                {
                    // These columns carry only the localized title, which is what
                    // LicenseInformationModel compares when removing folded columns.
                    column = new LicenseInformationColumnModel(GetLocalizer()[$"TrsProduct.Name.{item.Name}"]);
                    licenseInformation.Add(column);
                }
            }

            // The SSO column is added last, only when the admin licence grants SSO a positive
            // count.
            var licenseInfo = AdminLicenseFunc().LicenseInfo;
            if (licenseInfo.ContainsKey("SSO") && licenseInfo["SSO"] > 0)
            {
                licenseInformation.Add(new LicenseInformationColumnModel(GetLocalizer()[$"TrsProduct.Name.{TrsProducts.SSO.ToString()}"]));
            }
            if (licenseInfo.ContainsKey(TrsProducts.eCTDXPress.ToString()) && licenseInfo[TrsProducts.eCTDXPress.ToString()] > 0)
            {
                // When eCTDXPress is licensed, the Validation column is removed by its localized
                // title.
                licenseInformation = licenseInformation.Where(x => !x.Title.Equals(GetLocalizer()[$"TrsProduct.Name.{TrsProducts.Validation.ToString()}"])).ToList();
            }
            return licenseInformation;
        }

        /// <summary>
        /// Check module install
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        private bool CheckInstallModule(string module)
        {
            try
            {
                // A null feature or an Option that does not convert throws and gives false; a null
                // Option string converts to 0 and gives true.
                var s = Convert.ToInt32(License.FeatureSupported(module, "NumberOfLicense").Option);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public int NumberOfLicense(IProducts product)
        {
            // Counts the active users the admin licence returns for this product ID.
            var activeUsers = AdminLicenseFunc().GetActiveUserList(product.ID);
            var numberOfLicensed = activeUsers.Count;
            return numberOfLicensed;
        }

        /// <summary>
        /// Returns non-deleted, enabled, non-system users of type User, keyed by user name with the
        /// last logon text or "" when null. A repeated user name in the result set makes Add throw.
        /// </summary>
        public IDictionary<string, string> GetActiveUserList(long productKey)
        {
            var activeUserNames = new Dictionary<string, string>();
            // Reads the first table of the product's licence data set; each row describes one user
            // with its deletion, status, type, system and last-logon columns.
            var ds = GetDBUserGroupRepository().GetLicense(productKey, true);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                var isDeleted = Convert.ToBoolean(dr["isdeleted"]);
                var status = Convert.ToInt32(dr["status"]);
                var type = Convert.ToInt32(dr["type"]);
                var isSystem = Convert.ToBoolean(dr["issystem"]);
                // A user counts only when not deleted, with the Disabled status bit clear, of type
                // User, and not a system account. A DBNull in any of these columns makes Convert
                // throw and ends the call.
                if (!isDeleted && (status & (int)UserGroupStatus.Disabled) <= 0 && type == (int)TrsUserType.User && !isSystem)
                {
                    // A null last logon is stored as "", which HasExceedNumberOfLicense then
                    // treats as having no logon date.
                    activeUserNames.Add(dr["username"].ToString(), dr["lastlogondate"] == DBNull.Value ? "" : dr["lastlogondate"].ToString());
                }
            }

            return activeUserNames;
        }

        /// <summary>
        /// Returns null when no ISM product exists; otherwise ISM users with the Validate
        /// privilege, filtered the same way as GetActiveUserList. Only the first row for each user
        /// name is checked.
        /// </summary>
        public IDictionary<string, string> CheckActiveValUserExceedLicense()
        {
            var activeUserNames = new Dictionary<string, string>();
            // Validation users are ISM users, so without an ISM product there is nothing to check.
            var ismProduct = GetProductsService().GetProductByName(TrsProducts.ISM.ToString());
            if (ismProduct == null)
            {
                return null;
            }
            // The data set can hold several rows for one user; the ContainsKey test below lets
            // only the first row decide.
            var ds = AdminLicenseFunc().GetUserPrivilegesByProductKey(ismProduct.ID);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                var username = dr["username"].ToString();

                if (!activeUserNames.ContainsKey(username))
                {
                    var isDeleted = Convert.ToBoolean(dr["isdeleted"]);
                    // Same user filter as GetActiveUserList, plus the Validate bit in the row's
                    // privilege mask.
                    if (!isDeleted && (Convert.ToInt32(dr["status"]) & (int)UserGroupStatus.Disabled) <= 0 && Convert.ToInt32(dr["type"]) == (int)TrsUserType.User && !Convert.ToBoolean(dr["issystem"]) && GetPrivilege(Convert.ToInt64(dr["privilege"]), (long)AdminPrivileges.Validate))
                    {
                        try
                        {
                            // An Add failure is logged and skipped, so one bad row does not lose
                            // the users already collected.
                            activeUserNames.Add(dr["username"].ToString(), dr["lastlogondate"] == DBNull.Value ? "" : dr["lastlogondate"].ToString());
                        }
                        catch (Exception ex)
                        {
                            Log.Error("CheckActiveValUserExceedLicense", ex);
                        }
                    }
                }
            }
            return activeUserNames;
        }

        /// <summary>
        /// Returns true when any bit of privilegeKey is set in privilege; zero means no privilege.
        /// </summary>
        private bool GetPrivilege(long privilege, long privilegeKey)
        {
            if (privilege == 0)
                return false;

            // Example: privilege 6 (bits 2 and 4) with key 4 gives 4 > 0, so true; with key 1 it
            // gives 0, so false.
            return (privilege & privilegeKey) > 0;
        }

        /// <summary>
        /// Get number of used license for validation
        /// </summary>
        /// <returns></returns>
        public int NumberOfLicenseValidation()
        {
            // Returns 0 when no ISM product exists; otherwise counts active ISM users who hold the
            // Validate privilege.
            var ismProduct = GetProductsService().GetProductByName(TrsProducts.ISM.ToString());
            var numberOfLicensed = 0;
            if (ismProduct != null)
            {
                numberOfLicensed += AdminLicenseFunc().GetActiveUserByPrivilege((long)AdminPrivileges.Validate, ismProduct.ID).Count;
            }
            return numberOfLicensed;
        }

        /// <summary>
        /// Get number of used license for viewer by privilege
        /// </summary>
        /// <returns></returns>
        private int GetNumberOfUsedLicenseViewerByProduct(AdminPrivileges privilege)
        {
            // Returns 0 when there is no Viewer product.
            var viewerProduct = GetProductsService().GetProductByName(TrsProducts.Viewer.ToString());
            if (viewerProduct == null)
            {
                return 0;
            }
            var ds = AdminLicenseFunc().GetUserPrivilegesByProductKey(viewerProduct.ID);
            // The privilege data set is filtered by the given privilege bits, and the number of
            // matching users is returned.
            var listUser = AdminLicenseFunc().DataSetUserPrivilegesHandle((long)privilege, ds);
            return listUser.Count;
        }

        /// <summary>
        /// Products with a positive count in the admin licence or the viewer licence, plus Report
        /// always. Validation is added when the viewer licence grants both Viewer and
        /// ViewerValidation.
        /// </summary>
        public List<string> GetValidProducts()
        {
            var licenseInfor = new List<string>();
            // Only entries with a count above 0 are kept; a zero entry means the product is not
            // licensed.
            var dic = AdminLicenseFunc().LicenseInfo;
            foreach (var item in dic)
            {
                if (item.Value > 0)
                {
                    licenseInfor.Add(item.Key);
                }
            }
            // Report is added unconditionally, so it can appear twice when the admin licence also
            // grants it; callers only use Contains.
            licenseInfor.Add(nameof(TrsProducts.Report));
            if (ViewerGARVANEXLicenseFunc != null)
            {
                try
                {
                    // The ?. also covers a factory that returns null, leaving no viewer entries.
                    dic = ViewerGARVANEXLicenseFunc()?.LicenseInfo;
                    if (dic != null && dic.Count > 0)
                    {
                        foreach (var item in dic)
                        {
                            var isUseLicense = false;
                            try
                            {
                                isUseLicense = item.Value > 0;
                            }
                            catch (Exception ex)
                            {
                                isUseLicense = false;
                                Log.Error("Get license for product " + item.Key + " failed", ex);
                            }
                            // isUseLicense can only be false here if the comparison threw, which
                            // turns an int comparison failure into a skipped product.
                            if (item.Value > 0 && isUseLicense)
                            {
                                licenseInfor.Add(item.Key);
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure reading the viewer licence clears the factory, so later viewer
                    // checks in this instance are treated as having no viewer licence.
                    ViewerGARVANEXLicenseFunc = null;
                }
            }

            // Validation becomes valid through the viewer licence only when both Viewer and
            // ViewerValidation are present, and it is not added twice.
            if (!licenseInfor.Contains(nameof(TrsProducts.Validation)) && licenseInfor.Contains(nameof(TrsProducts.Viewer)) && licenseInfor.Contains(nameof(TrsProducts.ViewerValidation)))
            {
                licenseInfor.Add(nameof(TrsProducts.Validation));
            }
            return licenseInfor;
        }

        /// <summary>
        /// Return list product enable
        /// </summary>
        /// <param name="validProducts"></param>
        private List<string> GetEnableProducts(List<string> validProducts)
        {
            // Every licence check below uses the NumberOfLicense feature.
            var feature = "NumberOfLicense";
            // These four products pass without any licence feature check.
            var productEnable = new List<string>() { TrsProducts.ISM.ToString(), TrsProducts.Global.ToString(), TrsProducts.Report.ToString(), TrsProducts.Validation.ToString() };
            var licenseInfo = AdminLicenseFunc().LicenseInfo;

            return validProducts.Where(product =>
            {
                try
                {
                    if (productEnable.Contains(product))
                    {
                        return true;
                    }

                    // ViewerValidation and ViewerVLM are checked against the Validation and VLM
                    // features of the viewer licence, and fail when the viewer factory has been
                    // cleared.
                    if (product == TrsProducts.ViewerValidation.ToString())
                    {
                        if (ViewerGARVANEXLicenseFunc == null)
                            return false;
                        return ViewerLicense().HasFeature(TrsProducts.Validation.ToString(), feature) && Convert.ToBoolean(ViewerLicense().CheckSupportFeature(TrsProducts.Validation.ToString(), feature));
                    }

                    if (product == TrsProducts.ViewerVLM.ToString())
                    {
                        if (ViewerGARVANEXLicenseFunc == null)
                            return false;
                        return ViewerLicense().HasFeature(TrsProducts.VLM.ToString(), feature) && Convert.ToBoolean(ViewerLicense().CheckSupportFeature(TrsProducts.VLM.ToString(), feature));
                    }

                    // Every other product needs the feature present in the admin licence and its
                    // support value converting to true.
                    return AdminLicense().HasFeature(product, feature) && Convert.ToBoolean(AdminLicense().CheckSupportFeature(product, feature));
                }
                catch (Exception ex)
                {
                    // Any exception during one product's check drops only that product.
                    Log.Error("GetEnableProducts", ex);
                    return false;
                }
            }).ToList();
        }

        /// <summary>
        /// Every product must give a distinct key or MergeDictionary throws on the duplicate; a
        /// product lookup that fails contributes nothing.
        /// </summary>
        public IDictionary<string, bool> CheckPrivilegesForAllProduct(string username)
        {
            // Each product contributes one key; the user name is only logged, and every check uses
            // the user from LoginService.
            var reviewPrivilege = GetPrivilegesByProduct(TrsProducts.eCTDXPress.ToString(), username);
            var publisherPrivilege = GetPrivilegesByProduct(TrsProducts.VELVOVOPublisher.ToString(), username);
            var ismPrivilege = GetPrivilegesByProduct(TrsProducts.ISM.ToString(), username);
            var vlmPrivilege = GetPrivilegesByProduct(TrsProducts.VLM.ToString(), username);
            // Validation is judged by privileges across several products instead of by one
            // product's active-user check.
            var validationPrivilege = CheckPrivilegesForValidationProduct(TrsProducts.Validation.ToString());
            var viewnerPrivilege = GetPrivilegesByProduct(TrsProducts.Viewer.ToString(), username);
            // The nested calls add each dictionary into the next outer one, so the viewer
            // dictionary ends up holding all six results; an empty result from a failed lookup
            // adds no key.
            return MergeDictionary(viewnerPrivilege, MergeDictionary(validationPrivilege, MergeDictionary(vlmPrivilege, MergeDictionary(ismPrivilege, MergeDictionary(publisherPrivilege, reviewPrivilege)))));
        }

        /// <summary>
        /// Adds dic1 into dic and returns dic itself; a duplicate key throws.
        /// </summary>
        public IDictionary<string, bool> MergeDictionary(IDictionary<string, bool> dic, IDictionary<string, bool> dic1)
        {
            foreach (var item in dic1)
            {
                dic.Add(item.Key, item.Value);
            }
            return dic;
        }

        /// <summary>
        /// An unknown product name or an empty user name is only logged. Later, a null product
        /// lookup throws before the try block and reaches the caller.
        /// </summary>
        public IDictionary<string, bool> GetPrivilegesByProduct(string product, string username)
        {
            try
            {
                // The parsed value is discarded; an unknown name is only logged and the lookup
                // still runs.
                _ = (TrsProducts)Enum.Parse(typeof(TrsProducts), product);
            }
            catch
            {
                Log.Error("Invalid Product:" + product);
            }
            try
            {
                // An empty user name is logged through a thrown and caught exception; a null user
                // name passes silently.
                if (username == "")
                    throw new Exception();
            }
            catch
            {
                Log.Error("Get User Or Group Privileges is Null");
            }

            // Looked up by the product string as given; a null result makes the ID read throw
            // outside the try.
            var products = GetProductsService().GetProductByName(product);
            long productId = products.ID;
            try
            {
                var VELVOVOLicense = GetGARVANEXLicense();
                // The checks use the currently logged-in user, not the username argument.
                var user = LoginService.Value.User;
                bool isValid = false;
                // ISM and VLM are checked by group membership; other products by active-user
                // status.
                if (products.Name == TrsProducts.ISM.ToString() || products.Name == TrsProducts.VLM.ToString())
                {
                    isValid = CheckPrivilegesForAdmin(productId, user, VELVOVOLicense);
                }
                else
                {
                    isValid = CheckPrivileges(productId, user, VELVOVOLicense);
                }
                // The result is keyed by the product string the caller passed.
                return new Dictionary<string, bool>() { { product, isValid } };
            }
            catch (Exception ex)
            {
                Log.Error("GetPrivilegesByProduct", ex);
                return new Dictionary<string, bool>();
            }
        }

        private bool CheckPrivileges(long productId, IUser user, ICSCLicense VELVOVOLicense)
        {
            bool isValid = false;
            try
            {
                // Active-user check for the product, with true as the third argument; any
                // exception gives false.
                isValid = VELVOVOLicense.IsActiveUser(productId, user.ID, true);
            }
            catch (Exception e)
            {
                Log.Error("CheckPrivileges throws exception", e);
            }

            return isValid;
        }

        private bool CheckPrivilegesForAdmin(long productId, IUser user, ICSCLicense VELVOVOLicense)
        {
            bool isValid = false;
            try
            {
                // Group-membership check, with false as the third argument; any exception gives
                // false.
                isValid = VELVOVOLicense.IsActiveUserBelongToGroup(productId, user.ID, false);
            }
            catch (Exception e)
            {
                Log.Error("CheckPrivileges throws exception", e);
            }

            return isValid;
        }

        /// <summary>
        /// The Validation privilege comes from any one of: ISM Validate, eCTDXPress Review, Manage,
        /// Work or Build, or Viewer ViewerValidate, tried in that order. Any failure returns an
        /// empty dictionary.
        /// </summary>
        private IDictionary<string, bool> CheckPrivilegesForValidationProduct(string product)
        {
            bool isValid = false;
            IDictionary<string, bool> modules = new Dictionary<string, bool>();
            try
            {
                var user = LoginService.Value.User;
                var ismProduct = GetProductsService().GetProductByName(TrsProducts.ISM.ToString());
                if (ismProduct != null)
                {
                    // Combined privileges for the "DEFAULT" context; a result that is not a
                    // Privileges instance becomes null and the step is skipped.
                    Privileges ismUserPrivileges = user.GetCombinedPrivileges("DEFAULT", "", ismProduct.ID) as Privileges;
                    if (ismUserPrivileges != null)
                    {
                        isValid = ismUserPrivileges.GetPrivilege(AdminPrivileges.Validate);
                    }
                }
                if (!isValid)
                {
                    var ectdxpressProduct = GetProductsService().GetProductByName(TrsProducts.eCTDXPress.ToString());
                    if (ectdxpressProduct != null)
                    {
                        Privileges ectdxpressProductPrivileges = user.GetCombinedPrivileges("DEFAULT", "", ectdxpressProduct.ID) as Privileges;
                        if (ectdxpressProductPrivileges != null)
                        {
                            isValid = ectdxpressProductPrivileges.GetPrivilege(AdminPrivileges.Review)
                                || ectdxpressProductPrivileges.GetPrivilege(AdminPrivileges.Manage)
                                || ectdxpressProductPrivileges.GetPrivilege(AdminPrivileges.Work)
                                || ectdxpressProductPrivileges.GetPrivilege(AdminPrivileges.Build);
                        }
                    }
                }
                if (!isValid)
                {
                    var viewerProduct = GetProductsService().GetProductByName(TrsProducts.Viewer.ToString());
                    if (viewerProduct != null)
                    {
                        Privileges viewerProductPrivileges = user.GetCombinedPrivileges("DEFAULT", "", viewerProduct.ID) as Privileges;
                        if (viewerProductPrivileges != null)
                        {
                            isValid = viewerProductPrivileges.GetPrivilege(AdminPrivileges.ViewerValidate);
                        }
                    }
                }
                // Only reached without exception, so a failure returns an empty dictionary and the
                // Validation key is missing from the merged result.
                modules.Add(product, isValid);
            }
            catch (Exception e)
            {
                Log.Error("CheckPrivilegesForValidationProduct throws exception", e);
            }

            return modules;
        }

        public bool CheckValidDriver(string driverName)
        {
            // Exact, case-sensitive string match; a null driverName always gives false because the
            // match itself would be null.
            var hasDriver = DmsMetaRepositoryFactory().DmsDrivers.FirstOrDefault(x => x == driverName);
            if (hasDriver == null)
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Returns null when the feature is absent or unsupported. In demo mode the description
        /// shows remaining demo days; otherwise Enabled comes from the eCTDXPress AutomationService
        /// feature, whatever the feature asked for.
        /// </summary>
        public FeatureInformationModel CheckLicenseForFeature(string moduleName, string featureName, Func<ILicenseService> license)
        {
            FeatureInformationModel enableInfo = null;
            // The factory is called again for each check, so all checks read whatever instance
            // each call returns.
            if (license().HasFeature(moduleName, featureName))
            {
                var enableFeature = license().License.FeatureSupported(moduleName, featureName);
                if (enableFeature != null)
                {
                    // In demo mode, Enabled is the feature's own flag and the remaining-days text
                    // is added only when it is enabled.
                    if (license().HasFeatureDemo(moduleName, featureName))
                    {
                        return new FeatureInformationModel()
                        {
                            Name = featureName,
                            Enabled = enableFeature.Enable,
                            Description = !enableFeature.Enable ? string.Empty : GetAdditionalInformation(moduleName, featureName, license)
                        };
                    }
                    else
                    {
                        return new FeatureInformationModel()
                        {
                            Name = featureName,
                            Enabled = license().CheckEnabledLicenseForFeature(TrsProducts.eCTDXPress.ToString(), "AutomationService", false),
                            Description = string.Empty
                        };
                    }
                }
            }
            return enableInfo;
        }

        /// <summary>
        /// Expects three option parts: the second holds the demo days and the third a yyyyMMdd
        /// start date. Example: days "30", start 20240101 gives "Demo - 30 days | Expiration Date:
        /// 01/31/2024". Any other shape, zero days or a parse failure gives "".
        /// </summary>
        public string GetAdditionalInformation(string moduleName, string featureName, Func<ILicenseService> license)
        {
            try
            {
                // Splits the feature's option into parts; any shape other than exactly three parts
                // gives "".
                var extractedInformation = license().ExtractFeatureOption(moduleName, featureName);
                if (extractedInformation == null || extractedInformation.Length != 3)
                {
                    return string.Empty;
                }

                if (!int.TryParse(extractedInformation[1], out int remainingDay))
                {
                    return string.Empty;
                }

                if (remainingDay == 0)
                {
                    return string.Empty;
                }

                // The start date is parsed with en-US as exact yyyyMMdd digits.
                var culture = new CultureInfo("en-US");
                if (DateTime.TryParseExact(extractedInformation[2], "yyyyMMdd", culture, DateTimeStyles.None, out var parsedStartDate))
                {
                    // Expiry is the start date plus the demo days. ToString gets no provider here,
                    // so the '/' in dateFormat takes the current culture's date separator.
                    return $"Demo - {extractedInformation[1]} days | Expiration Date: {parsedStartDate.AddDays(remainingDay).ToString(dateFormat)}";
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        #region
        /// <summary>
        /// Only RPS gets a demo description. Other products get an empty entry unless their
        /// localized name contains '.', which marks a name that has no localized text.
        /// </summary>
        private void AddDescriptionInformation(Dictionary<string, string> descriptionLincenseInfos, IProducts product)
        {
            // The same key style is used by LicenseInformationModel and the SSO entry, so entries
            // for one product share one key.
            var productName = FormatProductName(product);

            if (product.Name == "RPS")
            {
                // An RPS licence without a Demo feature gets no description entry at all.
                if (AdminLicense().HasFeature("RPS", "Demo"))
                {
                    var extractedInformation = AdminLicense().License.FeatureSupported("RPS", "Demo");
                    // Add throws if the key already exists, for example when two products format
                    // to the same name.
                    descriptionLincenseInfos.Add(productName, GetAdditionalInformation("RPS", "Demo", AdminLicense));
                }
            }
            else if (!productName.Contains("."))
            {
                descriptionLincenseInfos.Add(productName, string.Empty);
            }
        }

        /// <summary>
        /// Key for the description map: the localized name with spaces removed, in lower case.
        /// </summary>
        private string FormatProductName(IProducts product)
        {
            // Example: a localized name "Link Manager" gives the key "linkmanager". A missing
            // localized entry keeps its dotted resource key, which AddDescriptionInformation uses
            // to skip the product.
            return GetLocalizer()[$"TrsProduct.Name.{product.Name}"].ToString().Replace(" ", "").ToLower();
        }

        /// <summary>
        /// Month count ignores the day of the month. Example: start 01/31 and end 03/01 of the same
        /// year give 2 months.
        /// </summary>
        public string GetLicenseType(ILicense license)
        {
            license.IsValid(false);
            // Both dates come from the licence through out parameters; only the month and year of
            // each are used.
            license.GetExpirationDateInfo(out DateTime startDate, out DateTime endDate);
            // Example: start month 11 of one year and end month 2 of the next give 12 + 2 - 11 = 3
            // months.
            int months = (endDate.Year - startDate.Year) * 12 + endDate.Month - startDate.Month;
            return $"Subscription - {months} months | Expiration Date: {endDate.ToString(dateFormat)}";
        }
        #endregion

        /// <summary>
        /// Check license expire
        /// </summary>
        /// <returns></returns>
        public bool CheckLicenseExpire()
        {
            bool isValid = false;
            try
            {
                // Any exception during validation counts as expired and is logged with the licence
                // path.
                isValid = AdminLicense().License.IsValid();
            }
            catch (Exception ex)
            {
                // The licence path is read through another factory call; if that call throws as
                // well, the exception reaches the caller.
                var licenseException = string.Format("Failed to validate the license file: {0}, Error: {1} ! Please contact Administrator", AdminLicense().License.LicensePath, ex.Message);
                Log.Error(licenseException);
                return isValid;
            }
            return isValid;
        }

        /// <summary>
        /// Reads the recipients and the day settings from AppSettings. Recipients are split on ';'
        /// and default to "Administrator"; a missing or non-positive day setting falls back to 90
        /// for the start day and 15 for the resend interval.
        /// </summary>
        public async void CheckLicenseNotification()
        {
            // The local host name keys all stored notification state.
            var hostName = Dns.GetHostName();
            var notificationMessage = _notificationMessageService();
            // These settings come from the classic AppSettings section, not from the injected
            // IConfiguration.
            var userNameReceiver = VerifyNotificationAdminNameConfigValue(ConfigurationManager.AppSettings["NotificationAdminName"]);
            var numberOfDayStartToSendMessage = VerifyConfigurationValue(ConfigurationManager.AppSettings["NotificationStartDay"], 90);
            var numberOfDayResendMessageEachTime = VerifyConfigurationValue(ConfigurationManager.AppSettings["NotificationResendNumberDay"], 15);
            // Stored notification state is keyed by host name plus the sub-site name when one is
            // set, so sites sharing a store keep separate schedules.
            if (!string.IsNullOrEmpty(AppSetting.SubSiteNameConfig))
            {
                hostName = hostName + "_" + AppSetting.SubSiteNameConfig;
            }

            // The Regional licence is checked only when its configuration path is set, and only
            // for the invalid-or-renewed status message.
            if (!String.IsNullOrEmpty(AppSetting.LicenseRegionalConfigPath))
            {
                CheckLicenseProduct(notificationMessage, TrsProducts.Regional.ToString(), userNameReceiver, hostName);
            }

            // The ISM licence is checked only when its configuration path is set; it is the only
            // product with scheduled reminders.
            if (!String.IsNullOrEmpty(AppSetting.LicenseISMConfigPath))
            {
                bool isValid = false;
                ILicense license = null;
                try
                {
                    // A failure to read or validate the licence leaves isValid false, which leads
                    // to the else branch below.
                    license = AdminLicense().License;
                    isValid = license.IsValid();
                }
                catch (Exception)
                {
                    Log.Error("Failed to validate the ISM license");
                }
                if (isValid)
                {
                    // Both day counts must be positive and the start day must be at least the
                    // resend interval, otherwise no expiry reminder is scheduled or sent.
                    if (numberOfDayStartToSendMessage > 0 && numberOfDayResendMessageEachTime > 0 && numberOfDayStartToSendMessage >= numberOfDayResendMessageEachTime)
                    {
                        // The three stored values are strings for this host; null means nothing
                        // has been saved yet.
                        var endDayLicenseMessageForUISProduct = notificationMessage.GetISMProductEndDayLicenseMessage(hostName);
                        var startSendDayLicenseMessageForUISProduct = notificationMessage.GetISMProductStartDayLicenseMessage(hostName);
                        var numberResendDayLicenseMessageForUISProduct = notificationMessage.GetISMProductResendNumberDayNotificationLicenseMessage(hostName);
                        bool isRerender = false;
                        DateTime startDateFromLicense = new DateTime();
                        DateTime expirationDateFromLicense = new DateTime();
                        // Today's date without a time part, so the day count and the plan
                        // comparison ignore the time of day.
                        DateTime todayDate = DateTime.Now.Date;
                        license.GetExpirationDateInfo(out startDateFromLicense, out expirationDateFromLicense);
                        // Whole days left until expiry, counted from today's date; this number
                        // goes into the reminder text.
                        var totalDays = (int)(expirationDateFromLicense - todayDate).TotalDays;
                        // The expiry date as stored text; it is compared with the stored value to
                        // detect a renewed licence.
                        var expirationDate = expirationDateFromLicense.ToString(dateFormat, provider);

                        // A missing value for any of the three stored settings forces the send
                        // plan to be rebuilt, which also covers the first run on a host.
                        if (endDayLicenseMessageForUISProduct == null || startSendDayLicenseMessageForUISProduct == null || numberResendDayLicenseMessageForUISProduct == null)
                        {
                            isRerender = true;
                        }
                        else
                        {
                            // The plan is rebuilt whenever the configured start day, the resend
                            // interval or the licence expiry date differs from what was stored for
                            // this host, so a renewed licence gets a fresh schedule.
                            if (int.Parse(numberResendDayLicenseMessageForUISProduct) != numberOfDayResendMessageEachTime || int.Parse(startSendDayLicenseMessageForUISProduct) != numberOfDayStartToSendMessage || endDayLicenseMessageForUISProduct != expirationDate)
                            {
                                isRerender = true;
                            }
                        }

                        if (isRerender)
                        {
                            var listResendDay = new List<NotificationResendModel>();
                            // Builds the full reminder schedule from the expiry date, the start
                            // day and the resend interval.
                            listResendDay = CalculateResendDay(expirationDateFromLicense.Date, numberOfDayStartToSendMessage, numberOfDayResendMessageEachTime);
                            // All four values are saved together so the next run finds them
                            // matching and keeps the saved plan.
                            notificationMessage.SaveISMProductResendNumberDayLicenseMessage(numberOfDayResendMessageEachTime.ToString(), hostName);
                            notificationMessage.SaveISMProductEndDateLicenseMessage(expirationDate, hostName);
                            notificationMessage.SaveISMProductStartDayLicenseMessage(numberOfDayStartToSendMessage.ToString(), hostName);
                            notificationMessage.SaveISMProductReSendPlanLicenseMessage(JsonSerializer.Serialize(listResendDay), hostName);
                        }

                        // The stored send plan is always read back from the store, so a plan saved
                        // on an earlier run is reused until the resend interval, start day or
                        // expiry date changes.
                        var sendPlan = JsonSerializer.Deserialize<List<NotificationResendModel>>(notificationMessage.GetISMProductSendPlanLicenseMessage(hostName));
                        var isSendMesssge = false;
                        // The reminder text gets the whole days left until expiry; the plan is
                        // updated in place for the entry that was sent.
                        sendPlan = CheckStatusSendMessagePlan(sendPlan, todayDate, notificationMessage, totalDays, userNameReceiver, out isSendMesssge);
                        if (isSendMesssge)
                        {
                            // The plan is saved again only when a message went out, so the sent
                            // flag is kept for later runs.
                            notificationMessage.SaveISMProductReSendPlanLicenseMessage(System.Text.Json.JsonSerializer.Serialize(sendPlan), hostName);
                        }
                    }
                }
                else
                {
                    // An invalid or unreadable ISM licence sets the stored status for ISM to true,
                    // the value that CheckStatusAndSendMessageProductLicenseNotification treats as
                    // needing an "expired" message.
                    notificationMessage.SaveProductStatusLicenseMessage(true, nameof(TrsProducts.ISM), hostName);
                }
            }
        }

        /// <summary>
        /// Builds the reminder dates from startDay days before endDate up to endDate, one every
        /// numberResendDay days, each marked as not yet sent. Example: endDate 12/31, startDay 90,
        /// numberResendDay 30 gives 10/02, 11/01, 12/01 and 12/31.
        /// </summary>
        public List<NotificationResendModel> CalculateResendDay(DateTime endDate, int startDay, int numberResendDay)
        {
            var listResendDay = new List<NotificationResendModel>();
            try
            {
                // The first reminder falls startDay days before the expiry date.
                var date = endDate.AddDays(-startDay);

                listResendDay.Add(new NotificationResendModel(date.Date.ToString(dateFormat, provider), false));
                // numberResendDay must be positive, which CheckLicenseNotification ensures; with 0
                // the loop below would never end.
                var day = date.AddDays(numberResendDay);

                // Stops once a step would land on or after endDate, so endDate is added only once,
                // by the line after the loop.
                while ((int)(endDate - day).TotalDays > 0)
                {
                    listResendDay.Add(new NotificationResendModel(day.Date.ToString(dateFormat, provider), false));
                    day = day.AddDays(numberResendDay);
                }
                // The expiry date itself is always the last entry.
                listResendDay.Add(new NotificationResendModel(endDate.Date.ToString(dateFormat, provider), false));
            }
            catch (Exception ex)
            {
                Log.Error("CalculateResendDay", ex);
            }

            return listResendDay;
        }

        /// <summary>
        /// A non-numeric, zero or negative value gives defaulValue; for example "abc" or "-5" with
        /// default 15 gives 15.
        /// </summary>
        public int VerifyConfigurationValue(string value, int defaulValue)
        {
            // A failed parse, including a null value, leaves number at 0, so it falls back to the
            // default.
            int.TryParse(value, out var number);
            if (number < 0 || number == 0)
            {
                number = defaulValue;
            }
            return number;
        }

        public List<string> VerifyNotificationAdminNameConfigValue(string value)
        {
            var administratorUsername = new List<string>() { };
            if (string.IsNullOrEmpty(value))
            {
                administratorUsername.Add("Administrator");
                return administratorUsername;
            }
            // Split keeps empty and space-padded parts, so "a;;b" gives "a", "" and "b", and a
            // trailing ';' adds an empty name.
            administratorUsername = value.Split(";").ToList();
            return administratorUsername;
        }

        /// <summary>
        /// Sends at most one reminder per call and marks that plan entry as sent; isSendMesssge
        /// tells the caller to save the updated plan.
        /// </summary>
        public List<NotificationResendModel> CheckStatusSendMessagePlan(List<NotificationResendModel> sendPlan, DateTime todayDate, NotificationMessageBusiness notificationMessage, int numberOfDays, List<string> listAdminName, out bool isSendMesssge)
        {
            isSendMesssge = false;
            try
            {
                DateTime resendDate = new DateTime();
                var indexPass = -1;
                // The plan is scanned in date order as CalculateResendDay built it; the first
                // entry dated today or the first future entry ends the scan.
                for (int i = 0; i < sendPlan.Count; i++)
                {
                    var resendPlanModel = sendPlan[i];
                    // An entry whose date does not parse with dateFormat is skipped.
                    if (DateTime.TryParseExact(sendPlan[i].ResendDate, dateFormat, provider, DateTimeStyles.None, out resendDate))
                    {
                        // A plan entry dated today triggers a reminder unless it is already marked
                        // sent.
                        if (DateTime.Compare(resendDate, todayDate) == 0)
                        {
                            // An entry already sent today stops the scan so the same reminder is
                            // not sent twice.
                            if (resendPlanModel.IsSendNotification == true)
                                break;
                            else
                            {
                                SendExpirationDateMessageForISMProduct(notificationMessage, numberOfDays, listAdminName);
                                resendPlanModel.IsSendNotification = true;
                                isSendMesssge = true;
                                break;
                            }
                        }
                        else if (DateTime.Compare(resendDate, todayDate) < 0)
                        {
                            // Remembers the latest plan date already passed, so a missed reminder
                            // day can still be covered on the next run.
                            indexPass = i;
                        }
                        else if (DateTime.Compare(resendDate, todayDate) > 0)
                        {
                            // The first future entry ends the scan; the reminder for the most
                            // recent past entry is sent then if it was not sent. Index 0 is
                            // excluded by this test, so a missed first entry is never sent late.
                            if (indexPass > 0)
                            {
                                if (sendPlan[indexPass].IsSendNotification == true)
                                    break;
                                else
                                {
                                    SendExpirationDateMessageForISMProduct(notificationMessage, numberOfDays, listAdminName);
                                    sendPlan[indexPass].IsSendNotification = true;
                                    isSendMesssge = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckStatusSendMessagePlan", ex);
            }
            // Returns the same list it was given; only IsSendNotification flags may have changed.
            return sendPlan;
        }

        /// <summary>
        /// Only the four product names below are mapped to a licence; any other name leaves license
        /// null, the check throws, and the product is treated as invalid.
        /// </summary>
        protected async void CheckLicenseProduct(NotificationMessageBusiness notificationMessage, string productName, List<string> listAdminName, string hostName)
        {
            bool isValid = false;
            try
            {
                ILicense license = null;
                // Product names are compared with exact case.
                if (productName.Equals(TrsProducts.eCTDXPress.ToString()))
                {
                    license = ECTDLicense().License;
                }
                else if (productName.Equals(TrsProducts.Viewer.ToString()))
                {
                    license = ViewerLicense().License;
                }
                else if (productName.Equals(TrsProducts.Regional.ToString()))
                {
                    license = RegionalLicense().License;
                }
                else if (productName.Equals(TrsProducts.RPS.ToString()))
                {
                    license = RPSLicense().License;
                }
                // Any failure to get or validate the licence counts as invalid.
                isValid = license.IsValid();
            }
            catch (Exception)
            {
                Log.Error("Failed to validate the " + productName + " license");
            }

            if (!isValid)
            {
                // An invalid licence leads to the once-per-lapse "expired" message.
                CheckStatusAndSendMessageProductLicenseNotification(notificationMessage, productName, listAdminName, hostName);
            }
            else
            {
                // For a valid licence the stored status is set back to true once, so the next
                // lapse sends a message again. An empty stored value counts as false.
                var productOldStatus = notificationMessage.GetProductStatusLicenseMessage(productName, hostName);
                if (string.IsNullOrEmpty(productOldStatus))
                {
                    productOldStatus = "false";
                }
                // bool.Parse throws on stored text other than true or false, and nothing here
                // catches it.
                var OldStatus = bool.Parse(productOldStatus);
                if (!OldStatus)
                {
                    notificationMessage.SaveProductStatusLicenseMessage(true, productName, hostName);
                }
            }
        }

        protected void SendExpirationDateMessageForISMProduct(NotificationMessageBusiness notificationMessage, int numberOfDays, List<string> listAdminName)
        {
            try
            {
                // The remaining day count is inserted as argument {0} of the localized template,
                // and the localized subject is sent with it.
                SendMessageNotificationLicense(string.Format(GetLocalizer()["Msg.License.ProductExpireDay"], Convert.ToString(numberOfDays)), listAdminName, notificationMessage, GetLocalizer()["Msg.License.ProductExpireDaySubject"].Value);
            }
            catch (Exception)
            {
                Log.Error("Failed to save Expiration Date Status For ISM Product");
            }
        }

        /// <summary>
        /// Sends the "expired" message only when the stored status is true, then stores false so
        /// the message goes out once per lapse. A missing or unparsable status counts as false and
        /// sends nothing.
        /// </summary>
        protected async void CheckStatusAndSendMessageProductLicenseNotification(NotificationMessageBusiness notificationMessage, string productName, List<string> listAdminName, string hostName)
        {
            bool oldLicenseStatus = false;
            try
            {
                // A missing stored status makes bool.Parse throw; the catch leaves the status
                // false, so no message is sent.
                oldLicenseStatus = bool.Parse(notificationMessage.GetProductStatusLicenseMessage(productName, hostName));
            }
            catch (Exception)
            {
                Log.Error("Can't get Notification License Product" + productName + "Message Status");
            }
            if (oldLicenseStatus)
            {
                try
                {
                    // The product name is inserted as argument {0} of the localized "expired"
                    // template.
                    SendMessageNotificationLicense(string.Format(GetLocalizer()["Msg.License.ProductExpired"], productName), listAdminName, notificationMessage, GetLocalizer()["Msg.License.ProductExpiredSubject"].Value);
                    // Stored as false after sending, so later runs send nothing until a valid
                    // licence sets it back to true.
                    notificationMessage.SaveProductStatusLicenseMessage(false, productName, hostName);
                }
                catch (Exception ex)
                {
                    Log.Error("CheckStatusAndSendMessageProductLicenseNotification", ex);
                }
            }
        }

        /// <summary>
        /// The same model instance is reused and its UserName is changed for each administrator
        /// before every Notify call, which is awaited before the next name is set.
        /// </summary>
        protected async void SendMessageNotificationLicense(string message, List<string> listAdminName, NotificationMessageBusiness notificationMessage, string subject)
        {
            // Every administrator gets a user notification with the same message and subject.
            NotificationModel notificationModel = new NotificationModel { Message = message, NotificationType = (int)NotificationType.UserNotification, Subject = subject, UserName = "" };
            foreach (string adminName in listAdminName)
            {
                notificationModel.UserName = adminName;
                await notificationMessage.Notify(notificationModel);
                await Task.CompletedTask;
            }
        }

        /// <summary>
        /// Changes the given dictionary in place and returns that same instance; the caller's
        /// LicenseInfo dictionary is changed as well.
        /// </summary>
        private IDictionary<string, int> ValidateNumberLicenseCount(IDictionary<string, int> licenseInfo)
        {
            // Example: with ValidProducts missing VLM, an entry VLM 10 becomes VLM 0; entries in
            // ValidProducts keep their counts.
            foreach (var license in licenseInfo)
            {
                if (!ValidProducts.Contains(license.Key))
                {
                    licenseInfo[license.Key] = 0;
                }
            }
            return licenseInfo;
        }

        /// <summary>
        /// Check license for Validation product
        /// </summary>
        /// <returns></returns>
        public bool HasLicenseOnValProduct()
        {
            try
            {
                // The admin licence's own Validation entry is checked first.
                if (AdminLicenseFunc().LicenseInfo.ContainsKey(TrsProducts.Validation.ToString()) && AdminLicenseFunc().LicenseInfo[TrsProducts.Validation.ToString()] > 0)
                {
                    return true;
                }
                else if (AdminLicenseFunc().LicenseInfo.ContainsKey(TrsProducts.Viewer.ToString()) && AdminLicenseFunc().LicenseInfo[TrsProducts.Viewer.ToString()] > 0
                    && ViewerGARVANEXLicenseFunc().LicenseInfo.ContainsKey(TrsProducts.ViewerValidation.ToString()) && ViewerGARVANEXLicenseFunc().LicenseInfo[TrsProducts.ViewerValidation.ToString()] > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("HasLicenseOnValProduct", ex);
                return false;
            }
        }

        public bool CheckLicenseOfProduct(string productName)
        {
            // A missing key counts as not licensed, the same as a count of 0.
            return AdminLicenseFunc().LicenseInfo.ContainsKey(productName) && AdminLicenseFunc().LicenseInfo[productName] > 0;
        }

        public bool IsSSOValid()
        {
            try
            {
                // Any exception from the feature check is logged and gives false.
                return AdminLicense().CheckEnabledLicenseForFeature("SSO", "NumberOfLicense", true);
            }
            catch (Exception ex)
            {
                Log.Error("IsSSOValid", ex);
            }
            return false;
        }

        /// <summary>
        /// True only when the SSO Demo and StartDate features are enabled, the demo days parse, and
        /// today is later than start date plus those days. The start date must look like "05,March
        /// 2024". Anything missing or unparsable counts as not expired.
        /// </summary>
        public bool IsDemoSSOExpired()
        {
            try
            {
                // Every check below must pass before the dates are compared; a missing feature, a
                // disabled flag or a parse failure returns false.
                var license = AdminLicense().License;
                var demoFeature = license.FeatureSupported("SSO", "Demo");
                if (demoFeature == null || !demoFeature.Enable)
                {
                    return false;
                }

                if (!AdminLicense().HasFeature("SSO", "Demo"))
                {
                    return false;
                }

                var startDateFeature = license.FeatureSupported("SSO", "StartDate");
                if (startDateFeature == null || !startDateFeature.Enable)
                {
                    return false;
                }

                // The Demo feature's option holds the number of demo days.
                if (!int.TryParse(demoFeature.Option, out var demoDays))
                {
                    return false;
                }

                var culture = new CultureInfo("en-US");
                if (!DateTime.TryParseExact(startDateFeature.Option, "dd,MMMM yyyy", culture, DateTimeStyles.None, out var parsedStartDate))
                {
                    return false;
                }

                var expirationDate = parsedStartDate.AddDays(demoDays).Date;
                // Example: a start date of day 5 with 30 demo days expires 30 days later; the
                // expiry day itself still gives false, and only the next day gives true.
                return DateTime.Today > expirationDate;
            }
            catch (Exception ex)
            {
                Log.Error("IsDemoSSOExpired", ex);
                return false;
            }
        }

        /// <summary>
        /// Uses the same version formatting as GetAboutUsLicenseInformtion; returns "Unknown" when
        /// no Admin.Plugin assembly is found.
        /// </summary>
        public string GetAdministrationBuildVersion()
        {
            var version = "Unknown";
            // The plugin search uses the same four ApiPlugins settings as
            // GetAboutUsLicenseInformtion.
            var baseApi = _configuration.GetValue<string>(string.Format("ApiPlugins:PluginPath"), "");
            var dirNamePattern = _configuration.GetValue<string>(string.Format("ApiPlugins:DirPattern"), "");
            var nestedDir = _configuration.GetValue<string>(string.Format("ApiPlugins:NestedDir"), "");
            var dllPattern = _configuration.GetValue<string>(string.Format("ApiPlugins:DllPattern"), "");
            var apiLocator = new APILocator();
            var assemblies = apiLocator.LoadAPIPlugins(baseApi, dirNamePattern, nestedDir, dllPattern);
            // Only the first assembly whose name contains Admin.Plugin is used.
            var adminPlugin = assemblies.FirstOrDefault(asm => asm.GetName().Name.Contains("Admin.Plugin"), null);

            if (adminPlugin != null)
            {
                var fileVersionAttribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(adminPlugin, typeof(AssemblyFileVersionAttribute));
                var productVersionAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(adminPlugin, typeof(AssemblyProductAttribute));
                var metadataAttributes = adminPlugin.GetCustomAttributes<AssemblyMetadataAttribute>();
                var pluginVersion = !string.IsNullOrEmpty(fileVersionAttribute?.Version) ? fileVersionAttribute.Version : productVersionAttribute?.Product;
                var buildNumber = metadataAttributes.FirstOrDefault(metadata => metadata.Key.Equals("BuildNumber", StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
                var versionParts = pluginVersion.Split('.');

                if (versionParts.Length == 4)
                {
                    int.TryParse(versionParts[2], out var major);
                    int.TryParse(versionParts[3], out var minor);
                    if ((major > 0 && minor > 0) || (major == 0 && minor > 0))
                    {
                        pluginVersion = $"{string.Join('.', versionParts.Take(4))} RC{buildNumber}";
                    }
                    else if (major > 0 && minor == 0)
                    {
                        pluginVersion = $"{string.Join('.', versionParts.Take(3))} RC{buildNumber}";
                    }
                    else if (major == 0 && minor > 0)
                    {
                        pluginVersion = $"{string.Join('.', versionParts.Take(4))} RC{buildNumber}";
                    }
                    else
                    {
                        pluginVersion = $"{string.Join('.', versionParts.Take(2))} RC{buildNumber}";
                    }
                }
                version = pluginVersion;
            }
            return version;
        }

        #region Dispose
        /// <summary>
        /// Only clears the injected factories; no other resources are released here.
        /// </summary>
        public void Dispose()
        {
            // After Dispose, any member that calls these factories throws a
            // NullReferenceException.
            AdminLicenseFunc = null;
            GetProductsService = null;
            License = null;
        }
        #endregion
    }
}
