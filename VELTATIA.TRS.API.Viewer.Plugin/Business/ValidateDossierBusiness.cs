/*
 * Decides whether a dossier can be opened in the viewer by running checks in a fixed order and
 * returning a status object with a message code. The dossier is read through a keyed cache that
 * falls back to a dossier manager resolved from the DI container. It is then checked for archive
 * type, regional DTD licence support, DMS type support and, for eCTD dossiers past draft, whether
 * caching has run. Any exception becomes a failed result carrying its message.
 */
using System;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business;

public class ValidateDossierBusiness : BaseBusiness
{
      private const string INPROGRESS = "InProgress";
      private const string ECTDXPRESS = "eCTDXPress";
      private LicenseBusiness _licenseBusiness;

      /// <summary>
      /// Filled by Unity property injection; GetDossierEntityByKey calls it on each lookup to get
      /// the cache factory.
      /// </summary>
      [Dependency]
      public Func<ICacheFactory> GetCacheFactory { get; set; }

      /// <summary>
      /// Only the license business is kept here; the cache factory used later comes from the
      /// GetCacheFactory property.
      /// </summary>
      public ValidateDossierBusiness(LicenseBusiness licenseBusiness, Func<ICacheFactory> getCacheFactory)
      {
            _licenseBusiness = licenseBusiness;
      }

      protected IDossierManagerBusiness GetDossierManagerBusiness(bool isTransaction = false)
      {
            // Resolves the manager with a new DB access object and the current user passed as
            // constructor arguments.
            return DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>([GetDossierDBAccess(isTransaction), CurrentUser]);
      }

      protected IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
      {
            // Forwards isTransaction as the only constructor argument of the resolved DB access
            // object.
            return isTransaction ? DIContainerAccess.Instance.Resolve<IDossierDBAccess>([true]) : DIContainerAccess.Instance.Resolve<IDossierDBAccess>([false]);
      }

      public Dossier GetDossierEntityByKey(long dossierKey)
      {
            // The key is built per dossier, so key 42 gives Viewer_GetDBDossierByKey_42.
            var cacheKey = $"Viewer_GetDBDossierByKey_{dossierKey}";
            var cacheManager = GetCacheFactory().GetCacheManager("DossierManager",
                  typeof(DossierManager).FullName);
            var dossierData = cacheManager.GetData(cacheKey) as Dossier;
            // On a miss the dossier is loaded without a transaction and stored, so later calls for
            // the same key skip the database.
            if (dossierData == null)
            {
                  dossierData = GetDossierManagerBusiness(false).GetDossierByDossierKey(dossierKey);
                  cacheManager.AddOrUpdate(cacheKey, dossierData);
            }

            return dossierData;
      }

      public bool IsDossierCached(EctdApplication ectdApplication)
      {
            // A null date and DateTime.MinValue both give false.
            if (ectdApplication.LastCachingDate != null)
            {
                  return ectdApplication.LastCachingDate != DateTime.MinValue;
            }

            return false;
      }

      public bool CheckCacheDossierBusiness(long dossierKey)
      {
            var dossier = DIContainerAccess.Instance
                  .ResolveFunc<IDossierService, Dossier>(e => e.GetDossier(dossierKey));
            var status = true;
            // Non-eCTD dossiers and eCTD drafts pass without a cache check; any other dossier is
            // cast to EctdApplication for the cache-date test.
            if (dossier.DossierType != "Non-eCTD")
            {
                  if (dossier.Stage == DossierStage.Draft)
                  {
                        return status;
                  }

                  status = IsDossierCached(dossier as EctdApplication);
            }

            return status;
      }

      public ValidateDossier ValidateDossier(long dossierKey)
      {
        try
        {
            var dossier = GetDossierEntityByKey(dossierKey);
            // In-progress and eCTDXPress archives pass at once, skipping the licence, DMS and
            // cache checks.
            if (dossier.ArchiveType == INPROGRESS || dossier.ArchiveType == ECTDXPRESS)
            {
                  return new ValidateDossier
                  {
                        Status = true,
                        ErrorMessage = "Success"
                  };
            }

            // An eCTD4 dossier with a real region is checked under a prefixed key, so region EU
            // gives eCTD4EU. Region -- or any other dossier type uses the region as is.
            if (!_licenseBusiness.GetDtdSupport(dossier.DossierType.Equals("eCTD4") && !dossier.Region.Equals("--") ? $"eCTD4{dossier.Region}"
                        : dossier.Region))
            {
                  return new ValidateDossier()
                  {
                        Status = false,
                        ErrorMessage = "NoSupportRegion",
                        Data = dossier.ArchiveType
                  };
            }

            // The first failing check decides the message; Data carries the archive type only for
            // the two licence failures.
            if (!DmsAccessUtil.IsDmsTypeSupported(dossier.ArchiveType))
            {
                  return new ValidateDossier()
                  {
                        Status = false,
                        ErrorMessage = "NoLicence",
                        Data = dossier.ArchiveType
                  };
            }

            if (!CheckCacheDossierBusiness(dossierKey))
            {
                  return new ValidateDossier
                  {
                        Status = false,
                        ErrorMessage = "NoCache"
                  };
            }

            return new ValidateDossier
            {
                  Status = true,
                  ErrorMessage = "Success"
            };
        }

        catch (Exception ex)
        {
            // Any exception, including one from the cache or the container, becomes a failed
            // result with the exception text as ErrorMessage.
            return new ValidateDossier
            {
              Status = false,
              ErrorMessage = ex.Message
            };
        }
    }
}
