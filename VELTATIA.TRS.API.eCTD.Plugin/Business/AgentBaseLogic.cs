/*
 * Prepares job options for validation and looks up a region's maximum file size.
 * SetValidationProfileOptions copies the profile, path-length and category settings from a queued
 * job onto the options. When the options already name a region and regional DTD version, it also
 * calls GetMaxFileSize. That method reads the "MaxFileSize" app setting from the configuration
 * supplied by a lazily created object generator.
 */
using System;
using System.Collections.Generic;
using Unity;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Job.Interface;
using log4net;
using System.Collections;
using Unity.Lifetime;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class AgentBaseLogic : IDisposable
    {
        /// <summary>
        /// Cached generator, created on first use of ObjectGeneratorInstance and reused afterwards.
        /// </summary>
        private IObjectGenerator _objectGenerator;

        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        public IObjectGenerator ObjectGeneratorInstance
        {
            get
            {
                // Without an injected factory this stays null and the getter returns null, so
                // GetMaxFileSize would then throw when it dereferences the result.
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }

        /// <summary>
        /// Mutates the passed options in place and returns the same instance, so callers may either
        /// chain the call or ignore the return value.
        /// </summary>
        public IJobOptions SetValidationProfileOptions(IJobOptions options, Models.JobQueue jobQueueOptions)
        {
            options.ProfileRegion = jobQueueOptions.ProfileRegion;
            options.ProfileVersion = jobQueueOptions.ProfileVersion;
            options.ProfileId = jobQueueOptions.ProfileId.ToString();
            options.ProfileXmlId = jobQueueOptions.ProfileName;

            // The size limit is looked up only when both Region and RegionalDtdVersion are set;
            // otherwise FileSizeLimit keeps whatever value the options already had.
            if (!string.IsNullOrEmpty(options.Region) && !string.IsNullOrEmpty(options.RegionalDtdVersion))
            {
                var maxFileSize = GetMaxFileSize(options.Region, options.RegionalDtdVersion);
                if (!string.IsNullOrEmpty(maxFileSize))
                {
                    // Convert.ToUInt32 parses the setting, e.g. "10485760" becomes 10485760;
                    // non-numeric text throws FormatException and negative or too-large values
                    // throw OverflowException.
                    options.FileSizeLimit = Convert.ToUInt32(maxFileSize);
                }
            }
            options.FilePathLengthLimit = jobQueueOptions.FilePathLengthLimitValue;

            // The categories are copied into a new non-generic IDictionary because that is the
            // type ValidateDataset takes.
            IDictionary validatedCategories = new Dictionary<string, string>();
            foreach (var item in jobQueueOptions.ValidatedCategories)
            {
                validatedCategories.Add(item.Key, item.Value);
            }
            options.ValidateDataset = validatedCategories;
            return options;
        }

        public virtual string GetMaxFileSize(string regionName, string dtdVersion)
        {
            // The null-conditional operator turns a missing "MaxFileSize" key into null, which the
            // check below maps to an empty string.
            var fileSizeLimit = this.ObjectGeneratorInstance.GetConfiguration(regionName, dtdVersion).AppSettings.Settings["MaxFileSize"]?.Value;
            if (!string.IsNullOrEmpty(fileSizeLimit))
                return fileSizeLimit;
            return string.Empty;
        }

        public virtual void Dispose()
        {

        }
    }
}
