/*
 * Builds directory path objects for the document management store and joins them with relative
 * segments to make child directory or file paths. Create checks that the driver is listed, asks
 * the metadata repository to combine driver, volume and directory into one full name, and caches
 * the built path under a key made from those three strings. The Combine overloads trim slashes at
 * the join so exactly one backslash separates the parts. FullNameWithoutVolume always ends in a
 * backslash, and Dispose clears the parent link before base cleanup.
 */
using log4net;
using System;
using System.Linq;
using System.Reflection;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Cache;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class DirectoryPath : Path, IDirectoryPath
    {
        [Dependency]
        public Lazy<ICacheFactory> CacheFactory { get; set; }

        /// <summary>
        /// Looked up by this type's full name on each access, so every instance asks the factory
        /// for the same named cache.
        /// </summary>
        protected ICacheManager CacheManager
        {
            get
            {
                return CacheFactory.Value.GetCacheManager(typeof(DirectoryPath).FullName);
            }
        }

        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// For example, driver "D", volume "V" and directory "X" give the key "DirectoryPath -
        /// Create: D - V - X".
        /// </summary>
        private const string DirectoryPathCreateCacheKey = "DirectoryPath - Create: {0} - {1} - {2}";

        [InjectionConstructor]
        public DirectoryPath()
        {
        }

        public DirectoryPath(string path)
            : base(path)
        {
        }

        public IDirectoryPath Create(string driver, string volume, string directory)
        {
            using (LogTimerFactory.DMSTimer(Log, "Create"))
            {
                String cacheKey = String.Format(DirectoryPathCreateCacheKey, driver, volume, directory);
                try
                {
                    // A cache hit skips the driver check and the repository call.
                    IDirectoryPath data = CacheManager.GetData(cacheKey) as IDirectoryPath;
                    if (data != null)
                        return data;
                    using (IDmsMetaRepository dmsMeta = GetServiceHelper().GetDmsMetaRepository())
                    {
                        // The driver must match a listed name exactly, with case significant.
                        String driverName = GetServiceHelper().DmsManager.GetDriverNameList().FirstOrDefault(x => x == driver);
                        if (driverName != null)
                        {
                            String fullName = null;
                            bool success = dmsMeta.CombineFullName(driver, volume, directory, out fullName);
                            if (success)
                            {

                                IDirectoryPath result = CreateDirectoryPath.Invoke(fullName);
                                CacheManager.AddOrUpdate(cacheKey, result);
                                return result;
                            }
                            else
                                Log.Error("Invalid driver");
                        }
                        else
                            Log.Error("Driver not found");
                        // Failed lookups are not cached, so a later call with the same triple
                        // tries again.
                        return null;
                    }
                }
                catch (Exception de)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Create threw exception: ", de);
                    // Drops any cached entry for this key before rethrowing, so a failed call
                    // leaves no stale result behind.
                    CacheManager.RemoveData(cacheKey);
                    throw;
                }
            }
        }

        public virtual IDirectoryPath Combine(System.String path)
        {
            // Trimming both sides makes the join independent of stray separators: FullName "A\B\"
            // with path "/c" gives "A\B\c".
            string left = FullName.TrimEnd('/', '\\');
            string right = path.TrimStart('/', '\\');
            return CreateDirectoryPath.Invoke(String.Format("{0}\\{1}", left, right));
        }

        public virtual IFilePath Combine(string path, bool isFile, DocumentType documentType, Label[] labels)
        {
            // Unlike the directory overload, a null path yields null here instead of reaching
            // TrimStart.
            if (path == null) return null;
            string left = FullName.TrimEnd('/', '\\');
            string right = path.TrimStart('/', '\\');
            IFilePath filePath = CreateFilePathWith1Params.Invoke(String.Format("{0}\\{1}", left, right));
            filePath.DocumentType = documentType;
            filePath.Labels = labels;
            return filePath;
        }

        public override string FullNameWithoutVolume
        {
            get
            {
                string result = base.FullNameWithoutVolume;
                // Ensures callers can append a name directly: "V\dir" becomes "V\dir\", while
                // "V\dir\" is left as is.
                if (!result.EndsWith("\\"))
                    result += "\\";
                return result;
            }
        }

        public override void Dispose()
        {
            // Releases the parent reference before the base class disposes the rest.
            this._parent = null;
            base.Dispose();
        }
    }
}
