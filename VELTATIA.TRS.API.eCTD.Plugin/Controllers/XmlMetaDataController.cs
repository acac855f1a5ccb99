/*
 * Exposes eCTD metadata lookups over HTTP. Most actions follow the same path: they resolve the
 * application from the plugin container and ask it for the region package. They then pick the
 * RegionDtdInfo matching the DTD version exactly and the region name ignoring case. That entry's
 * FullName selects a named child container, which supplies the IMetaData service. That service
 * reads the region's metadata file and returns descriptive rows. Exceptions are logged and usually
 * turned into a null result, with a 500 status only for the compatible-data action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using ITrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class XmlMetaDataController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Held as a factory so the application is resolved from the plugin container on each
        /// request, not when the controller is constructed.
        /// </summary>
        private Func<ITrsApplication> TrsApplication { get; }

        public XmlMetaDataController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            TrsApplication = () => PluginPackage.PluginContainer.Resolve<ITrsApplication>();
        }

        /// <summary>
        /// get DescriptiveObject list by region version and metadata name.
        /// </summary>
        [HttpGet,Route("{region}/{version}/{metadataname}/descriptiveobjects")]
        public IEnumerable<DescriptiveObject> Get(string region, string version, string metadataname)
        {
            // Starts as an empty list, so a caught exception yields an empty result; only a
            // missing application returns null.
            IEnumerable<DescriptiveObject> descriptiveObjects = new List<DescriptiveObject>();
            try
            {
                var trsApplication = TrsApplication();
                if (trsApplication == null)
                {
                    return null;
                }
                // Called before RegionDtdInfos is searched; its return value is not used.
                trsApplication.FindRegionMefPackage(region, version);
                // Version must match exactly while the region ignores case, e.g. region "us" with
                // version "2.3" matches an entry named "US" at "2.3". If nothing matches, reading
                // FullName below throws and the catch logs it.
                var regionDtdInfo = trsApplication.RegionDtdInfos.FirstOrDefault(r =>
                r.RegionDTDVersion == version && string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
                // Each region DTD has its own Unity container, registered in the plugin container
                // under the entry's FullName.
                var regionCore = PluginPackage.PluginContainer.Resolve<IUnityContainer>(regionDtdInfo.FullName);
                var metaData = regionCore.Resolve<IMetaData>();
                var metaDataFile = metaData.GetMetaDataFile(region, version);
                var dos = metaData.GetDescriptiveMetaData(metadataname, metaDataFile, true);
                // Cast and Select are deferred, so the conversion to the WCF type and the
                // projection run when the caller enumerates the result, after this try block has
                // exited.
                descriptiveObjects = dos.Cast<WCF.DB.Objects.DescriptiveObject>().Select(t => new DescriptiveObject()
                {
                    Name = t.Name,
                    Description = t.Description,
                    OldType = t.OldType,
                    Version = t.Version
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return descriptiveObjects;
        }

        /// <summary>
        /// Same lookup as the GET with this route, but the body's string array is passed on to
        /// GetDescriptiveMetaData, and raw rows are returned instead of projected
        /// DescriptiveObjects.
        /// </summary>
        [HttpPost,Route("{region}/{version}/{metadataname}/descriptiveobjects")]
        public IEnumerable<object> Post(string region, string version, string metadataname, [FromBody] string[] parameters)
        {
            try
            {
                var trsApplication = TrsApplication();
                if (trsApplication == null)
                {
                    return null;
                }
                trsApplication.FindRegionMefPackage(region, version);
                var regionDtdInfo = trsApplication.RegionDtdInfos.FirstOrDefault(r =>
                    r.RegionDTDVersion == version && string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
                var regionCore = PluginPackage.PluginContainer.Resolve<IUnityContainer>(regionDtdInfo.FullName);
                var metaData = regionCore.Resolve<IMetaData>();
                var metaDataFile = metaData.GetMetaDataFile(region, version);

                var rows = metaData.GetDescriptiveMetaData(metadataname, metaDataFile, true, parameters);

                // ToArray materializes the rows inside the try, so errors during enumeration are
                // caught and logged here.
                return rows.ToArray();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// get Submission Type Matrix
        /// </summary>
        [HttpGet, Route("submission-type-matrix/{region}/{version}")]
        public async Task<IActionResult> GetSubmissionTypeMatrix(string region, string version)
        {
            // An empty region or version is rejected with 400 and the ModelState is logged before
            // any lookup.
            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(version))
            {
                await LogErrorModelState("GetSubmissionTypeMatrix", Log, ModelState);
                return BadRequest(ModelState);
            }

            // The lookup runs on a thread-pool task; the lambda returns either an Ok result
            // holding the JSON string or null on failure.
            var result = await Task.Run(() =>
                {
                    try
                    {
                        var trsApplication = TrsApplication();
                        if (trsApplication == null)
                        {
                            return null;
                        }
                        // Unlike the other actions, this one searches RegionDtdInfos without
                        // calling FindRegionMefPackage first.
                        var regionDtdInfo = trsApplication.RegionDtdInfos.FirstOrDefault(r =>
                            r.RegionDTDVersion == version && string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
                        var regionCore = PluginPackage.PluginContainer.Resolve<IUnityContainer>(regionDtdInfo.FullName);
                        var metaData = regionCore.Resolve<IMetaData>();
                        var list = metaData.GetSequenceTypeForMatrix(region, version, true);
                        // The matrix is serialized here to an indented JSON string, so the
                        // response carries that string as its content.
                        var content = JsonConvert.SerializeObject(list, Formatting.Indented);

                        return Ok(content);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        return null;
                    }
                });


            // Ok wraps the lambda's own result, including the null returned on failure, so the
            // status code does not change when the lookup failed.
            return Ok(result);
        }

        /// <summary>
        /// get Descriptive metadata
        /// </summary>
        [HttpGet, Route("{region}/{version}/{metadataname}/{islatest}/descriptive-metadata")]
        public ArrayList GetDescriptiveMetadata(string region, string version, string metadataname, bool islatest)
        {
            try
            {
                var trsApplication = TrsApplication();
                if (trsApplication == null)
                {
                    return null;
                }
                trsApplication.FindRegionMefPackage(region, version);
                var regionDtdInfo = trsApplication.RegionDtdInfos.FirstOrDefault(r =>
                    r.RegionDTDVersion == version && string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
                var regionCore = PluginPackage.PluginContainer.Resolve<IUnityContainer>(regionDtdInfo.FullName);
                var metaData = regionCore.Resolve<IMetaData>();
                var metaDataFile = metaData.GetMetaDataFile(region, version);
                var rows = metaData.GetDescriptiveMetaData(metadataname, metaDataFile, islatest);
                // The ArrayList copy enumerates the rows inside the try, so enumeration errors are
                // logged and yield null.
                return new ArrayList(rows);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// get MetaData Values
        /// </summary>
        [HttpGet,Route("ich/{version}/{metadataname}")]
        public IEnumerable<object> Get(string version, string metadataname)
        {
            try
            {
                return 
                       ((TrsApplication().FindIchMefPackage(version) as IClientMefPackage).MetaDataService().GetMetaDataValues(metadataname));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// get Metadata Support Compatiple Data
        /// </summary>
        [HttpGet, Route("{region}/{version}/supportcompatibledata")]
        public ActionResult GetMetadataSupportCompatiple(string region, string version)
        {
            try
            {
                var trsApplication = TrsApplication();
                if (trsApplication == null)
                {
                    // A missing application returns a null ActionResult here, not an error status.
                    return null;
                }
                trsApplication.FindRegionMefPackage(region, version);
                var regionDtdInfo = trsApplication.RegionDtdInfos.FirstOrDefault(r =>
                    r.RegionDTDVersion == version && string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
                var regionCore = PluginPackage.PluginContainer.Resolve<IUnityContainer>(regionDtdInfo.FullName);
                var metaData = regionCore.Resolve<IMetaData>();
                var metaDataFile = metaData.GetMetaDataFile(region, version);

                var rowsTelephoneNumberType = metaData.GetDescriptiveMetaData("telephone-number-type", metaDataFile, false);
                var rowsApplicationContactType = metaData.GetDescriptiveMetaData("applicant-contact-type", metaDataFile, false);
                var rowsApplicationTypeType1 = metaData.GetDescriptiveMetaData("application-type", metaDataFile, false);
                var rowsApplicationTypeType2 = metaData.GetDescriptiveMetaData("cross-reference-application-type", metaDataFile, false);
                var rowsSubmissionSubTypeType = metaData.GetDescriptiveMetaData("submission-sub-type", metaDataFile, false);
                var rowsSubmissionTypeType = metaData.GetDescriptiveMetaData("submission-type", metaDataFile, false);
                var rowsSupplementEffectiveDateType = metaData.GetDescriptiveMetaData("supplement-effective-date-type", metaDataFile, false);
                var rowsFormTypeType = metaData.GetDescriptiveMetaData("form-type", metaDataFile, false);
                var rowsPromotionalMaterialAudienceType = metaData.GetDescriptiveMetaData("promotional-material-audience-type", metaDataFile, false);
                var rowsPromotionalMaterialDocType = metaData.GetDescriptiveMetaData("promotional-material-doc-type", metaDataFile, false);
                var rowsPromotionalMaterialType = metaData.GetDescriptiveMetaData("promotional-material-type", metaDataFile, false);

                // rowsMetadata is the same list object as the telephone-number rows, so the
                // appends below grow that list in place.
                var rowsMetadata = rowsTelephoneNumberType;
                // Inserting at Count appends, keeping the order of the calls above, e.g. with 3
                // telephone rows and 2 contact rows, the contact rows land at indexes 3 and 4.
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsApplicationContactType);
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsApplicationTypeType1);
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsApplicationTypeType2);
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsSubmissionSubTypeType);
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsSubmissionTypeType);
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsSupplementEffectiveDateType);
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsFormTypeType);
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsPromotionalMaterialAudienceType);
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsPromotionalMaterialDocType);
                rowsMetadata.InsertRange(rowsMetadata.Count, rowsPromotionalMaterialType);

                return Ok(new ArrayList(rowsMetadata));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Unlike the other actions, a failure here is reported as HTTP 500 rather than a
                // null body.
                return StatusCode(500);
            }
        }
    }
}
