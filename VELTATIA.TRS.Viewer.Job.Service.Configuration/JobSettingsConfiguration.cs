using VELTATIA.TRS.Viewer.Configuration;

namespace VELTATIA.TRS.Viewer.Job.Service.Configuration
{
    /// <summary>
    /// Settings of the viewer's discovery and caching agents, read from the viewer settings under
    /// "JobSettings.": how often an agent runs (milliseconds), which repositories it watches
    /// (comma-separated types and names, empty for all) and the agents' further switches.
    /// </summary>
    public class JobSettingsConfiguration
    {
        private const string PREFIX = "JobSettings.";
        private const double DEFAULT_TIME_INTERVAL = 60000;

        /// <summary>The viewer account the agents work as.</summary>
        public string UserName { get; set; }

        public double TimeInterval => GetAdditionConfig("TimeInterval", DEFAULT_TIME_INTERVAL);

        public string RepostoryTypeToMonitor => GetAdditionConfig("RepositoryTypeToMonitor", string.Empty);

        public string RepostoryNameToMonitor => GetAdditionConfig("RepositoryNameToMonitor", string.Empty);

        public T GetAdditionConfig<T>(string key, T defaultValue)
        {
            return ViewerAppSettings.GetViewerConfigValue(PREFIX + key, defaultValue);
        }
    }
}
