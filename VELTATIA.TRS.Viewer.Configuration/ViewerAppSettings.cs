/*
 * Keeps one opened configuration, made on first use and dropped when AppPath changes, both under
 * one lock. The typed getters convert the stored text with the type's TypeDescriptor converter in
 * invariant culture and give the default for a missing, empty or unconvertible value. Only
 * GetConfigValue and the connection string getters fall back to the program's own configuration;
 * GetViewerConfigValue reads the opened file alone.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace VELTATIA.TRS.Viewer.Configuration
{
    /// <summary>
    /// The viewer's settings. They live in the config file beside the viewer assembly (AppPath, set
    /// by the plugin package at start); a key missing there is looked up in the program's own
    /// appSettings, and a key missing in both gives the caller's default.
    /// </summary>
    public static class ViewerAppSettings
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object SyncLock = new object();
        private static System.Configuration.Configuration _configuration;
        private static string _appPath;

        private const string EAEU_INDEX_FILE_NAME = "EAEUIndexFileName";
        private const string DEFAULT_EAEU_INDEX_FILE_NAME = "index.xml";
        private const string REFRESH_REPO_TIME = "RefreshRepositoryTime";
        private const int DEFAULT_REFRESH_REPO_TIME = 5;

        public static string AppPath
        {
            get { return _appPath; }
            set
            {
                lock (SyncLock)
                {
                    // Clearing the cached configuration makes the next read open the new path.
                    _appPath = value;
                    _configuration = null;
                }
            }
        }

        public static System.Configuration.Configuration Configuration
        {
            get
            {
                lock (SyncLock)
                {
                    // When opening fails the null is not kept, so each later read tries again.
                    return _configuration ?? (_configuration = OpenConfiguration());
                }
            }
        }

        public static T GetViewerConfigValue<T>(string key, T defaultValue)
        {
            // A configuration that could not be opened gives the default.
            return Convert(Configuration?.AppSettings.Settings[key]?.Value, defaultValue);
        }

        public static T GetConfigValue<T>(string key, T defaultValue)
        {
            // The viewer file is read first; the program's appSettings are read only for a key it
            // lacks.
            var value = Configuration?.AppSettings.Settings[key]?.Value ?? ConfigurationManager.AppSettings[key];
            return Convert(value, defaultValue);
        }

        public static string GetEAEUIndexFileName()
        {
            return GetViewerConfigValue(EAEU_INDEX_FILE_NAME, DEFAULT_EAEU_INDEX_FILE_NAME);
        }

        /// <summary>Minutes between two refreshes of a repository.</summary>
        public static int GetRefreshRepoTime()
        {
            // Example: "10" gives 10, while "ten" logs a warning and gives 5.
            return GetViewerConfigValue(REFRESH_REPO_TIME, DEFAULT_REFRESH_REPO_TIME);
        }

        public static string ORACLE_ConnString()
        {
            // The program's connectionStrings entry comes first, then the same name in appSettings
            // through GetConfigValue, else an empty string.
            return ConfigurationManager.ConnectionStrings["ORACLE_ConnString"]?.ConnectionString
                   ?? GetConfigValue("ORACLE_ConnString", string.Empty);
        }

        public static string SQL_ConnString()
        {
            return ConfigurationManager.ConnectionStrings["SQL_ConnString"]?.ConnectionString
                   ?? GetConfigValue("SQL_ConnString", string.Empty);
        }

        private static System.Configuration.Configuration OpenConfiguration()
        {
            try
            {
                // OpenExeConfiguration opens the given path plus ".config", so the check asks for
                // that same file; without it the program's own configuration is opened, and
                // GetViewerConfigValue then reads that.
                if (!string.IsNullOrEmpty(_appPath) && File.Exists(_appPath + ".config"))
                {
                    return ConfigurationManager.OpenExeConfiguration(_appPath);
                }
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            catch (ConfigurationErrorsException ex)
            {
                // Only configuration errors are caught; any other exception goes to the caller of
                // Configuration.
                Log.Error("The viewer configuration cannot be read", ex);
                return null;
            }
        }

        private static T Convert<T>(string value, T defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception ex) when (ex is NotSupportedException || ex is FormatException || ex.InnerException is FormatException)
            {
                // Number converters report bad text as an Exception wrapping a FormatException, so
                // the filter also checks the inner exception.
                Log.WarnFormat("Setting value '{0}' is not a {1}; the default is used", value, typeof(T).Name);
                return defaultValue;
            }
        }
    }
}
