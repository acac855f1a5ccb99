/*
 * Exposes read-only eCTD dossier and submission queries over HTTP under api/viewer/EctdDossier.
 * Most actions resolve an IEctdManagerBusiness from the DI container on every call and run the
 * query through Task.Factory.StartNew. The lambda stores its response in a local result, which is
 * returned after the await. Any exception is logged through the shared static logger and answered
 * with status 502. The validation-submissions action is synchronous, has no catch, and shifts each
 * LastValidatedDate into the caller's time zone.
 */
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
  [Route("api/viewer/[controller]")]
  public class EctdDossierController : ViewerBaseController
  {

    private readonly LicenseBusiness _licenseBusiness;
    /// <summary>
    /// Static, so every controller instance writes to the same logger.
    /// </summary>
    private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(EctdDossierController));
    /// <summary>
    /// Factories rather than instances: each call to Invoke in the validation action asks for a
    /// service at request time.
    /// </summary>
    private Func<ApiLoginService> _apiLoginService;
    private Func<ApiUserService> _apiUserService;
    private DossierManager _dossierManager;

    public EctdDossierController(DossierManager dossierManager, Func<ApiLoginService> apiLoginService,
      Func<ApiUserService> apiUserService, IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
    {
      _apiLoginService = apiLoginService;
      _apiUserService = apiUserService;
      // Resolved from the container rather than injected; only the submissions license filter
      // reads it.
      _licenseBusiness = DIContainerAccess.Instance.Resolve<LicenseBusiness>();
      this._dossierManager = dossierManager;
    }

    public DmsCredential CreateDmsCredential(TrsVwrUser user)
    {
      // The single constructor argument false is handed to the container, and the resulting DB
      // access is then passed into the business object that builds the credential.
      IUserMappingControlDBAccess dbAccess = DIContainerAccess.Instance.Resolve<IUserMappingControlDBAccess>(new List<object> { false });
      IUserMappingControlBusiness userMappingControlBusiness = DIContainerAccess.Instance.Resolve<IUserMappingControlBusiness>(new List<object> { dbAccess });
      return userMappingControlBusiness.CreateDmsCredential(user);
    }

    //eCTD
    private IEctdManagerBusiness GetEctdManagerBusiness(string regionName, string ectdType)
    {
      IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
      IGrantedObjectBusiness grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
      // The manager is looked up by a name such as "US" followed by the sentence-cased type and
      // "Manager", so an unregistered region/type pair fails at resolution. A null region or type
      // throws before resolution, and the calling action turns that into a 502.
      return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + ectdType.ToSentenceCase() + "Manager", new List<object> { grantedObjectBusiness, CurrentVwrUser });
    }

    //eCTD
    private IEctdManagerBusiness GetEctdManagerBusiness(string regionName = "")
    {
      IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
      IGrantedObjectBusiness grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
      // With the default empty region the lookup name is just "EctdManager", which is the form
      // every region-less action in this controller uses.
      return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + "EctdManager", new List<object> { grantedObjectBusiness, CurrentVwrUser });
    }

    [Route("getEctdDossiersWithCachedMode")]
    [HttpGet]
    public async Task<IActionResult> GetEctdDossiersWithCachedMode()
    {
      IActionResult result = default;

      try
      {
        // Exceptions thrown inside the lambda are rethrown by the await, so the catch below still
        // sees them. Because result is assigned inside the lambda, the await must finish before
        // result is returned.
        await Task.Factory.StartNew(() =>
        {
          result = Ok(GetEctdManagerBusiness().GetEctdDossiersWithCachedMode());
        });
        return result;
      }
      catch (Exception ex)
      {
        _log.Error("Cannot Get Ectd Dossiers With Cached Mode.", ex);
        // Every failure is logged and answered with a bare status 502.
        return StatusCode(502);
      }
    }

    [Route("getEctdDossier/{dossierKey}/{dossierType}/{region}")]
    [HttpGet]
    public async Task<IActionResult> GetEctdDossier(long dossierKey, string dossierType, string region)
    {
      IActionResult result = default;

      try
      {
        await Task.Factory.StartNew(() =>
        {
          // The region and dossier type both come from the route and select which manager
          // implementation answers.
          IEctdManagerBusiness managerBizz = GetEctdManagerBusiness(region, dossierType);
          result = Ok(managerBizz.GetEctdDossierByDossierKey(dossierKey, null, true));
        });

        return result;
      }
      catch (Exception ex)
      {
        _log.Error("Cannot Get Ectd Dossier.", ex);
        return StatusCode(502);
      }
    }

    [Route("getEctdDossierInfo/{dossierKey}")]
    [HttpGet]
    public async Task<IActionResult> GetEctdDossierInfoByDossierKey(long dossierKey)
    {
      IActionResult result = default;

      try
      {
        await Task.Factory.StartNew(() =>
        {
          result = Ok(GetEctdManagerBusiness().GetEctdDossierByDossierKey(dossierKey, null, true));
        });

        return result;
      }
      catch (Exception ex)
      {
        _log.Error("Cannot Get Ectd Dossier Info By Dossier Key.", ex);
        return StatusCode(502);
      }
    }

    /// <summary>
    /// Gets the submissions the current user may access, filtered by the eCTD and eCTD4 licenses
    /// when both dossier types are present
    /// </summary>
    /// <param name="dossierId"></param>
    [Route("getGrantedAccessSubmissions/{dossierId}")]
    [HttpGet]
    public async Task<IActionResult> GetGrantedAccessSubmissions(long dossierId)
    {
      IActionResult result = default;

      try
      {
        await Task.Factory.StartNew(() =>
        {
          List<Submission> submissions = GetEctdManagerBusiness().GetGrantedAccessSubmissions(dossierId, CurrentVwrUser);

          // Filtering happens only when eCTD4 and eCTD submissions are mixed. A list with only one
          // of those types is returned unchanged.
          if (submissions.Any(x => x.DossierType == "eCTD4"))
          {
            // Only validate product if mixdossier feature is activated
            // and if all dossier are ectd.
            // Otherwise return both ectd and ectd4 submissions.
            if (submissions.Any(x => x.DossierType == "eCTD"))
            {
              // The first submission's region is used for both license checks. The Any checks
              // above guarantee FirstOrDefault is not null here.
              string region = submissions.FirstOrDefault().RegionName;
              bool validLicenseEctd = _licenseBusiness.CheckLicenseMixDossier("eCTD", region);
              bool validLicenseEctd4 = _licenseBusiness.CheckLicenseMixDossier("eCTD4", region);
              // Worked case: if the eCTD license is valid and the eCTD4 license is not, only the
              // eCTD submissions remain. Any submission of another type is also dropped in this
              // branch.
              submissions = submissions.Where(x =>
              {
                // The non-short-circuit & evaluates both operands, but with plain bools the
                // outcome is the same as &&.
                if (x.DossierType == "eCTD" & validLicenseEctd)
                {
                  return true;
                }
                if (x.DossierType == "eCTD4" & validLicenseEctd4)
                {
                  return true;
                }
                return false;
              }).ToList();
            }
          }

          result = Ok(submissions);
        });

        return result;
      }
      catch (Exception ex)
      {
        _log.Error("Cannot Get Granted Access Submissions.", ex);
        return StatusCode(502);
      }
    }

    /// <summary>
    /// gets applicable submission with dtd version for validation
    /// </summary>
    /// <param name="dossierId"></param>
    [HttpGet("get-submissions-for-validation/{dossierId}")]
    public List<SubmissionValidation> GetGrantedAccessSubmissionsWithDtdVersion(long dossierId, [FromQuery] string dossierType = null)
    {
      // The user comes from the login service and is used only to look up the time zone for date
      // conversion.
      var user = _apiLoginService.Invoke().User;
      var userTimeZone = _apiUserService.Invoke().GetCurrentTimeZoneUser(user);
      // The application record is loaded by the same dossierId and passed to the manager along
      // with it.
      EctdApplication ectdApplication = _dossierManager.GetDBEctdApplication(dossierId);

      // The optional dossierType query value is passed through unchanged, so it may be null.
      var submission = GetEctdManagerBusiness().GetGrantedAccessSubmissionsWithDtdVersion(ectdApplication, dossierId, CurrentVwrUser, dossierType);

      // Each item is changed in place, so the returned list carries the converted dates.
      submission.ForEach(x =>
      {
        // A null LastValidatedDate is kept as null; only dates that have a value are converted.
        x.LastValidatedDate = x.LastValidatedDate.HasValue ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(x.LastValidatedDate.Value, userTimeZone) : x.LastValidatedDate;
      });

      return submission;
    }

    /// <summary>
    /// Gets the supported eCTD regions
    /// </summary>
    [Route("getSupportedEctdRegions")]
    [HttpGet]
    public async Task<IActionResult> GetSupportedEctdRegions()
    {
      IActionResult result = default;

      try
      {
        await Task.Factory.StartNew(() =>
        {
          result = Ok(GetEctdManagerBusiness().GetSupportedEctdRegions());
        });

        return result;
      }
      catch (Exception ex)
      {
        _log.Error("Cannot Get Supported Ectd Regions.", ex);
        return StatusCode(502);
      }
    }

    [Route("isDossierCached")]
    [HttpPost]
    public async Task<IActionResult> IsDossierCached([FromBody] EctdApplicationInfo ectdApplicationInfo)
    {
      IActionResult result = default;

      try
      {
        await Task.Factory.StartNew(() =>
        {
          // The posted body is passed straight to the manager. An empty or unreadable body reaches
          // it as whatever model binding produced.
          result = Ok(GetEctdManagerBusiness().IsDossierCached(ectdApplicationInfo));
        });

        return result;
      }
      catch (Exception ex)
      {
        _log.Error("Cannot Is Dossier Cached.", ex);
        return StatusCode(502);
      }
    }
  }
}
