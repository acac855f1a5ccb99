using System;
using System.Linq;
using System.Reflection;

using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Core.Interface;

using log4net;

using Unity;

namespace VELTATIA.TRS.eCTD.Main.Base
{
    /// <summary>
    /// View model of a compile job: turns the output location a user picked, written with a
    /// volume alias of the DMS configuration ("Output\seq\0001"), into the full DMS name of that
    /// folder.
    /// </summary>
    public class CompileJobViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly char[] PathSeparators = { '\\', '/' };

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<DmsConfigurationService> GetDmsConfigurationService { get; set; }

        /// <summary>
        /// The full DMS name of the location. Its first part names a volume alias; the rest is the
        /// path in that volume. A location whose first part is no alias (a full name already, or a
        /// plain path) is given back as it is.
        /// </summary>
        public virtual string GetFullName(string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return location;
            }

            var trimmed = location.Trim().TrimStart(PathSeparators);
            var separator = trimmed.IndexOfAny(PathSeparators);
            var aliasName = separator < 0 ? trimmed : trimmed.Substring(0, separator);
            var path = separator < 0 ? string.Empty : trimmed.Substring(separator + 1);

            var alias = GetDmsConfigurationService().VolumeAlias?
                .FirstOrDefault(a => string.Equals(a.Alias, aliasName, StringComparison.OrdinalIgnoreCase));
            if (alias == null)
            {
                return location;
            }

            var fullName = GetServiceHelper().DmsManager.GetFullName(alias.Driver, alias.Volume, path);
            Log.Debug($"Output location '{location}' is '{fullName}'");
            return fullName;
        }
    }
}
