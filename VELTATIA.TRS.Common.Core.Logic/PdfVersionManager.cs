/*
 * Reads the PDF versions marked as supported from a registry key and caches the list on each
 * instance. CreatePdfVersionManager returns one instance per name from a cache manager, building
 * one through the injected factory on a miss and storing it, so later callers with the same name
 * share that instance and its cached registry and version list.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using Unity;
using Unity;

#endregion

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PdfVersionManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PdfVersionManager));

        private readonly string _name = null;

        private IRegistry _registry = null;
        private List<string> _supportedVersions = null;

        [Dependency]
        public Func<RegistryFactory> CreateRegistryFactory { get; set; }

        [InjectionConstructor]
        public PdfVersionManager()
        {
        }

        public PdfVersionManager(string name)
        {
            _name = name;
        }

        [Dependency]
        public Func<string, PdfVersionManager> CreatePdfVersionManagerwithParam { get; set; }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Callers that give no name all share the instance cached under this fixed key.
        /// </summary>
        public PdfVersionManager CreatePdfVersionManager()
        {
            string name = @"CreatePdfVersionManagerCache";
            return CreatePdfVersionManager(name);
        }

        public PdfVersionManager CreatePdfVersionManager(string name)
        {
            // On a cache hit the stored instance is returned and the factory is not called.
            ICacheManager cacheManager = GetCacheFactory().GetCacheManager(typeof(PdfVersionManager).FullName);

            PdfVersionManager pdfVersionManager = (PdfVersionManager) cacheManager.GetData(name);
            if (pdfVersionManager == null)
            {                
                pdfVersionManager = CreatePdfVersionManagerwithParam(name);
                cacheManager.AddOrUpdate(name, pdfVersionManager);
            }


            return pdfVersionManager;
        }

        private IRegistry Registry
        {
            get
            {
                // Opened from _name on first use and cloned; an instance built with the
                // parameterless constructor passes a null name.
                if (_registry == null)
                    _registry = (IRegistry) CreateRegistryFactory().CreateRegistry(_name).Clone();

                return _registry;
            }
        }

        public List<string> SupportedVersions
        {
            get
            {
                if (_supportedVersions == null)
                {
                    _supportedVersions = GetSupportedVersions();
                }

                return _supportedVersions;
            }
        }

        private List<string> GetSupportedVersions()
        {
            var ret = new List<string>();

            try
            {
                // Each subkey name under this key is a version, and it is kept when its
                // "Supported" value converts to true; a missing value counts as false and
                // duplicates are skipped.
                var versionsKey = Registry.System.OpenSubKey(@"ECTD\Validation\PDF\Version", false);

                if (versionsKey != null)
                {
                    foreach (var versionKey in versionsKey.GetSubKeys())
                    {
                        var version = versionKey.Name;

                        if (Convert.ToBoolean(versionKey.GetValue("Supported", false)) && !ret.Contains(version))
                            ret.Add(version);
                    }
                }

                // Sorted with the default string comparer, so for example "1.7" comes after "1.4".
                if (ret.Count > 0)
                    ret.Sort();
            }
            catch (Exception oE)
            {
                // After a failure the versions read so far are returned unsorted, and
                // SupportedVersions caches that list for the life of the instance.
                _logger.Error("GetSupportedVersions failed", oE);
            }

            return ret;
        }
    }
}
