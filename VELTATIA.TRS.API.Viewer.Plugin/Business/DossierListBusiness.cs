/*
 * Serves the viewer's dossier list and dashboard: it filters dossiers by the user's licenses and
 * feature rights, builds the by-region, by-type and by-status widget counts, and exports those
 * views as HTML, xlsx or CSV. It also saves per-user list layout to the registry, and mails
 * dossier links to users and groups. Most methods start from the dossier search business, which is
 * built from a lazily cached database accessor plus CurrentUser. They then apply the same
 * eStar/eCopy/HasLicense filter before grouping or projecting. Every export writes into a new
 * GUID-named subfolder of the login session folder, and the send and list-export paths each add an
 * audit trail entry.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Controllers;
using VELTATIA.TRS.API.Viewer.Plugin.Helper;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Utility;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Plugin;
using EmailUtilities = VELTATIA.TRS.API.Viewer.Plugin.Helper.SendEmailHelper;
using log4net;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Unity;
using Unity;
using static VELTATIA.TRS.API.Viewer.Plugin.Helper.ExportHelper;
using EctdApplication = VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
  /// <summary>
  /// The constructor pulls its collaborators from the global container, while the Func-typed
  /// [Dependency] properties are filled by Unity property injection. Those factory properties are
  /// only usable after the container has built this instance, not inside the constructor.
  /// </summary>
  public class DossierListBusiness : ViewerBaseBusiness
  {
    #region Members
    /// <summary>
    /// Two cached search accessors, one resolved with a transaction flag of true and one with
    /// false. GetDossierSearchDBAccess creates each on first request and reuses it for the life of
    /// this instance.
    /// </summary>
    private IDossierSearchDBAccess _dossierSearchDBAccessWithTransaction;
    private IDossierSearchDBAccess _dossierSearchDBAccessWithoutTransaction;
    private ApiLoginService _apiLoginService;
    private ApiUserService _apiUserService;
    /// <summary>
    /// Answers the dossier type/region license questions used by HasLicense and by the submission
    /// filter in DossierEntity2SubmissionModel.
    /// </summary>
    private readonly LicenseBusiness _licenseBusiness;
    private IEctdDossierService _dossierService;
    /// <summary>
    /// Used only to read the review-and-edit workflow level. That level decides whether exported
    /// status columns show a real status or "NA".
    /// </summary>
    private readonly UserPrivilegeBusiness _privBusiness;
    #endregion members

    #region Constants
    /// <summary>
    /// Name of the dashboard widget whose saved Colors JSON supplies per-status colors in the
    /// by-status reports.
    /// </summary>
    private const string DossierByStatusName = "viewer-dossier-by-status";
    /// <summary>
    /// Exact DossierType values compared with ==, so a dossier whose type differs only in case
    /// matches none of the license branches or widget columns.
    /// </summary>
    private const string eCTD4 = "eCTD4";
    private const string eCTD = "eCTD";
    private const string EAEU = "EAEU";
    private const string NonECTD = "Non-eCTD";
    /// <summary>
    /// Registry name passed to the registry factory. Both the save and the load of dossier list
    /// settings open the same store, so they must keep using this key.
    /// </summary>
    private const string UserLogonFactoryKey = "User Logon";
    private const string UserPublic = "UserPublic";
    /// <summary>
    /// Subkey under each user's registry key that holds the dossier list layout. Changing it
    /// orphans settings users have already saved.
    /// </summary>
    private const string DossierListSettingKey = "Viewer.DossierList.Settings";
    private const string DossierListSettingKeyPublic = "Viewer.DossierList.Settings.Public";
    #endregion Constants

    [Dependency]
    public Func<Dashboard> GetDashboardFunc { get; set; }

    [Dependency]
    protected Func<RegistryFactory> GetRegistryFactory { get; set; }
    [Dependency]
    protected Func<IServiceHelper> ServiceHelper { get; set; }

    [Dependency]
    public Func<TrsUser> CreateTrsUser { get; set; }

    /// <summary>
    /// Each read calls the injected factory, so every use of this property works on a fresh TrsUser
    /// rather than a shared one.
    /// </summary>
    private TrsUser velvoVoUser
    {
      get
      {
        return CreateTrsUser();
      }
    }

    [Dependency]
    public Func<UserGroup> CreateUserGroup { get; set; }

    private IServiceHelper _serviceHelper;
    private RegistryFactory _registryFactory;
    /// <summary>
    /// Like velvoVoUser, each read yields a new UserGroup from the factory.
    /// GetUserGroupSendMailDossier therefore touches two separate instances when it lists groups
    /// and then loads each one.
    /// </summary>
    private UserGroup velvoVoGroup
    {
      get
      {
        return CreateUserGroup();
      }
    }

    #region Properties
    /// <summary>
    /// Rows per exported file, read once from "ExportDossier.LimitRowExport" and cached in
    /// _limitRowExport. The -1 sentinel means "not read yet".
    /// </summary>
    protected int LimitRowExport
    {
      get
      {
        try
        {
          if (_limitRowExport < 0)
          {
            // A missing configuration, a missing key or an empty value all fall through to
            // MAX_ROWS here.
            var limitRowConfig = ViewerAppSettings.Configuration?.AppSettings.Settings["ExportDossier.LimitRowExport"]?.Value;
            // A value that int.Parse rejects, such as "abc", throws and lands in the catch below,
            // which also yields MAX_ROWS.
            _limitRowExport = string.IsNullOrEmpty(limitRowConfig) ? MAX_ROWS : int.Parse(limitRowConfig);
          }
        }
        catch
        {
          _limitRowExport = MAX_ROWS;
        }

        return _limitRowExport;
      }
    }
    private List<string> _exportFileHeader = new() { "Region", "Total of eCTD", "Total of eCTD4", "Total of EAEU", "Total of Non-eCTD", "", "", "Region", "Dossier Name", "Dossier Type", "Sequences", "Repository Name", "Status", "Dossier URL" };
    public const int MAX_ROWS = 1048576;
    /// <summary>
    /// -1 marks the limit as not yet loaded. Any configured value of zero or more is cached and the
    /// configuration is not read again.
    /// </summary>
    private int _limitRowExport = -1;

    public const int MAX_Dossier_List_Selection_Default = 50;
    private int _maxRecordsConfig = -1;
    /// <summary>
    /// Maximum number of dossiers selectable in the list, read once from "MaxDossierSelection". A
    /// parsed value of 100 or less is kept. A value above 100, such as 150, and an unparsable or
    /// missing value both become the default of 50.
    /// </summary>
    public int MaxRecordsConfig
    {
      get
      {
        try
        {
          if (_maxRecordsConfig < 0)
          {
            if (int.TryParse(ViewerAppSettings.Configuration?.AppSettings.Settings["MaxDossierSelection"]?.Value, out int maxRecordsConfig)
                    && maxRecordsConfig <= 100)
            {
              _maxRecordsConfig = maxRecordsConfig;
            }
            else
            {
              _maxRecordsConfig = MAX_Dossier_List_Selection_Default;
            }
          }
        }
        catch
        {
          _maxRecordsConfig = MAX_Dossier_List_Selection_Default;
        }

        return _maxRecordsConfig;
      }
    }
    #endregion Properties

    /// <summary>
    /// Resolves every service eagerly, so building this class needs all of them registered in the
    /// container. _serviceHelper is resolved as the concrete ServiceHelper type.
    /// </summary>
    public DossierListBusiness()
    {
      _apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>();
      _apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>();
      _licenseBusiness = DIContainerAccess.Instance.Resolve<LicenseBusiness>();
      _serviceHelper = DIContainerAccess.Instance.Resolve<ServiceHelper>();
      _registryFactory = DIContainerAccess.Instance.Resolve<RegistryFactory>();
      _dossierService = DIContainerAccess.Instance.Resolve<IEctdDossierService>();
      _privBusiness = DIContainerAccess.Instance.Resolve<UserPrivilegeBusiness>();
    }

    /// <summary>
    /// Returns the accessor for the requested mode, creating it on first call with the flag passed
    /// as its constructor argument. Later calls return the same instance.
    /// </summary>
    private IDossierSearchDBAccess GetDossierSearchDBAccess(bool isTransaction = false)
    {
      if (isTransaction)
      {
        return _dossierSearchDBAccessWithTransaction ?? (_dossierSearchDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IDossierSearchDBAccess>(new List<object>() { true }));
      }
      else
      {
        return _dossierSearchDBAccessWithoutTransaction ?? (_dossierSearchDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IDossierSearchDBAccess>(new List<object>() { false }));
      }
    }

    /// <summary>
    /// Resolves a fresh search business on every call, bound to the cached accessor and to the
    /// current user. Results are therefore always scoped to whoever CurrentUser is at call time.
    /// </summary>
    private IDossierSearchBusiness GetDossierSearchBusiness(bool isTransaction = false)
    {
      return DIContainerAccess.Instance.Resolve<IDossierSearchBusiness>(new List<object>() { GetDossierSearchDBAccess(isTransaction), CurrentUser });
    }

    /// <summary>
    /// Filters the dossiers to those the user may see, then projects each one into a list item. The
    /// feature checks run once up front, but the filter and projection are lazy and run only when
    /// the caller enumerates the result.
    /// </summary>
    public IEnumerable<Models.DossierList.DossierListItem> Dossier2DossierListItem(List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> input, string timeZoneid)
    {
      // Feature rights are read once per call and captured by the filter lambda, not re-checked
      // for each dossier.
      var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
      var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
      IEnumerable<Models.DossierList.DossierListItem> result = Enumerable.Empty<Models.DossierList.DossierListItem>(); 
      // Per-dossier rule: a Non-eCTD dossier with subtype eStar (any case) needs the eStar
      // feature, and one with subtype eCopy needs the eCopy feature. Every other dossier goes
      // through HasLicense. For example, a Non-eCTD "ECOPY" dossier is shown only if
      // eCopyPrivilege is true, whatever the Non-eCTD license says.
      return input.Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x))).Select(d => new Models.DossierList.DossierListItem
      {
        DossierType = d.DossierType,
        HasCorrespondence = d.HasCorrespondence,
        Id = d.DossierKey,
        IsFavorite = d.IsFavorite,
        LastCachingDate = d.LastCachingDate != null ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(d.LastCachingDate.Value, timeZoneid) : d.LastCachingDate,
        Name = d.Name,
        Region = d.Region,
        RepositoryOrConnectionName = d.RepositoryOrConnectionName,
        SequenceCount = d.SequenceCount,
        SubType = d.Subtype,
        RelativePath = d.RelativePath,
        Repository = new Models.DossierList.Repository() { ArchiveType = d.Repository.ArchiveType, ArchivePath = d.Repository.ArchivePath, IsNonhieStructure = d.Repository.NonHierarchyStructure != null && d.Repository.NonHierarchyStructure == true ? true : false },
        WorkflowStatus = d.WorkflowStatus,
        ValidationStatus = d.ValidationStatus,
        IsEnableDownload = d.IsEnableDownload,
        IchMetadata = d.IchMetadata,
        IsLoadedIchData = d.IsLoadedIchData,
        IsMixedDossier = d is EctdApplication && (d as EctdApplication).IsMixedDossier
      });
    }

    /// <summary>
    /// Applies the same visibility filter as Dossier2DossierListItem but keeps the original
    /// entities instead of projecting them. Unlike that method, the list is materialized
    /// immediately.
    /// </summary>
    public List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> NoneEctdDossier2DossierListItem(List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> input)
    {
      var result = new List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>();
      var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
      var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
      return input.Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x))).ToList();
    }

    /// <summary>
    /// Default sort for the dossier list from viewer configuration. An unset column gives an empty
    /// name, and an unset direction gives ascending (false).
    /// </summary>
    public Tuple<string, bool> GetColumnSort()
    {
      var columnName = ViewerAppSettings.GetViewerConfigValue("DefaultDossierListColumnSort.ColumnName", string.Empty);
      var isDescending = ViewerAppSettings.GetViewerConfigValue("DefaultDossierListColumnSort.Descending", false);
      return Tuple.Create(columnName, isDescending);
    }

    //Card Dossier by Region
    public async Task<IEnumerable<Models.Dossiers.RegionTypeWidget>> GetRegionTypeWidget()
    {
      // Builds the dossier-by-region card on a pool thread. It loads every exportable dossier,
      // filters them by license, groups them by region and counts each of the four dossier types
      // per region.
      return await Task.Run(() =>
      {
        var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
        var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
        // The region "--" is shown as "Unknown", and cards are sorted by that display name. For
        // example, a region with two eCTD and one Non-eCTD dossier gives ECTD=2, NonECTD=1 and
        // zeros elsewhere; any other DossierType is counted in no column.
        return GetAllDossierByExport().Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x))).AsParallel().GroupBy(item => item.Region).Select(item => new Models.Dossiers.RegionTypeWidget
        {
          Name = item.Key.Equals("--") ? "Unknown" : item.Key,
          ECTD = item.Where(dossier => dossier.DossierType.Equals(eCTD)).LongCount(),
          ECTD4 = item.Where(dossier => dossier.DossierType.Equals(eCTD4)).LongCount(),
          EAEU = item.Where(dossier => dossier.DossierType.Equals(EAEU)).LongCount(),
          NonECTD = item.Where(dossier => dossier.DossierType.Equals(NonECTD)).LongCount(),
        }).OrderBy(item => item.Name);
      });
    }

    //Card Dossier by Type
    public async Task<IEnumerable<Models.Dossiers.DossierTypeWidget>> GetDossierTypeWidget()
    {
      // Builds the dossier-by-type card on a pool thread. It groups visible dossiers by the pair
      // of DossierType and Subtype.
      return await Task.Factory.StartNew(() =>
      {
        var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
        var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
        // The card name is the subtype unless the subtype is "--", in which case it is the type.
        // For example, (Non-eCTD, eStar) is named "eStar" and (eCTD, --) is named "eCTD", so each
        // Non-eCTD subtype gets its own card.
        return GetAllDossier().Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x))).AsParallel().GroupBy(item => new { item.DossierType, item.Subtype })
                                      .Select(item => new Models.Dossiers.DossierTypeWidget
                                      {
                                        Name = item.Key.Subtype == "--" ? item.Key.DossierType : item.Key.Subtype,
                                        Total = item.LongCount()
                                      });
      });
    }
    public async Task<IEnumerable<Models.Dossiers.DossierTypeWidget>> GetDossierTypeWidgetWithRegion(string[] regionList)
    {
      // Same grouping as GetDossierTypeWidget, but it runs synchronously and first keeps only
      // dossiers whose Region exactly matches an entry in regionList. An empty list therefore
      // yields no cards.
      var dossierList = GetAllDossier();
      var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
      var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
      return dossierList.Where(x => regionList.Contains(x.Region)).Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x))).AsParallel().GroupBy(item => new { item.DossierType, item.Subtype })
                                      .Select(item => new Models.Dossiers.DossierTypeWidget
                                      {
                                        Name = item.Key.Subtype == "--" ? item.Key.DossierType : item.Key.Subtype,
                                        Total = item.LongCount()
                                      });
    }

    public async Task<IEnumerable<Models.Dossiers.RegionTypeWidget>> GetRegionTypeWidgetWithRegion(string[] regionList)
    {
      // Region-restricted form of GetRegionTypeWidget. It filters by the caller's region list
      // before the license filter, and the "--" region is still renamed "Unknown" in the output.
      var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
      var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
      return GetAllDossierByExport().Where(x => regionList.Contains(x.Region)).Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x))).AsParallel().GroupBy(item => item.Region).Select(item => new Models.Dossiers.RegionTypeWidget
      {
        Name = item.Key.Equals("--") ? "Unknown" : item.Key,
        ECTD = item.Where(dossier => dossier.DossierType.Equals(eCTD)).LongCount(),
        ECTD4 = item.Where(dossier => dossier.DossierType.Equals(eCTD4)).LongCount(),
        EAEU = item.Where(dossier => dossier.DossierType.Equals(EAEU)).LongCount(),
        NonECTD = item.Where(dossier => dossier.DossierType.Equals(NonECTD)).LongCount(),
      }).OrderBy(item => item.Name);
    }
    //Card Dossier by status
    public async Task<IEnumerable<Models.Dossiers.DossierByStatusModel>> GetReportDossierByStatusWithRegion(string[] regionList)
    {
      // Status groups come first, already counted and ordered. Colors are then layered on from the
      // dashboard's saved widget settings.
      var dossiers = GetDataDossierGroupByStatusWithRegion(regionList).ToList();

      // The dashboard proxy is disposed after the settings load, and all coloring happens inside
      // this block.
      using (var dasboardlProxy = GetDashboardFunc())
      {
        var widgetSetting = await dasboardlProxy.LoadWidgetSettings();
        // With no widget settings at all, the groups are returned without any color.
        if (widgetSetting.Length != 0)
        {
          var dossierByStatus = widgetSetting.FirstOrDefault(s => s.Name == DossierByStatusName);
          // Colors that are empty, or made of nothing but "#" characters, count as unset and take
          // the default-palette branch below.
          if (!string.IsNullOrEmpty(dossierByStatus?.Colors?.Replace("#", "")))
          {
            var stringJson = dossierByStatus?.Colors;
            var dossierColorModels = JsonConvert.DeserializeObject<List<Models.Dossiers.DossierByStatusColorModel>>(stringJson);
            // If the JSON deserializes to null, the counts are dropped entirely and an empty
            // sequence is returned.
            if (dossierColorModels == null)
              return Enumerable.Empty<Models.Dossiers.DossierByStatusModel>();
            foreach (var item in dossierColorModels)
            {
              // Status names are matched case-insensitively via ToLower. A saved color whose name
              // matches no current status is ignored, and statuses without a saved color stay
              // uncolored.
              var dossier = dossiers.FirstOrDefault(x => x.StatusName.ToLower() == item.Name.ToLower());
              if (dossier != null)
              {
                dossier.Color = item.Color;
              }
            }
          }
          else
          {
            for (int i = 0; i < dossiers.Count; i++)
            {
              // Default palette colors are assigned by position, so the i-th status in order gets
              // CommonHelper.DefaultColors[i].
              dossiers[i].Color = CommonHelper.DefaultColors[i];
            }
          }
        }
      }

      return await Task.FromResult(dossiers);
    }
    //Card Dossier by status

    public IEnumerable<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> GetAllDossier()
    {
      // Loads every dossier visible to the current user through the non-transactional search
      // business; the license filter is applied by callers.
      return GetDossierSearchBusiness().GetAllDossiers(true, null);
    }
    /// <summary>
    /// CR exprot Dossier to HTML Excel report, CSV
    /// </summary>
    /// <returns>List dossier records for exporting</returns>
    public IEnumerable<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> GetAllDossierByExport(string regions = "")
    {
      // regions is passed straight to the search layer. The export methods hand it a
      // parenthesized, quoted list built from region names, and the default empty string is what
      // the widgets use.
      return GetDossierSearchBusiness().GetAllDossierByExport(true, regions);
    }
    public int GetNumberRecordsForExport(string regions = "")
    {
      // Counts the exportable rows for the same region expression that GetAllDossierByExport
      // accepts.
      return GetDossierSearchBusiness().GetNumberRecordsForExport(true, regions);
    }
    /// <summary>
    /// Converts submissions of an application.
    /// </summary>
    /// <param name="dossier">Input EctdApplication</param>
    /// <returns>Submissions of the EctdApplication</returns>
    public List<SubmissionModel> DossierEntity2SubmissionModel(EctdApplication dossier)
    {
      // Lists the accessible submissions of a dossier with their last cached time, formatted in
      // the user's time zone and date format.
      var user = this._apiLoginService.User;
      var timeZoneOfUser = this._apiUserService.GetCurrentTimeZoneUser(user);
      var dateTimeFormatOfUser = this._apiUserService.GetUserDateTimeFormat(user: user, key: null);
      var submissions = dossier.Submissions.Values.Where(s => s.CanAccess);
      var result = new List<SubmissionModel>();
      foreach (var subItem in submissions)
      {
        // A submission without its own DossierType inherits the dossier's, so mixed dossiers are
        // licensed per submission.
        var dossierType = (!string.IsNullOrEmpty(subItem.DossierType) ? subItem.DossierType : dossier.DossierType);
        // EAEU submissions are always included. Every other type needs CheckLicenseMixDossier for
        // that type and the dossier's region.
        if (_licenseBusiness.CheckLicenseMixDossier(dossierType, dossier.Region) || dossierType == EAEU)
        {
          result.Add(
        new SubmissionModel()
        {
          SubmissionNumber = subItem.SequenceNumber,
          LastCachedDateFormat = subItem.LastCachedDate != DateTime.MinValue ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(subItem.LastCachedDate, timeZoneOfUser).ToString(dateTimeFormatOfUser) : null
        });
        }
      }
      return result;
    }
    /// <summary>
    /// Get struct data for widget dossier by status
    /// </summary>
    /// <returns>struct data</returns>

    public async Task<IEnumerable<Models.Dossiers.DossierByStatusModel>> GetReportDossierByStatus()
    {
      // Unfiltered counterpart of GetReportDossierByStatusWithRegion, with the same color rules:
      // saved colors by name, the default palette when none is saved, and no colors when the
      // dashboard has no widget settings.
      var dossiers = GetDataDossierGroupByStatus().ToList();

      using (var dasboardlProxy = GetDashboardFunc())
      {
        var widgetSetting = await dasboardlProxy.LoadWidgetSettings();
        if (widgetSetting.Length != 0)
        {
          var dossierByStatus = widgetSetting.FirstOrDefault(s => s.Name == DossierByStatusName);
          if (!string.IsNullOrEmpty(dossierByStatus?.Colors?.Replace("#", "")))
          {
            var stringJson = dossierByStatus?.Colors;
            var dossierColorModels = JsonConvert.DeserializeObject<List<Models.Dossiers.DossierByStatusColorModel>>(stringJson);
            if (dossierColorModels == null)
              return Enumerable.Empty<Models.Dossiers.DossierByStatusModel>();
            foreach (var item in dossierColorModels)
            {
              var dossier = dossiers.FirstOrDefault(x => x.StatusName.ToLower() == item.Name.ToLower());
              if (dossier != null)
              {
                dossier.Color = item.Color;
              }
            }
          }
          else
          {
            for (int i = 0; i < dossiers.Count; i++)
            {
              dossiers[i].Color = CommonHelper.DefaultColors[i];
            }
          }
        }
      }

      return await Task.FromResult(dossiers);
    }

    private IEnumerable<Models.Dossiers.DossierByStatusModel> GetDataDossierGroupByStatus()
    {
      // Raw rows from the status report query. An empty result returns early, before any feature
      // checks.
      var datas = GetDossierSearchBusiness().GetReportDossierByStatus();
      if (datas.Count == 0)
      {
        return Enumerable.Empty<Models.Dossiers.DossierByStatusModel>();
      }
      var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
      var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
      // Visible dossiers are grouped by WorkflowStatus. GetWFStatusName supplies both the display
      // name (Item1) and the sort order (Item2), and groups are ordered by that number.
      return datas.Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x)))
              .GroupBy(x => x.WorkflowStatus)
              .Select(x => new Models.Dossiers.DossierByStatusModel()
              {
                StatusName = StringLocalizerHelper.GetWFStatusName(x.Key).Item1,
                Order = StringLocalizerHelper.GetWFStatusName(x.Key).Item2,
                TotalDossier = x.Count()
              }).OrderBy(x => x.Order);
    }

    private IEnumerable<Models.Dossiers.DossierByStatusModel> GetDataDossierGroupByStatusWithRegion(string[] regionList)
    {
      // Same as GetDataDossierGroupByStatus except that rows are first cut down to exact matches
      // in regionList. The empty check then applies to the filtered rows.
      var datas = GetDossierSearchBusiness().GetReportDossierByStatus();
      datas = datas.Where(x => regionList.Contains(x.Region)).ToList();
      if (datas.Count == 0)
      {
        return Enumerable.Empty<Models.Dossiers.DossierByStatusModel>();
      }
      var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
      var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
      return datas.Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x)))
              .GroupBy(x => x.WorkflowStatus)
              .Select(x => new Models.Dossiers.DossierByStatusModel()
              {
                StatusName = StringLocalizerHelper.GetWFStatusName(x.Key).Item1,
                Order = StringLocalizerHelper.GetWFStatusName(x.Key).Item2,
                TotalDossier = x.Count()
              }).OrderBy(x => x.Order);
    }

    /// <summary>
    /// License test for dossiers that are not routed to the eStar or eCopy feature checks. Non-eCTD
    /// needs its subtype supported, eCTD and EAEU need the region's DTD supported, and eCTD4 needs
    /// the DTD keyed by "eCTD4" plus region. For example, region "EU" is checked as "eCTD4EU". Any
    /// other type is never licensed.
    /// </summary>
    private bool HasLicense(VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier)
    {
      if (dossier.DossierType == NonECTD && _licenseBusiness.IsSupportNonEctd(dossier.Subtype))
        return true;

      if ((dossier.DossierType == EAEU || dossier.DossierType == eCTD) && _licenseBusiness.GetDtdSupport(dossier.Region))
        return true;

      if (dossier.DossierType == eCTD4 && _licenseBusiness.GetDtdSupport(eCTD4 + dossier.Region))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Writes the dossier list layout for the logged-in user into that user's registry subkey. It
    /// creates the user and settings keys when missing, then persists everything with a single
    /// Save. It returns true whenever no exception is thrown.
    /// </summary>
    public bool SaveDossierListSetting(Models.DossierList.DossierListSetting dossierListSettings)
    {
      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.PreserveWhitespace = true;

      var registryFactory = _registryFactory.CreateRegistry(UserLogonFactoryKey);
      var username = _serviceHelper.LoginService.User.Name;
      // The key is opened read-only first and created only when absent, so an existing user key is
      // reused.
      var registryKeyOfUser = registryFactory.Users.OpenSubKey(username, false);
      if (registryKeyOfUser == null)
      {
        registryKeyOfUser = registryFactory.Users.CreateSubKey(username);
      }

      //Dossier List
      var registryKeyOfDossierListSetting = registryKeyOfUser.OpenSubKey(DossierListSettingKey, false);
      if (registryKeyOfDossierListSetting == null)
      {
        registryKeyOfDossierListSetting = registryKeyOfUser.CreateSubKey(DossierListSettingKey);
      }
      // The list-shaped settings are stored as JSON strings, which GetDossierListSetting reads
      // back with JsonToSetting. PageIndex and PageSize are stored as raw values and later cast
      // straight to int.
      registryKeyOfDossierListSetting.SetValue("Hidden", SettingToJson(dossierListSettings.Hidden));
      registryKeyOfDossierListSetting.SetValue("Filters", SettingToJson(dossierListSettings.Filters));
      registryKeyOfDossierListSetting.SetValue("Widths", SettingToJson(dossierListSettings.Widths));
      registryKeyOfDossierListSetting.SetValue("Sorts", SettingToJson(dossierListSettings.Sorts));
      registryKeyOfDossierListSetting.SetValue("Groups", SettingToJson(dossierListSettings.Groups));
      registryKeyOfDossierListSetting.SetValue("Positions", SettingToJson(dossierListSettings.Positions));
      registryKeyOfDossierListSetting.SetValue("Search", SettingToJson(dossierListSettings.SearchType));
      registryKeyOfDossierListSetting.SetValue("PageIndex", dossierListSettings.PageIndex);
      registryKeyOfDossierListSetting.SetValue("PageSize", dossierListSettings.PageSize);

      //save
      registryFactory.Save();

      return true;
    }

    private string SettingToJson(object T)
    {
      return JsonConvert.SerializeObject(T);
    }

    /// <summary>
    /// Reads the layout saved by SaveDossierListSetting for the logged-in user. Keys missing on
    /// first use are created, and every absent value falls back to a default.
    /// </summary>
    public Models.DossierList.DossierListSetting GetDossierListSetting()
    {
      Models.DossierList.DossierListSetting dossierListSetting = new Models.DossierList.DossierListSetting();

      var username = _serviceHelper.LoginService.User.Name;
      var registryFactory = _registryFactory.CreateRegistry(UserLogonFactoryKey);
      var registryKeyOfUser = registryFactory.Users.OpenSubKey(username, false);
      if (registryKeyOfUser == null)
      {
        registryKeyOfUser = registryFactory.Users.CreateSubKey(username);
      }

      //Dossier List
      var registryKeyOfDossierListSetting = registryKeyOfUser.OpenSubKey(DossierListSettingKey, false);
      if (registryKeyOfDossierListSetting == null)
      {
        registryKeyOfDossierListSetting = registryKeyOfUser.CreateSubKey(DossierListSettingKey);
      }

      // Missing paging values default to a page size of MAX_Dossier_List_Selection_Default (50)
      // and to page index 1.
      dossierListSetting.PageSize = (int)(registryKeyOfDossierListSetting.GetValue("PageSize") ?? MAX_Dossier_List_Selection_Default);
      dossierListSetting.PageIndex = (int)(registryKeyOfDossierListSetting.GetValue("PageIndex") ?? 1);
      // A missing value becomes "", which Json.NET deserializes to null, and the ?? then
      // substitutes an empty list. A never-saved user therefore gets empty collections rather than
      // nulls.
      dossierListSetting.Hidden = JsonToSetting<List<string>>(registryKeyOfDossierListSetting.GetValue("Hidden") ?? "") ?? new List<string>();
      dossierListSetting.Filters = JsonToSetting<List<Models.DossierList.Filter>>(registryKeyOfDossierListSetting.GetValue("Filters") ?? "") ?? new List<Models.DossierList.Filter>();
      dossierListSetting.Sorts = JsonToSetting<List<Models.DossierList.Sort>>(registryKeyOfDossierListSetting.GetValue("Sorts") ?? "") ?? new List<Models.DossierList.Sort>();
      dossierListSetting.Groups = JsonToSetting<List<Models.DossierList.Group>>(registryKeyOfDossierListSetting.GetValue("Groups") ?? "") ?? new List<Models.DossierList.Group>();
      dossierListSetting.Widths = JsonToSetting<List<Models.DossierList.Width>>(registryKeyOfDossierListSetting.GetValue("Widths") ?? "") ?? new List<Models.DossierList.Width>();
      dossierListSetting.Positions = JsonToSetting<List<string>>(registryKeyOfDossierListSetting.GetValue("Positions") ?? "") ?? new List<string>();
      dossierListSetting.SearchType = JsonToSetting<Models.DossierList.Search>(registryKeyOfDossierListSetting.GetValue("Search") ?? "") ?? new Models.DossierList.Search();

      return dossierListSetting;
    }

    /// <summary>
    /// json is converted with ToString, so callers must pass a non-null object. They do this with
    /// ?? "".
    /// </summary>
    private T JsonToSetting<T>(object json)
    {
      return JsonConvert.DeserializeObject<T>(json.ToString());
    }

    /// <summary>
    /// Builds the by-region export. It collects the visible dossiers in the requested regions,
    /// totals the four types per region, then writes either one HTML file or chunked xlsx/CSV
    /// files. It returns their paths.
    /// </summary>
    public async Task<IEnumerable<string>> ExportWidgetDossierByRegion(Models.Dossiers.ExportDossierByRegionRequest request, Dictionary<string, string> ViewerLocalizer)
    {
      return await Task.Run(() =>
      {
        List<string> result = new List<string>();
        //Check Feature
        var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
        var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
        // Each export gets its own GUID-named folder under the session folder, so concurrent
        // exports cannot overwrite each other's files.
        var sessionFolderPath = _serviceHelper.LoginService.SessionFolder;
        var exportUid = Guid.NewGuid().ToString();
        var sessionTempPath = Path.Combine(sessionFolderPath, exportUid);
        Directory.CreateDirectory(sessionTempPath);
        // Without a review-and-edit workflow level, every exported status shows "NA".
        bool isHaveWFPrivilege = IsHaveWorkflowPrivilege();

        //Filter dossier list by Region
        var regionList = request.Regions.Select(region => region == "Unknown" ? "--" : region).ToList();
        // Region names are wrapped in single quotes and joined into a parenthesized list, with
        // embedded quotes doubled. For example, ["EU", "O'X"] becomes "('EU', 'O''X')".
        var paraList = "(" + string.Join(", ", regionList.Select(t => $"\'{t?.Replace("'", "''")}\'")) + ")";
        // Status is "NA" without workflow rights, "None" for Non-eCTD dossiers, and the localized
        // workflow status otherwise. The URL is HostName without trailing slashes, then "/", then
        // the encrypted URL. Rows are sorted by region, then by dossier name.
        var dossier_list = GetAllDossierByExport(paraList).Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x))).AsParallel()
      .Select(item => new Models.Dossiers.DossierByRegionModel
      {
        Region = item.Region,
        DossierName = item.Name,
        DossierType = item.DossierType,
        SequenceNumber = item.SequenceCount,
        RepositoryName = item.RepositoryOrConnectionName,
        Status = !isHaveWFPrivilege ? "NA" : item.DossierType == NonECTD ? "None" : StringLocalizerHelper.GetWFStatusName(item.WorkflowStatus).Item1,
        URL = request.HostName.TrimEnd('/') + "/" + item.EncryptedUrl
      })
      .OrderBy(x => x.Region)
      .ThenBy(x => x.DossierName).ToList();


        //Group dossier by Region => cal total of dossier by type (eCTD, eCTD4, EAEU, Non-eCTD)
        List<Models.Dossiers.RegionTypeWidget> regionTypeList = new List<Models.Dossiers.RegionTypeWidget>();
        // GroupBy keeps first-appearance order, and dossier_list is already sorted by region, so
        // the summary rows come out in region order. The region key is used as stored.
        var dossierListGroupByRegionName = dossier_list.GroupBy(item => item.Region).ToList();
        if (dossierListGroupByRegionName.Count > 0)
        {
          for (int i = 0; i < dossierListGroupByRegionName.Count(); i++)
          {
            var item = dossierListGroupByRegionName.ElementAt(i);

            var regionByType = item.GroupBy(x => x.DossierType).ToList();
            Models.Dossiers.RegionTypeWidget regionType = new Models.Dossiers.RegionTypeWidget
            {
              Name = item.Key,
              EAEU = item.Count(x => x.DossierType == EAEU),
              ECTD = item.Count(x => x.DossierType == eCTD),
              ECTD4 = item.Count(x => x.DossierType == eCTD4),
              NonECTD = item.Count(x => x.DossierType == NonECTD),
            };
            regionTypeList.Add(regionType);
          }
        }

        //fileName
        var fileName = "Dossier by Region";

        // The export type is compared case-insensitively. "HTML" gives a single file, and any
        // other value goes down the spreadsheet path.
        if (request.ExportType.ToUpper().Equals("HTML"))
        {
          var combineString = BuildHTMLString(dossier_list, regionTypeList, request.ImageChart);
          var filePath = FileNameExport(sessionTempPath, fileName, ".html");

          ExportToHTMLFile(combineString, filePath);
          result.Add(filePath);
        }
        else
        {
          //headers
          List<string> headers = new List<string>
                    {
                        ViewerLocalizer["region"],ViewerLocalizer["total-ectd"],ViewerLocalizer["total-ectd4"],ViewerLocalizer["total-eaeu"],ViewerLocalizer["total-nonectd"],
                        "",ViewerLocalizer["region"], ViewerLocalizer["dossier-name"],ViewerLocalizer["dossier-type"],ViewerLocalizer["sequence"],ViewerLocalizer["repository-name"],ViewerLocalizer["status"],ViewerLocalizer["dossier-url"]
                    };
          //list total mapping column
          var totalDataMapping = new Dictionary<int, Func<Models.Dossiers.RegionTypeWidget, string>>
                    {
                        { 0,d=>d.Name },
                        { 1,d=>d.ECTD.ToString() },
                        { 2,d=>d.ECTD4.ToString() },
                        { 3,d=>d.EAEU.ToString() },
                        { 4,d=>d.NonECTD.ToString()},
                    };
          //dossier list mapping column
          Dictionary<int, Func<Models.Dossiers.DossierByRegionModel, string>> dataMapping = new Dictionary<int, Func<Models.Dossiers.DossierByRegionModel, string>>{
                      { 0,d=>d.Region },
                      { 1,d=>d.DossierName },
                      { 2,d=>d.DossierType },
                      { 3,d=>d.SequenceNumber.ToString()},
                      { 4,d=>d.RepositoryName},
                      { 5,d=>d.Status},
                      { 6,d=>d.URL },
                  };

          // The spreadsheet helper splits the detail rows into files of at most LimitRowExport
          // rows each and returns every file path it wrote.
          result.AddRange(ExportDossierToExcelCsvFile<Models.Dossiers.RegionTypeWidget>(dossier_list, sessionTempPath, regionTypeList, request.ExportType.ToUpper(), fileName, headers, dataMapping, totalDataMapping, ViewerLocalizer));
        }
        return result;
      });
    }

    /// <summary>
    /// By-type version of the widget export. Its filtering, status and URL rules are the same as in
    /// ExportWidgetDossierByRegion, but rows are sorted by dossier type, then by name.
    /// </summary>
    public async Task<IEnumerable<string>> ExportWidgetDossierByType(Models.Dossiers.ExportDossierByTypeRequest request, Dictionary<string, string> ViewerLocalizer)
    {
      return await Task.Run(() =>
      {
        List<string> result = new List<string>();
        //Check Feature
        var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
        var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
        var sessionFolderPath = _serviceHelper.LoginService.SessionFolder;
        var exportUid = Guid.NewGuid().ToString();
        var sessionTempPath = Path.Combine(sessionFolderPath, exportUid);
        Directory.CreateDirectory(sessionTempPath);
        bool isHaveWFPrivilege = IsHaveWorkflowPrivilege();
        //Filter dossier list by Region
        var regionList = request.Regions.Select(region => region == "Unknown" ? "--" : region).ToList();
        var paraList = "(" + string.Join(", ", regionList.Select(t => $"\'{t?.Replace("'", "''")}\'")) + ")";
        var dossier_list = GetAllDossierByExport(paraList).Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x))).AsParallel()
      .Select(item => new Models.Dossiers.DossierByRegionModel
      {
        Region = item.Region,
        DossierName = item.Name,
        DossierType = item.DossierType,
        SequenceNumber = item.SequenceCount,
        RepositoryName = item.RepositoryOrConnectionName,
        Status = !isHaveWFPrivilege ? "NA" : item.DossierType == NonECTD ? "None" : StringLocalizerHelper.GetWFStatusName(item.WorkflowStatus).Item1,
        URL = request.HostName.TrimEnd('/') + "/" + item.EncryptedUrl
      })
      .OrderBy(x => x.DossierType)
      .ThenBy(x => x.DossierName).ToList();


        //Group dossier by Type => cal total of dossier by type
        List<Models.Dossiers.DossierTypeWidget> dossierTypeList = new List<Models.Dossiers.DossierTypeWidget>();
        // Grouping here uses DossierType alone, so eStar and eCopy dossiers are both counted under
        // Non-eCTD, unlike the by-type card, which splits them by subtype.
        var dossierListGroupByRegionName = dossier_list.GroupBy(item => item.DossierType).ToList();
        if (dossierListGroupByRegionName.Count > 0)
        {
          for (int i = 0; i < dossierListGroupByRegionName.Count(); i++)
          {
            var item = dossierListGroupByRegionName.ElementAt(i);

            Models.Dossiers.DossierTypeWidget dossierType = new Models.Dossiers.DossierTypeWidget
            {
              Index = i + 1,
              Name = item.Key,
              Total = item.Count()
            };
            dossierTypeList.Add(dossierType);
          }
        }

        //fileName
        var fileName = "Dossier by Type";

        if (request.ExportType.ToUpper().Equals("HTML"))
        {
          var combineString = BuildHTMLStringDossierByType(dossier_list, dossierTypeList, request.ImageChart);
          var filePath = FileNameExport(sessionTempPath, fileName, ".html");

          ExportToHTMLFile(combineString, filePath);
          result.Add(filePath);
        }
        else
        {
          //headers
          List<string> headers = new List<string>
                    {
                        "#","Type","Total","",ViewerLocalizer["dossier-type"],ViewerLocalizer["dossier-name"],ViewerLocalizer["region"], ViewerLocalizer["sequence"],ViewerLocalizer["repository-name"],ViewerLocalizer["status"],ViewerLocalizer["dossier-url"]
                    };
          //list total mapping column
          var totalDataMapping = new Dictionary<int, Func<Models.Dossiers.DossierTypeWidget, string>>
                    {
                        { 0,d=>d.Index.ToString() },
                        { 1,d=>d.Name },
                        { 2,d=>d.Total.ToString() },
                    };
          //dossier list mapping column
          Dictionary<int, Func<Models.Dossiers.DossierByRegionModel, string>> dataMapping = new Dictionary<int, Func<Models.Dossiers.DossierByRegionModel, string>>{
                      { 0,d=>d.DossierType },
                      { 1,d=>d.DossierName },
                      { 2,d=>d.Region },
                      { 3,d=>d.SequenceNumber.ToString()},
                      { 4,d=>d.RepositoryName},
                      { 5,d=>d.Status},
                      { 6,d=>d.URL },
                  };

          result.AddRange(ExportDossierToExcelCsvFile<Models.Dossiers.DossierTypeWidget>(dossier_list, sessionTempPath, dossierTypeList, request.ExportType.ToUpper(), fileName, headers, dataMapping, totalDataMapping, ViewerLocalizer));
        }
        return result;
      });
    }

    /// <summary>
    /// True for any review-and-edit workflow level other than None.
    /// </summary>
    private bool IsHaveWorkflowPrivilege()
    {
      return _privBusiness.GetReviewAndEditWorkflow() != Models.Admin.ReviewAndEditWorkflow.None;
    }

    /// <summary>
    /// Splits the detail rows across as many files as LimitRowExport requires, writing at most two
    /// files at once. Each file repeats the full summary list.
    /// </summary>
    private List<string> ExportDossierToExcelCsvFile<T>(List<Models.Dossiers.DossierByRegionModel> dossierList, string sessionTempPath, List<T> regionType, string exportType, string fileName, List<string> headers, Dictionary<int, Func<Models.Dossiers.DossierByRegionModel, string>> dataMapping, Dictionary<int, Func<T, string>> totaDataMapping, Dictionary<string, string> ViewerLocalizer)
    {
      List<string> result = new List<string>();

      // The larger of the detail count and the summary count decides the file count. With both
      // empty, totalFiles is 0 and an empty list is returned.
      int totalRows = Math.Max(dossierList.Count, regionType.Count);
      // Ceiling division. For example, 2,500,000 rows with a limit of 1,048,576 gives (2,500,000 +
      // 1,048,575) / 1,048,576 = 3 files.
      int totalFiles = (totalRows + LimitRowExport - 1) / LimitRowExport;
      // Only "EXCEL" gives xlsx. Every other non-HTML type is written as CSV.
      string extension = exportType.Equals("EXCEL") ? "xlsx" : "csv";
      List<int> fileIndices = new List<int>();
      for (int i = 0; i < totalFiles; i++)
      {
        fileIndices.Add(i);
      }

      Parallel.ForEach(fileIndices, new ParallelOptions { MaxDegreeOfParallelism = 2 }, i =>
      {
        // A single-file export has no suffix. Multi-file exports get _000, _001 and so on, which
        // keeps their names distinct even though all chunks share the same per-second timestamp.
        string segement = totalRows <= LimitRowExport ? "" : "_" + i.ToString().PadLeft(3, '0');
        string filePath = FileNameExport(sessionTempPath, fileName, segement + "." + extension);
        // Chunk i holds rows i*limit up to but not including (i+1)*limit. The final chunk may be
        // short or, when the summary list is the longer one, empty.
        List<Models.Dossiers.DossierByRegionModel> dossierListChunk = dossierList.Skip(i * LimitRowExport).Take(LimitRowExport).ToList();
        if (exportType.Equals("EXCEL"))
        {
          var files = ProcessExportExcel(dossierListChunk, regionType, filePath, headers, dataMapping, totaDataMapping);
          // List<T> is not thread-safe, so appends from the parallel workers are serialized. The
          // returned order follows completion order, not chunk index.
          lock (result) { result.AddRange(files); }
        }
        else
        {
          var files = ProcessExportCsv(dossierListChunk, regionType, filePath, headers, dataMapping, totaDataMapping);
          lock (result) { result.AddRange(files); }
        }
      });

      return result;
    }
    private List<string> ProcessExportCsv<T>(List<Models.Dossiers.DossierByRegionModel> dossierList, List<T> regionType, string filePath, List<string> headers, Dictionary<int, Func<Models.Dossiers.DossierByRegionModel, string>> dataMapping, Dictionary<int, Func<T, string>> totaDataMapping)
    {
      // A new helper is created per call, so parallel chunks never share an ExportHelper instance.
      ExportHelper exportHelper = new ExportHelper();
      return exportHelper.ExportToCsv<Models.Dossiers.DossierByRegionModel, T>(dossierList, filePath, headers, dataMapping, regionType, totaDataMapping);
    }
    private List<string> ProcessExportExcel<T>(List<Models.Dossiers.DossierByRegionModel> dossierList, List<T> regionType, string filePath, List<string> headers, Dictionary<int, Func<Models.Dossiers.DossierByRegionModel, string>> dataMapping, Dictionary<int, Func<T, string>> totaDataMapping)
    {
      ExportHelper exportHelper = new ExportHelper();
      return exportHelper.ExportToExcel<Models.Dossiers.DossierByRegionModel, T>(dossierList, filePath, headers, dataMapping, regionType, totaDataMapping);
    }


    /// <summary>
    /// Appends a local timestamp (yyyyMMdd_HHmmss) to the base name. The extension argument may
    /// carry a chunk suffix in front of the dot.
    /// </summary>
    private string FileNameExport(string sessionTemPath, string fileName, string extension)
    {
      string now = DateTime.Now.ToString("yyyyMMdd_HHmmss");
      return Path.Combine(sessionTemPath, fileName + "_" + now + extension);
    }

    private void ExportToHTMLFile(string HTMLItem, string filePath)
    {
      StringBuilder sb = new StringBuilder(HTMLItem);
      // Overwrites any existing file and writes UTF-8 text.
      using (var file = new StreamWriter(filePath, false, Encoding.UTF8))
      {
        file.Write(sb.ToString());
      }
    }
    /// <summary>
    /// Builds an HTML page for the by-region export: a title, the chart image when given, a summary
    /// table with one row per region, then a detail table with one row per dossier.
    /// </summary>
    private string BuildHTMLString(List<Models.Dossiers.DossierByRegionModel> dossierList, List<Models.Dossiers.RegionTypeWidget> regionType, string imageChart)
    {
      StringBuilder sb = new StringBuilder();
      List<Models.Dossiers.TotalByRegionModel> regionColumns = new List<Models.Dossiers.TotalByRegionModel>
      {
        new Models.Dossiers.TotalByRegionModel{ Field="Name", Title="Region" },
        new Models.Dossiers.TotalByRegionModel{ Field="ECTD", Title="Total of eCTD" },
        new Models.Dossiers.TotalByRegionModel{ Field="ECTD4", Title="Total of eCTD4" },
        new Models.Dossiers.TotalByRegionModel{ Field="EAEU", Title="Total of EAEU" },
        new Models.Dossiers.TotalByRegionModel{ Field="NonECTD", Title="Total of Non-eCTD" },
      };
      sb.Append("<div><p style=\"font-weight: bold;text-align: left;margin-right: auto;margin-left: auto;width: 80%;\">Dossier By Region</p></div>");
      if (!string.IsNullOrEmpty(imageChart))
      {
        // imageChart is placed unchanged as the img src.
        sb.Append("<div style=\"display: block;margin-left: auto;margin-right: auto;width: 80vw;height: 52vh;\"><img style=\"width: 100%;height: 100%\" src=\"" + @imageChart + "\" alt=\"Dossier by Region\" /></div>");
      }
      sb.Append("<table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");
      string headerRegion = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
      foreach (var col in regionColumns)
      {
        headerRegion += "<th style=\"border: 1px solid black;\">" + col.Title + "</th>";
      }
      headerRegion += "</tr>";
      sb.Append(headerRegion);

      foreach (var item in regionType)
      {
        string rowRegion = "<tr>";
        foreach (var col in regionColumns)
        {
          // Cell values are read by reflection from the property named in Field. A name with no
          // matching property gives an empty cell instead of an error.
          var value = typeof(Models.Dossiers.RegionTypeWidget).GetProperty(col.Field)?.GetValue(item, null)?.ToString() ?? string.Empty;
          value = value.Replace("\"", "\"\"");
          if (value.Contains("\"") || value.Contains(",") || value.Contains("\n"))
          {
            value = "\"" + value + "\"";
          }
          rowRegion += "<td style=\"border: 1px solid black;text-align: center;\">" + value + "</td>";
        }
        rowRegion += "</tr>";
        sb.Append(rowRegion);
      }
      sb.Append("</table>");
      sb.Append("<div><p style=\"font-weight: bold;text-align: left;margin-right: auto;margin-left: auto;width: 80%;\">Dossier Details</p></div>");
      sb.Append("<table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");
      //Table data
      List<Models.Dossiers.TotalByRegionModel> dossierColumns = new List<Models.Dossiers.TotalByRegionModel>
      {
        new Models.Dossiers.TotalByRegionModel{ Field="Region", Title="Region" },
        new Models.Dossiers.TotalByRegionModel{ Field="DossierName", Title="Dossier Name" },
        new Models.Dossiers.TotalByRegionModel{ Field="DossierType", Title="Dossier Type" },
        new Models.Dossiers.TotalByRegionModel{ Field="SequenceNumber", Title="Sequence Number" },
        new Models.Dossiers.TotalByRegionModel{ Field="RepositoryName", Title="Repository Name" },
        new Models.Dossiers.TotalByRegionModel{ Field="Status", Title="Status" },
      };
      headerRegion = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
      foreach (var col in dossierColumns)
      {
        headerRegion += "<th style=\"border: 1px solid black;\">" + col.Title + "</th>";
      }
      headerRegion += "</tr>";
      sb.Append(headerRegion);
      List<string> lines = new List<string>();
      foreach (var item in dossierList)
      {
        string rowRegion = "<tr>";
        foreach (var col in dossierColumns)
        {
          var value = typeof(Models.Dossiers.DossierByRegionModel).GetProperty(col.Field)?.GetValue(item, null)?.ToString() ?? string.Empty;
          value = value.Replace("\"", "\"\"");
          if (value.Contains("\"") || value.Contains(",") || value.Contains("\n"))
          {
            value = "\"" + value + "\"";
          }
          // The dossier name cell becomes a link to the row's URL, opening in a new tab. URL has
          // no column of its own in the HTML table.
          if (col.Field == "DossierName")
          {
            var urlValue = typeof(Models.Dossiers.DossierByRegionModel).GetProperty("URL")?.GetValue(item, null)?.ToString() ?? string.Empty;
            rowRegion += $"<td style=\"border: 1px solid black;text-align: center;\"><a href=\"{urlValue}\" target=\"_blank\">{value}</a></td>";
          }
          else
          {
            rowRegion += "<td style=\"border: 1px solid black;text-align: center;\">" + value + "</td>";
          }
        }
        rowRegion += "</tr>";
        lock (lines) { lines.Add(rowRegion); }
      }

      // Detail rows are joined with newlines and added after the header row, inside the second
      // table.
      string results = String.Join(Environment.NewLine, lines);
      sb.AppendLine(results);

      sb.Append("</table>");
      return sb.ToString();
    }

    /// <summary>
    /// A one-item iterator, so MaxRecordsConfig is read only when the caller enumerates it.
    /// </summary>
    public IEnumerable<int> GetMaxDossierListSelectConfig()
    {
      yield return MaxRecordsConfig;
    }

    /// <summary>
    /// Exports the dossiers picked in the list to a single xlsx file and audits the export. Rows
    /// are sorted by dossier name, then by region.
    /// </summary>
    public async Task<IEnumerable<string>> ExportDossierList(Models.Dossiers.DossierListExportRequest request, IStringLocalizer ViewerLocalizer)
    {
      var result = new List<string>();
      var dossierList = new List<Models.Dossiers.DossierListExportModel>();
      //Export selected
      var listDossierSelected = new List<Models.Dossiers.DossierListExportModel>();
      // Dossiers are looked up by key. A null result leaves the list empty, and an xlsx file is
      // still produced.
      var dossierListMapper = _dossierService.GetDossierListByIDs(request.DossierKeyList, request.HostName);
      bool isHaveWFPrivilege = IsHaveWorkflowPrivilege();
      if (dossierListMapper != null)
      {
        foreach (var item in dossierListMapper)
        {
          var dossierListExport = new Models.Dossiers.DossierListExportModel();
          dossierListExport.DossierName = item.Name;
          dossierListExport.Region = item.Region;
          dossierListExport.RepositoryName = item.RepositoryOrConnectionName;
          dossierListExport.Sequence = item.SequenceCount.ToString();
          dossierListExport.Status = !isHaveWFPrivilege ? "NA" : item.DossierType == NonECTD ? "None" : StringLocalizerHelper.GetWFStatusName(item.WorkflowStatus).Item1;
          dossierListExport.DossierType = item.DossierType;
          dossierListExport.DossierURL = item.EncryptedUrl;
          dossierList.Add(dossierListExport);
        }

        listDossierSelected = dossierList.OrderBy(dossier => dossier.DossierName).ThenBy(x => x.Region).ToList();
      }
      var headers = new List<string>
                {
                    ViewerLocalizer["dossier-name"].Value, ViewerLocalizer["region"].Value, ViewerLocalizer["dossier-type"].Value, ViewerLocalizer["sequence"].Value, ViewerLocalizer["repository-name"].Value, ViewerLocalizer["status"].Value, ViewerLocalizer["dossier-url"].Value
                };
      // The total section is empty here, so the file contains only the detail rows. The mapping
      // named totalDataMapping is passed as the row mapping.
      var totalHeaders = new List<Models.Dossiers.DossierListExportModel>();
      Dictionary<int, Func<Models.Dossiers.DossierListExportModel, string>> totalDataMapping = new Dictionary<int, Func<Models.Dossiers.DossierListExportModel, string>>{
                      { 0,d=>d.DossierName },
                      { 1,d=>d.Region },
                      { 2,d=>d.DossierType },
                      { 3,d=>d.Sequence },
                      { 4,d=>d.RepositoryName},
                      { 5,d=>d.Status},
                      { 6,d=>d.DossierURL },
                  };
      result = ExportToFileType(listDossierSelected, _serviceHelper.LoginService.SessionFolder, "DossierList", totalDataMapping, headers, "xlsx", totalHeaders);
      // The audit records how many keys were requested, not how many rows were exported.
      if (result != null)
      {
        string[] parameterArr = new string[] { request.DossierKeyList.Count().ToString() };
        AuditTrailEntity audit = new AuditTrailEntity()
        {
          ActionType = VELTATIA.TRS.Viewer.Entity.ActionType.Export,
          AuditDateTime = DateTime.Now,
          Description = "export-dossier-list",
          ObjectType = VELTATIA.TRS.Viewer.Entity.ObjectType.Dossier,
          UserName = CurrentUser.FullName,
          Parameters = string.Join(",", parameterArr)
        };
        DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e => e.Add(audit));
      }
      return result;
    }

    /// <summary>
    /// Builds the same quoted, parenthesized region list as the widget exports. For example, ["EU"]
    /// gives "('EU')". The region names are used as given, without the "Unknown" mapping.
    /// </summary>
    public int CountNumberRecordsExport(List<string> regionList)
    {
      var paraList = "(" + string.Join(", ", regionList.Select(t => $"\'{t?.Replace("'", "''")}\'")) + ")";
      return GetNumberRecordsForExport(paraList);
    }
    /// <summary>
    /// By-status version of the widget export. Rows are sorted by the computed Status text, so the
    /// "NA" and "None" values group together with the real statuses.
    /// </summary>
    public async Task<IEnumerable<string>> ExportWidgetDossierByStatus(Models.Dossiers.ExportDossierByStatusRequest request, Dictionary<string, string> ViewerLocalizer)
    {
      return await Task.Run(() =>
      {
        List<string> result = new List<string>();
        //Check Feature
        var eStarPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
        var eCopyPrivilege = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
        var sessionFolderPath = _serviceHelper.LoginService.SessionFolder;
        var exportUid = Guid.NewGuid().ToString();
        var sessionTempPath = Path.Combine(sessionFolderPath, exportUid);
        Directory.CreateDirectory(sessionTempPath);
        bool isHaveWFPrivilege = IsHaveWorkflowPrivilege();
        //Filter dossier list by Region
        var regionList = request.Regions.Select(region => region == "Unknown" ? "--" : region).ToList();
        var paraList = "(" + string.Join(", ", regionList.Select(t => $"\'{t?.Replace("'", "''")}\'")) + ")";
        var dossier_list = GetAllDossierByExport(paraList).Where(x => (x.DossierType == NonECTD && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase)) ? eStarPrivilege : ((x.DossierType == NonECTD && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase)) ? eCopyPrivilege : HasLicense(x))).AsParallel()
      .Select(item => new Models.Dossiers.DossierByRegionModel
      {
        Region = item.Region,
        DossierName = item.Name,
        DossierType = item.DossierType,
        SequenceNumber = item.SequenceCount,
        RepositoryName = item.RepositoryOrConnectionName,
        Status = !isHaveWFPrivilege ? "NA" : item.DossierType == NonECTD ? "None" : StringLocalizerHelper.GetWFStatusName(item.WorkflowStatus).Item1,
        URL = request.HostName.TrimEnd('/') + "/" + item.EncryptedUrl
      })
      .OrderBy(x => x.Status)
      .ThenBy(x => x.DossierName).ToList();


        //Group dossier by Status 
        List<Models.Dossiers.DossierByStatusModel> statusType = new List<Models.Dossiers.DossierByStatusModel>();
        // Rows arrive sorted by status, and GroupBy keeps that order, so Index 1 is the
        // alphabetically first status.
        var dossierListGroupByRegionName = dossier_list.GroupBy(item => item.Status).ToList();
        if (dossierListGroupByRegionName.Count > 0)
        {
          for (int i = 0; i < dossierListGroupByRegionName.Count(); i++)
          {
            var item = dossierListGroupByRegionName.ElementAt(i);

            Models.Dossiers.DossierByStatusModel dossierType = new Models.Dossiers.DossierByStatusModel
            {
              Index = i + 1,
              StatusName = item.Key,
              TotalDossier = item.Count()
            };
            statusType.Add(dossierType);
          }
        }

        //fileName
        var fileName = "Dossier by Status";

        if (request.ExportType.ToUpper().Equals("HTML"))
        {
          var combineString = BuildHTMLStringDossierByStatus(dossier_list, statusType, request.ImageChart);
          var filePath = FileNameExport(sessionTempPath, fileName, ".html");

          ExportToHTMLFile(combineString, filePath);
          result.Add(filePath);
        }
        else
        {
          //headers
          List<string> headers = new List<string>
                    {
                        "#","Status","Total of Dossiers","",ViewerLocalizer["status"],ViewerLocalizer["dossier-name"],ViewerLocalizer["dossier-type"],ViewerLocalizer["region"], ViewerLocalizer["sequence"],ViewerLocalizer["repository-name"],ViewerLocalizer["dossier-url"]
                    };
          //list total mapping column
          var totalDataMapping = new Dictionary<int, Func<Models.Dossiers.DossierByStatusModel, string>>
                    {
                        { 0,d=>d.Index.ToString() },
                        { 1,d=>d.StatusName },
                        { 2,d=>d.TotalDossier.ToString() },
                    };
          //dossier list mapping column
          Dictionary<int, Func<Models.Dossiers.DossierByRegionModel, string>> dataMapping = new Dictionary<int, Func<Models.Dossiers.DossierByRegionModel, string>>{
                      { 0,d=>d.Status },
                      { 1,d=>d.DossierName },                      
                      { 2,d=>d.DossierType },
                      { 3,d=>d.Region },
                      { 4,d=>d.SequenceNumber.ToString()},
                      { 5,d=>d.RepositoryName},
                      { 6,d=>d.URL },
                  };

          result.AddRange(ExportDossierToExcelCsvFile<Models.Dossiers.DossierByStatusModel>(dossier_list, sessionTempPath, statusType, request.ExportType.ToUpper(), fileName, headers, dataMapping, totalDataMapping, ViewerLocalizer));
        }
        return result;
      });
    }
    /// <summary>
    /// Same layout as BuildHTMLString, but the summary shows status name and total. The detail
    /// table leads with Status and has no status column at the end.
    /// </summary>
    private string BuildHTMLStringDossierByStatus(List<Models.Dossiers.DossierByRegionModel> dossierList, List<Models.Dossiers.DossierByStatusModel> statusType, string imageChart)
    {
      StringBuilder sb = new StringBuilder();
      List<Models.Dossiers.TotalByRegionModel> regionColumns = new List<Models.Dossiers.TotalByRegionModel>
      {
        new Models.Dossiers.TotalByRegionModel{ Field="StatusName", Title="Status" },
        new Models.Dossiers.TotalByRegionModel{ Field="TotalDossier", Title="Total of Dossiers" },
      };
      sb.Append("<div><p style=\"font-weight: bold;text-align: left;margin-right: auto;margin-left: auto;width: 80%;\">Dossier By Status</p></div>");
      if (!string.IsNullOrEmpty(imageChart))
      {
        sb.Append("<div style=\"display: block;margin-left: auto;margin-right: auto;width: 80vw;height: 52vh;\"><img style=\"width: 100%;height: 100%\" src=\"" + @imageChart + "\" alt=\"Dossier by Region\" /></div>");
      }
      sb.Append("<table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");
      string headerRegion = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
      foreach (var col in regionColumns)
      {
        headerRegion += "<th style=\"border: 1px solid black;\">" + col.Title + "</th>";
      }
      headerRegion += "</tr>";
      sb.Append(headerRegion);

      foreach (var item in statusType)
      {
        string rowRegion = "<tr>";
        foreach (var col in regionColumns)
        {
          var value = typeof(Models.Dossiers.DossierByStatusModel).GetProperty(col.Field)?.GetValue(item, null)?.ToString() ?? string.Empty;
          value = value.Replace("\"", "\"\"");
          if (value.Contains("\"") || value.Contains(",") || value.Contains("\n"))
          {
            value = "\"" + value + "\"";
          }
          rowRegion += "<td style=\"border: 1px solid black;text-align: center;\">" + value + "</td>";
        }
        rowRegion += "</tr>";
        sb.Append(rowRegion);
      }
      sb.Append("</table>");
      sb.Append("<div><p style=\"font-weight: bold;text-align: left;margin-right: auto;margin-left: auto;width: 80%;\">Dossier Details</p></div>");
      sb.Append("<table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");
      List<Models.Dossiers.TotalByRegionModel> dossierColumns = new List<Models.Dossiers.TotalByRegionModel>
      {
        new Models.Dossiers.TotalByRegionModel{ Field="Status", Title="Status" },
        new Models.Dossiers.TotalByRegionModel{ Field="DossierName", Title="Dossier Name" },
        new Models.Dossiers.TotalByRegionModel{ Field="DossierType", Title="Dossier Type" },
        new Models.Dossiers.TotalByRegionModel{ Field="Region", Title="Region" },
        new Models.Dossiers.TotalByRegionModel{ Field="SequenceNumber", Title="Sequence Number" },
        new Models.Dossiers.TotalByRegionModel{ Field="RepositoryName", Title="Repository Name" },
      };
      headerRegion = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
      foreach (var col in dossierColumns)
      {
        headerRegion += "<th style=\"border: 1px solid black;\">" + col.Title + "</th>";
      }
      headerRegion += "</tr>";
      sb.Append(headerRegion);
      List<string> lines = new List<string>();
      foreach (var item in dossierList)
      {
        string rowRegion = "<tr>";
        foreach (var col in dossierColumns)
        {
          var value = typeof(Models.Dossiers.DossierByRegionModel).GetProperty(col.Field)?.GetValue(item, null)?.ToString() ?? string.Empty;
          value = value.Replace("\"", "\"\"");
          if (value.Contains("\"") || value.Contains(",") || value.Contains("\n"))
          {
            value = "\"" + value + "\"";
          }
          if (col.Field == "DossierName")
          {
            var urlValue = typeof(Models.Dossiers.DossierByRegionModel).GetProperty("URL")?.GetValue(item, null)?.ToString() ?? string.Empty;
            rowRegion += $"<td style=\"border: 1px solid black;text-align: center;\"><a href=\"{urlValue}\" target=\"_blank\">{value}</a></td>";
          }
          else
          {
            rowRegion += "<td style=\"border: 1px solid black;text-align: center;\">" + value + "</td>";
          }
        }
        rowRegion += "</tr>";
        lines.Add(rowRegion);
      }
      string results = String.Join(Environment.NewLine, lines);
      sb.AppendLine(results);
      sb.Append("</table>");
      return sb.ToString();
    }
    /// <summary>
    /// Collects the selected dossiers plus every user and group eligible to receive them by email,
    /// for the send-dossier dialog. Users and groups are returned as anonymous objects tagged with
    /// Type "User" or "Group".
    /// </summary>
    public async Task<Models.Dossiers.SendDossierResponse> GetUserGroupSendMailDossier(Models.Dossiers.SendDossierUrlRequest request)
    {
      Models.Dossiers.SendDossierResponse response = new Models.Dossiers.SendDossierResponse
      {
        DossiersURL = new List<Models.Dossiers.DossierListExportModel>(),
        AllGroupsUsers = new ArrayList()
      };
      string username = string.Empty;
      bool isHaveWFPrivilege = IsHaveWorkflowPrivilege();
      List<Models.Dossiers.DossierListExportModel> dossierList = new List<Models.Dossiers.DossierListExportModel>();
      var dossierListMapper = _dossierService.GetDossierListByIDs(request.DossierKeys, request.HostName);
      if (dossierListMapper != null)
      {
        foreach (var item in dossierListMapper)
        {
          var dossierListExport = new Models.Dossiers.DossierListExportModel();
          dossierListExport.DossierName = item.Name;
          dossierListExport.Region = item.Region;
          dossierListExport.RepositoryName = item.RepositoryOrConnectionName;
          dossierListExport.Sequence = item.SequenceCount.ToString();
          dossierListExport.Status = !isHaveWFPrivilege ? "NA" : item.DossierType == NonECTD ? "None" : StringLocalizerHelper.GetWFStatusName(item.WorkflowStatus).Item1;
          dossierListExport.DossierType = item.DossierType;
          dossierListExport.DossierURL = item.EncryptedUrl;
          dossierList.Add(dossierListExport);
        }
      }
      // Dossier rows use the same status and URL rules as the exports and are sorted by name, then
      // by region.
      response.DossiersURL = dossierList.OrderBy(dossier => dossier.DossierName).ThenBy(x => x.Region).ToList();
      var users = velvoVoUser.GetUsers(false);
      foreach (var item in users)
      {
        if (item != null && item.DataModel != null)
        {
          // A user qualifies only when not deleted, with bit 256 of Status clear, and with an
          // email. Any user failing one of these is left out.
          if (item.DataModel.IsDeleted == 0 && (item.Status & 256) == 0)
          {
            if (!string.IsNullOrEmpty(item.DataModel.Email))
            {
              username = item.Name;
              dynamic dynam = new { ID = item.ID, Type = "User", Name = username, Email = item.DataModel.Email};
              response.AllGroupsUsers.Add(dynam);
            }
          }
        }
      }
      var result = velvoVoGroup.GetUserGroups();
      foreach (var item in result)
      {
        if (item is UserGroup)
        {
          UserGroup _item = item as UserGroup;
          // Groups with bit 256 of Status set are skipped, along with all their members.
          if ((_item.Status & 256) == 0)
          {
            List<dynamic> groupUserList = new List<dynamic>();
            var currentGroup = velvoVoGroup.GetUserGroup(_item.ID);
            // Members are loaded from a freshly fetched copy of the group and filtered by the same
            // rules as standalone users.
            var relations = currentGroup.GetRelations(true);
            foreach (IUser r in relations)
            {
              if (r.DataModel != null)
              {
                if (r.DataModel.IsDeleted == 0 && (r.Status & 256) == 0)
                {
                  if (!string.IsNullOrEmpty(r.DataModel.Email))
                  {
                    groupUserList.Add(new { ID = r.ID, Name = r.DataModel.UserName, Email = r.DataModel.Email });
                  }
                }
              }
            }
            // A group whose members all fail the filter is left out entirely, so every listed
            // group has at least one mailable user.
            if (groupUserList.Count > 0)
            {
              dynamic dynamGroup = new { ID = currentGroup.ID, Type = "Group", Name = currentGroup.Name, UserList = groupUserList };
              response.AllGroupsUsers.Add(dynamGroup);
            }
          }
        }
      }
      return await Task.FromResult(response);
    }

    /// <summary>
    /// Emails the selected dossier links, either as an xlsx attachment or as an HTML table in the
    /// body. It returns an anonymous {id, success} object, where id 1 means sent, and writes an
    /// audit entry on success.
    /// </summary>
    public async Task<object> SendDossiersURL(Models.Dossiers.SendDossierUrlRequest request, IStringLocalizer ViewerLocalizer)
    {
      List<string> listEmailTo = new List<string>();
      List<string> listEmailCc = new List<string>();
      object result;
      List<string> filePaths = new List<string>();
      string mailBody = request.Body;
      string subject = request.Subject;
      // Recipient IDs are resolved to addresses before the try block, so a failed lookup here is
      // not turned into the localized failure result.
      foreach (var id in request.ToEmails)
      {
        IUser _user = velvoVoUser.GetUser(id, true);
        listEmailTo.Add(_user.DataModel.Email);
      }
      foreach (var id in request.CcEmails)
      {
        IUser _user = velvoVoUser.GetUser(id, true);
        listEmailCc.Add(_user.DataModel.Email);
      }
      try
      {
        string SMTPServer = ConfigurationManager.AppSettings["SMTPServer"];
        string SMTPSender = ConfigurationManager.AppSettings["SMTPSender"];
        // With no SMTPServer configured, the method returns the configuration error message and
        // neither mails nor audits.
        if (!string.IsNullOrEmpty(SMTPServer))
        {
          IUser currentUser = velvoVoUser.GetUser(CurrentUser.ID, true);
          var senderName1 = ViewerLocalizer["SendEmail.SystemName"];
          var senderEmail = currentUser.DataModel.Email;
          // The sender is copied on the mail when their address is non-blank, differs (ignoring
          // case) from the configured SMTPSender, and is not already in the CC list.
          if (!SMTPSender.Equals(senderEmail, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(senderEmail))
          {
            if (listEmailCc.Contains(senderEmail) == false)
            {
              listEmailCc.Add(senderEmail);
            }
          }
          var emailWithoutProofreader = ViewerLocalizer["Dossier.SendEmailSuccess.Message"];
          // The localized template takes the user name as {0}, "(email)" or an empty string as
          // {1}, a line break pair as {2}, and the user's body plus a break as {3}.
          mailBody = string.Format(emailWithoutProofreader, currentUser.Name, !string.IsNullOrEmpty(currentUser.DataModel.Email) ? "(" + currentUser.DataModel.Email + ")" : "", "<br/> <br/>", mailBody + "<br/>");
          if (request.IsAttachFile)
          {
            List<string> headers = new List<string>
                        {
                            ViewerLocalizer["dossier-name"].Value, ViewerLocalizer["region"].Value, ViewerLocalizer["dossier-type"].Value, ViewerLocalizer["sequence"].Value, ViewerLocalizer["repository-name"].Value, ViewerLocalizer["status"].Value, ViewerLocalizer["dossier-url"].Value
                        };
            Dictionary<int, Func<Models.Dossiers.DossierListExportModel, string>> dataMapping = new Dictionary<int, Func<Models.Dossiers.DossierListExportModel, string>>{
                { 0,d=>d.DossierName },
                { 1,d=>d.Region },
                { 2,d=>d.DossierType },
                { 3,d=>d.Sequence },
                { 4,d=>d.RepositoryName},
                { 5,d=>d.Status},
                { 6,d=>d.DossierURL },
                    };

            // The attachment is built from the dossier rows sent by the client, not from a fresh
            // lookup by key.
            filePaths = ExportToFileType(request.dossierListItems, _serviceHelper.LoginService.SessionFolder, "DossierURLs", dataMapping, headers, "xlsx", new List<Models.Dossiers.DossierListExportModel>(), null);
          }
          else
          {
            mailBody = mailBody + BuildEmailString(request.dossierListItems);
          }
          EmailUtilities.SendEmail(SMTPServer, SMTPSender, senderName1, subject, mailBody, filePaths, listEmailTo, listEmailCc, ViewerLocalizer);
        }
        else
        {
          return await Task.FromResult<object>(new { id = 0, success = ViewerLocalizer["Dossier.SendEmailError.Config"] });
        }
      }
      catch (Exception)
      {
        // Any error while building or sending gives the localized failure result, and no audit
        // entry is written.
        return await Task.FromResult<object>(new { id = 0, success = ViewerLocalizer["Dossier.SendEmailError.Fail"] });
      }
      var sucess = new { id = 1, success = ViewerLocalizer["Dossier.SendEmailSuccess"] };
      var listContact = string.Join(", ", (listEmailTo.Concat(listEmailCc)).ToList());
      var listFileName = string.Join(", ", request.dossierListItems.Select(x => x.DossierName));
      // Attachment paths are concatenated with no separator. "NA" is recorded when nothing was
      // attached.
      var attachedfile = (filePaths.Count > 0 ? string.Join("", filePaths) : "NA");
      var emailSubject = string.IsNullOrEmpty(subject) ? ViewerLocalizer["Dossier.SendMailAudittrail.NoSubject"] : subject;
      // The audit parameters list recipients, subject (or a localized no-subject text),
      // attachments and dossier names, and leave out the mail body.
      var parameterWithoutEmailBody = $"{listContact},{emailSubject},{attachedfile},{listFileName}";
      AuditTrailEntity audit = new AuditTrailEntity()
      {
        ActionType = VELTATIA.TRS.Viewer.Entity.ActionType.SendEmailDossier,
        AuditDateTime = DateTime.Now,
        Description = "send-dossier-url",
        ObjectType = VELTATIA.TRS.Viewer.Entity.ObjectType.Dossier,
        UserName = CurrentUser.FullName,
        Parameters = parameterWithoutEmailBody
      };
      DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e => e.Add(audit));
      result = await Task.FromResult(sucess);
      return result;
    }
    /// <summary>
    /// Renders the dossier rows as a left-aligned HTML table for the mail body. The dossier name
    /// links to DossierURL.
    /// </summary>
    private string BuildEmailString(List<Models.Dossiers.DossierListExportModel> sendDossierModel)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<br/> <table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");
      // Column definitions are anonymous objects read back through reflection by their Field and
      // Title property names.
      List<dynamic> dossierColumns = new List<dynamic>
      {
        new { Field="DossierName", Title="Dossier Name" },
        new { Field="DossierType", Title="Type" },
        new { Field="Region", Title="Region" },
        new { Field="Sequence", Title="Sequences" },
        new { Field="RepositoryName", Title="Repository Name" },
        new { Field="Status", Title="Status" },
      };
      string headerRegion = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
      headerRegion = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
      foreach (var col in dossierColumns)
      {
        headerRegion += "<th style=\"border: 1px solid black;\">" + col.GetType().GetProperty("Title").GetValue(col).ToString() + "</th>";
      }
      headerRegion += "</tr>";
      sb.Append(headerRegion);
      List<string> lines = new List<string>();
      foreach (var item in sendDossierModel)
      {
        string rowRegion = "<tr>";
        foreach (var col in dossierColumns)
        {
          var fieldValue = col.GetType().GetProperty("Field").GetValue(col).ToString();
          // A Field naming no property of DossierListExportModel gives an empty cell.
          var value = typeof(Models.Dossiers.DossierListExportModel).GetProperty(fieldValue)?.GetValue(item, null)?.ToString() ?? string.Empty;
          value = value.Replace("\"", "\"\"");
          if (value.Contains("\"") || value.Contains(",") || value.Contains("\n"))
          {
            value = "\"" + value + "\"";
          }
          if (fieldValue == "DossierName")
          {
            var urlValue = typeof(Models.Dossiers.DossierListExportModel).GetProperty("DossierURL")?.GetValue(item, null)?.ToString() ?? string.Empty;
            rowRegion += $"<td style=\"border: 1px solid black;text-align: left;\"><a href=\"{urlValue}\" target=\"_blank\">{value}</a></td>";
          }
          else
          {
            rowRegion += "<td style=\"border: 1px solid black;text-align: left;\">" + value + "</td>";
          }
        }
        rowRegion += "</tr>";
        lines.Add(rowRegion);
      }
      string results = String.Join(Environment.NewLine, lines);
      sb.AppendLine(results);
      sb.Append("</table>");
      return sb.ToString();
    }
    //Export to csv, excel file
    public List<string> ExportToFileType<T, U>(IEnumerable<T> data, string sessionFolderPath, string filePrefix, Dictionary<int, Func<T, string>> dataMapping, List<string> headers, string extension, List<U> listTotal = null, Dictionary<int, Func<U, string>> totalDataMapping = null)
    {
      // Writes data to a single xlsx or CSV file in a new GUID-named folder under
      // sessionFolderPath. The name is filePrefix, an invariant-culture MM_dd_yyyy_hh_mm_ss
      // timestamp and the extension. It returns the paths the helper reports.
      List<string> filesList = new List<string>();
      var exportUid = Guid.NewGuid().ToString();
      var folderExport = Path.Combine(sessionFolderPath, exportUid);
      Directory.CreateDirectory(folderExport);
      var now = DateTime.Now;
      var format = "MM_dd_yyyy_hh_mm_ss";
      var fileName = string.Concat(filePrefix + "_" + now.ToString(format, CultureInfo.InvariantCulture), ".", extension);
      var filePath = Path.Combine(folderExport, fileName);
      ExportHelper exportHelper = new ExportHelper();
      // Only the exact string "xlsx" selects Excel. Any other extension is written through the CSV
      // helper, under that extension.
      if (extension == "xlsx")
      {
        filesList = exportHelper.ExportToExcel(data.ToList(), filePath, headers, dataMapping, listTotal, totalDataMapping);
      }
      else
      {
        //Export CSV
        filesList = exportHelper.ExportToCsv(data.ToList(), filePath, headers, dataMapping, listTotal, totalDataMapping);
      }

      return filesList;
    }
    /// <summary>
    /// Same layout as BuildHTMLString, but the summary lists each dossier type with its total. The
    /// detail table starts with the type column.
    /// </summary>
    private string BuildHTMLStringDossierByType(List<Models.Dossiers.DossierByRegionModel> dossierList, List<Models.Dossiers.DossierTypeWidget> dossierType, string imageChart)
    {
      StringBuilder sb = new StringBuilder();
      List<Models.Dossiers.TotalByRegionModel> regionColumns = new List<Models.Dossiers.TotalByRegionModel>
      {
        new Models.Dossiers.TotalByRegionModel{ Field="Name", Title="Type" },
        new Models.Dossiers.TotalByRegionModel{ Field="Total", Title="Total" },
      };
      sb.Append("<div><p style=\"font-weight: bold;text-align: left;margin-right: auto;margin-left: auto;width: 80%;\">Dossier By Type</p></div>");
      if (!string.IsNullOrEmpty(imageChart))
      {
        sb.Append("<div style=\"display: block;margin-left: auto;margin-right: auto;width: 80vw;height: 52vh;\"><img style=\"width: 100%;height: 100%\" src=\"" + @imageChart + "\" alt=\"Dossier by Type\" /></div>");
      }
      sb.Append("<table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");
      string headerRegion = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
      foreach (var col in regionColumns)
      {
        headerRegion += "<th style=\"border: 1px solid black;\">" + col.Title + "</th>";
      }
      headerRegion += "</tr>";
      sb.Append(headerRegion);

      foreach (var item in dossierType)
      {
        string rowRegion = "<tr>";
        foreach (var col in regionColumns)
        {
          var value = typeof(Models.Dossiers.DossierTypeWidget).GetProperty(col.Field)?.GetValue(item, null)?.ToString() ?? string.Empty;
          value = value.Replace("\"", "\"\"");
          if (value.Contains("\"") || value.Contains(",") || value.Contains("\n"))
          {
            value = "\"" + value + "\"";
          }
          rowRegion += "<td style=\"border: 1px solid black;text-align: center;\">" + value + "</td>";
        }
        rowRegion += "</tr>";
        sb.Append(rowRegion);
      }
      sb.Append("</table>");
      sb.Append("<div><p style=\"font-weight: bold;text-align: left;margin-right: auto;margin-left: auto;width: 80%;\">Dossier Details</p></div>");
      sb.Append("<table style=\"border-collapse: collapse;width: 80%;margin-left: auto;margin-right: auto;\">");
      //Table data
      List<Models.Dossiers.TotalByRegionModel> dossierColumns = new List<Models.Dossiers.TotalByRegionModel>
      {
        new Models.Dossiers.TotalByRegionModel{ Field="DossierType", Title="Dossier Type" },
        new Models.Dossiers.TotalByRegionModel{ Field="DossierName", Title="Dossier Name" },
        new Models.Dossiers.TotalByRegionModel{ Field="Region", Title="Region" },
        new Models.Dossiers.TotalByRegionModel{ Field="SequenceNumber", Title="Sequence Number" },
        new Models.Dossiers.TotalByRegionModel{ Field="RepositoryName", Title="Repository Name" },
        new Models.Dossiers.TotalByRegionModel{ Field="Status", Title="Status" },
      };
      headerRegion = "<tr style=\"border: 1px solid black;background-color: #9e9e9e;\">";
      foreach (var col in dossierColumns)
      {
        headerRegion += "<th style=\"border: 1px solid black;\">" + col.Title + "</th>";
      }
      headerRegion += "</tr>";
      sb.Append(headerRegion);
      List<string> lines = new List<string>();
      foreach (var item in dossierList)
      {
        string rowRegion = "<tr>";
        foreach (var col in dossierColumns)
        {
          var value = typeof(Models.Dossiers.DossierByRegionModel).GetProperty(col.Field)?.GetValue(item, null)?.ToString() ?? string.Empty;
          value = value.Replace("\"", "\"\"");
          if (value.Contains("\"") || value.Contains(",") || value.Contains("\n"))
          {
            value = "\"" + value + "\"";
          }
          if (col.Field == "DossierName")
          {
            var urlValue = typeof(Models.Dossiers.DossierByRegionModel).GetProperty("URL")?.GetValue(item, null)?.ToString() ?? string.Empty;
            rowRegion += $"<td style=\"border: 1px solid black;text-align: center;\"><a href=\"{urlValue}\" target=\"_blank\">{value}</a></td>";
          }
          else
          {
            rowRegion += "<td style=\"border: 1px solid black;text-align: center;\">" + value + "</td>";
          }
        }
        rowRegion += "</tr>";
        lines.Add(rowRegion);
      }
      string results = String.Join(Environment.NewLine, lines);
      sb.AppendLine(results);
      sb.Append("</table>");
      return sb.ToString();
    }
    /// <summary>
    /// True only when the SMTP server, sender, username and password settings are all non-empty.
    /// SendDossiersURL itself checks only the server.
    /// </summary>
    public async Task<bool> IsValidSMTPConfig()
    {
      string SMTPServer = ConfigurationManager.AppSettings["SMTPServer"];
      string SMTPSender = ConfigurationManager.AppSettings["SMTPSender"];
      string SMTPUsername = ConfigurationManager.AppSettings["SMTPUsername"];
      string SMTPPassword = ConfigurationManager.AppSettings["SMTPPassword"];
      if (string.IsNullOrEmpty(SMTPServer) || string.IsNullOrEmpty(SMTPSender) || string.IsNullOrEmpty(SMTPUsername) || string.IsNullOrEmpty(SMTPPassword))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Lay danh sach dossier theo repository
    /// </summary>
    /// <returns></returns>
    public IEnumerable<Models.DossierList.DossierListItem> GetDossierListSameRepository(string TimezoneId, long DossierKey, long RepositoryKey)
    {
      // Returns null, not an empty sequence, when the service finds no dossiers in the repository.
      // Otherwise it returns the license-filtered list items, with dates in the given time zone.
      IEnumerable<Models.DossierList.DossierListItem> result = null;
      List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> resultFromConnectedClient = _dossierService.GetDossierListSameRepository(true, DossierKey, RepositoryKey);
      if (resultFromConnectedClient != null && resultFromConnectedClient.Count > 0)
      {
        result = this.Dossier2DossierListItem(resultFromConnectedClient, TimezoneId);
      }
      return result;
    }
    /// <summary>
    /// Lay danh sach DocumentReference theo dossier
    /// </summary>
    /// <param name="DossierKey"></param>
    /// <returns></returns>
    public List<VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree.DocumentReferenceEntity> GetListDocumentReference(long DossierKey)
    {
      List<Models.OutlineTree.DocumentReferenceEntity> result = new List<Models.OutlineTree.DocumentReferenceEntity>();
      // Entries are copied field by field from the service result into the plugin's outline-tree
      // model.
      var documents = _dossierService.GetListDocumentReference(DossierKey);
      foreach (var item in documents)
      {
        if (string.IsNullOrEmpty(item.ReferenceDossierName) && string.IsNullOrEmpty(item.ReferenceSequenceNumber) && string.IsNullOrEmpty(item.ReferenceTitle) && string.IsNullOrEmpty(item.ReferenceXlinkHref))
        {
          result.Add(new Models.OutlineTree.DocumentReferenceEntity()
          {
            CouCode = item.CouCode,
            ReferenceDossierName = item.ReferenceDossierName,
            ReferenceLeafId = item.ReferenceLeafId,
            ReferenceSequenceNumber = item.ReferenceSequenceNumber,
            ReferenceTitle = item.ReferenceTitle,
            ReferenceXlinkHref = item.ReferenceXlinkHref,
            SourceLeafId = item.SourceLeafId,
            SourceSubmissionId = item.SourceSubmissionId,
            SourceSequenceNumber = item.SourceSequenceNumber,
            ReferenceCOULeafId = item.ReferenceCOULeafId,
          });
        }
      }
      return result;
    }

    /// <summary>
    /// Get ICH metadata columns displayed on Dossier list
    /// </summary>
    /// <returns></returns>
    public List<string> GetIchColumnDisplayBySetting()
    {
      // Returns the ICH column keys to show, or null when the user's "Show.Ich.Column" preference
      // is not "true" (any case), when no layout exists, or when an error is logged.
      List<string> queryList = null;
      try
      {
        List<VELTATIA.TRS.Viewer.UserManagement.Entity.UserPreference> preferences = DIContainerAccess.Instance.ResolveFunc<IUserManagementService, List<VELTATIA.TRS.Viewer.UserManagement.Entity.UserPreference>>(e => e.GetUserPreferences(CurrentUser.ID));
        if (preferences != null && preferences.Count > 0)
        {
          VELTATIA.TRS.Viewer.UserManagement.Entity.UserPreference preference = preferences.FirstOrDefault(x => x.ConfigName == "Show.Ich.Column");
          if (preference != null)
          {
            if (preference.ConfigValue.ToLower() == "true")
            {
              // The saved layout is read through a container-resolved DossierListBusiness, so it
              // reflects the current login's registry entry.
              VELTATIA.TRS.API.Viewer.Plugin.Models.DossierList.DossierListSetting dossierListSetting = DIContainerAccess.Instance.ResolveFunc<DossierListBusiness, VELTATIA.TRS.API.Viewer.Plugin.Models.DossierList.DossierListSetting>(e => e.GetDossierListSetting());
              if (dossierListSetting != null && dossierListSetting.Hidden != null)
              {
                // Candidate keys are the values of the public static fields of ICHColumn. Only
                // hidden entries containing "ichMetadata" and exactly equal to a key remove that
                // key.
                List<string> keys = typeof(VELTATIA.TRS.Viewer.Entity.Constant.ICHColumn).GetFields().Select(x => x.GetValue(null).ToString()).ToList();
                List<string> hiddenSettings = dossierListSetting.Hidden.Where(x => x.Contains("ichMetadata")).ToList();
                queryList = keys.Except(hiddenSettings).ToList();
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        _log.Error(ex);
      }
      return queryList;
    }
    /// <summary>
    /// Shared logger. It is used here only for exceptions from GetIchColumnDisplayBySetting.
    /// </summary>
    private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(AdvanceSearchBusiness));
  }
}
