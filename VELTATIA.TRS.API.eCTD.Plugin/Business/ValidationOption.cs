/*
 * Resolves per-region import limits and flags for a region and DTD version pair. The path length
 * limit comes from the framework logic, while the file size limit and the report flag come from
 * the region package's app settings. Each value falls back to a default when its source is
 * missing. Unity injects the dependencies, and Dispose clears them, so calls made after it fail.
 */
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using Unity;
using System;
using System.Threading.Tasks;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// File import validation option
    /// </summary>
    public class ValidationOption : IDisposable
    {
        /// <summary>
        ///  get FrameworkCommonLogic Method
        /// </summary>
        [Dependency]
        public Func<FrameworkCommon> GetFrameworkCommonLogic { get; set; }

        /// <summary>
        ///  get application function
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> GetTrsApplication { get; set; }

        /// <summary>
        /// Get FilePath Length Limit
        /// </summary>             
        public async Task<uint> GetFilePathLengthLimit(string region, string dtdVersion)
        {
            // Default used when region or dtdVersion is null.
            int filepathLengthLimit = 230;
            if (region != null && dtdVersion != null)
            {
                // The key joins region and version with a space, so "A" and "1" give "A 1"; a max
                // href length of 200 yields a limit of 205.
                filepathLengthLimit = GetFrameworkCommonLogic().GetMaxHrefLength(region + " " + dtdVersion) + 5;
            }
            return await Task.FromResult((uint)filepathLengthLimit);
        }

        /// <summary>
        /// Get File Size Limit
        /// </summary>
        public async Task<uint> GetFileSizeLimit(string region, string dtdVersion)
        {
            // Default used when the package, its configuration or the MaxFileSize setting is
            // absent, since the null-conditional chain then yields null.
            int fileSizeLimit = 100;
            var cfgFileSize = ((IMefPackage)GetRegionMefPackage(region, dtdVersion))?.Configuration?.AppSettings?.Settings?["MaxFileSize"]?.Value;
            if (cfgFileSize != null)
            {
                // A non-numeric setting throws FormatException here instead of using the default.
                fileSizeLimit = int.Parse(cfgFileSize);
            }

            return await Task.FromResult((uint)fileSizeLimit);
        }

        public IClientMefPackage GetRegionMefPackage(string regionType, string regionDTDVersion)
        {
            // The Lazy resolves the application on first use; the found package is cast to the
            // client interface.
            return (IClientMefPackage)GetTrsApplication.Value.FindRegionMefPackage(regionType, regionDTDVersion);
        }

        public void Dispose()
        {
            // After this, every method that uses these delegates throws NullReferenceException.
            GetFrameworkCommonLogic = null;
            GetTrsApplication = null;
        }

        /// <summary>
        /// Depends on the region package configuration
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        public async Task<bool> GetDisplayValidationReport(string region, string dtdVersion)
        {
            // default is false
            bool displayReport = false;

            // TryParse accepts "true" or "false" in any letter case; a null or other value gives
            // false.
            if (!bool.TryParse(((IMefPackage)GetRegionMefPackage(region, dtdVersion))?.Configuration?.AppSettings?.Settings?["DisplayValidationReport"]?.Value, out displayReport))
            {
                displayReport = false;
            }

            return await Task.FromResult(displayReport);
        }
    }
}
