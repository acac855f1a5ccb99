/*
 * Backs the health monitor admin screen by wrapping the health monitor service: it updates
 * aliases, deletes instances and lists instances as view models. The health monitor service, the
 * user service and the service helper are each resolved lazily from an injected factory and then
 * cached. Every public method logs and swallows exceptions and returns false or an empty list, so
 * callers never see a failure as an exception. An instance counts as running when its last update
 * falls within a timeout read once from app settings, 180 seconds by default.
 */
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public class HealthMonitorBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read once when the type is first used, so a changed HealthMonitor.InstanceTimeoutSeconds
        /// setting takes effect only after a restart.
        /// </summary>
        private static readonly TimeSpan InstanceTimeoutSeconds = TimeSpan.FromSeconds(GetConfigInt("HealthMonitor.InstanceTimeoutSeconds", 180));

        private IHealthMonitorService _hmSerive;
        private IUserService _userService;
        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IHealthMonitorService> GetHealthMonitorService { get; set; }
        /// <summary>
        /// Stays null when no factory has been injected, and the public methods then end up in
        /// their catch blocks.
        /// </summary>
        protected IHealthMonitorService HealthMonitorService
        {
            get
            {
                if (_hmSerive == null && GetHealthMonitorService != null)
                {
                    _hmSerive = GetHealthMonitorService();
                }
                return _hmSerive;
            }
        }
        [Dependency]
        public Func<IUserService> GetUserService { get; set; }
        protected IUserService UserService
        {
            get
            {
                if (_userService == null && GetUserService != null)
                {
                    _userService = GetUserService();
                }
                return _userService;
            }
        }
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        #region Update monitor alias
        /// <summary>
        /// Update the alias to VelvovoHealthMonitor table
        /// </summary>
        public bool UpdateAlias(long id, string alias)
        {
            try
            {
                // Any exception, including one from reading Value on the service result, is logged
                // and reported as false.
                return HealthMonitorService.UpdateAlias(id, alias).Value;
            }
            catch (Exception e)
            {
                Log.Error($"Failed to update alias for HealthMonitor ID {id}", e);
                return false;
            }
        }
        #endregion
        #region Delete HealthMonitor instance
        /// <summary>
        /// Delete a monitored instance
        /// </summary>
        public bool Delete(long id)
        {
            try
            {
                return HealthMonitorService.DeleteInstance(id).Value;
            }
            catch (Exception e)
            {
                Log.Error($"Failed to delete HealthMonitor ID {id}", e);
                return false;
            }
        }
        #endregion
        #region Get all monitored service instances
        /// <summary>
        /// Get the monitored instance information for the UI
        /// </summary>
        /// <returns>List of HealthMonitorModel </returns>
        public IList<HealthMonitorModel> GetAll()
        {
            try
            {
                // A null result from the service gives an empty list, not an error.
                var instances = HealthMonitorService.GetAll();
                var result = new List<HealthMonitorModel>();

                if (instances != null)
                {
                    // The user's time zone is looked up once for the whole list.
                    string timeZone = UserService.GetCurrentTimeZoneUser(ServiceHelper.LoginService.User);

                    foreach (var instance in instances)
                    {
                        // LastModified is shown in the user's zone, but IsRunning is worked out
                        // from the unconverted value. Null names and aliases become empty strings,
                        // and missing instance data becomes an empty JSON object.
                        var model = new HealthMonitorModel
                        {
                            ID = instance.ID,
                            InstanceName = instance.InstanceName ?? "",
                            Alias = instance.Alias ?? "",
                            Type = instance.Type,
                            LastModified = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(instance.LastModified, timeZone),
                            IsRunning = IsInstanceRunning(instance.LastModified),
                            DataJson = instance.InstanceData ?? "{}"
                        };

                        result.Add(model);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get all HealthMonitor instances", ex);
                return new List<HealthMonitorModel>();
            }
        }
        /// <summary>
        /// check if the instance is alive based on last modified time and the timeout configuration
        /// </summary>
        private bool IsInstanceRunning(DateTime lastModified)
        {
            try
            {
                // Compares against DateTime.UtcNow, so lastModified is treated as UTC. With the
                // default 180 seconds, an update 120 seconds ago counts as running and one 200
                // seconds ago does not. A future time gives a negative span and also counts as
                // running.
                var timeSinceLastUpdate = DateTime.UtcNow - lastModified;
                return timeSinceLastUpdate <= InstanceTimeoutSeconds;
            }
            catch (Exception ex)
            {
                Log.Warn($"Error checking if instance is running for lastModified: {lastModified}", ex);
                return false;
            }
        }

        /// <summary>
        /// Get an integer value from configuration with a default fallback
        /// </summary>
        private static int GetConfigInt(string key, int defaultValue)
        {
            try
            {
                string value = System.Configuration.ConfigurationManager.AppSettings[key];
                // A missing, empty or non-integer value, or any error reading configuration,
                // returns the default.
                if (!string.IsNullOrEmpty(value) && int.TryParse(value, out int result))
                {
                    return result;
                }
            }
            catch (Exception)
            {
                // Ignore errors, return default value
            }
            return defaultValue;
        }
        #endregion
    }
}
