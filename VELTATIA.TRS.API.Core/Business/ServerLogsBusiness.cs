/*
 * Lists servers, log types and log files described in a serverLogs section of the application's
 * configuration file, and packages chosen log files into a zip in the user's session folder. Each
 * public call reloads that section from disk through GetServerLogConfigurationSection, so edits to
 * the file take effect on the next call. Server names are matched against the cluster's machine
 * names. Directory paths from callers are accepted only when, after full-path normalization, they
 * equal a logPath configured under a server's log types. Dependencies arrive as Unity-injected
 * factories, are resolved on first use and are then cached in backing fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Job.Logic.Clustering;
using log4net;
using Unity;
using Directory = System.IO.Directory;
using Path = System.IO.Path;

namespace VELTATIA.TRS.API.Core.Business
{
    public class ServerLogsBusiness
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));

        #region Dependencies
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Resolved on first read and cached; it stays null while no factory is injected, and
        /// callers that use it then fail inside their own catch blocks.
        /// </summary>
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

        [Dependency]
        public Func<ClusterManager> GetClusterManager { get; set; }
        private ClusterManager _clusterManager;
        protected ClusterManager ClusterManager
        {
            get
            {
                if (_clusterManager == null && GetClusterManager != null)
                {
                    _clusterManager = GetClusterManager();
                }
                return _clusterManager;
            }
        }

        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        private IProducts _product;
        protected IProducts Products
        {
            get
            {
                if (_product == null)
                {
                    _product = GetProducts()?.GetProductByName(TrsProducts.iSight.ToString());
                }
                return _product;
            }
        }

        [Dependency]
        public Func<IUserService> GetUserService { get; set; }

        private IUserService _userService;
        public IUserService UserService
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

        /// <summary>
        /// Null when the helper, its login service or the user is missing; GetLogs passes it to
        /// GetCurrentTimeZoneUser as it is.
        /// </summary>
        protected IUser LoggedinUser
        {
            get
            {
                return ServiceHelper?.LoginService?.User;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Opens the executable's configuration only to learn its file path, then parses that file
        /// as plain XML and returns the root's serverLogs child, or null when the root has no such
        /// child. Any load or parse failure is logged and also yields null, so callers treat a
        /// broken file like a missing section. The work is synchronous; Task.FromResult only wraps
        /// the element.
        /// </summary>
        private async Task<XmlElement> GetServerLogConfigurationSection()
        {
            try
            {
                var configHelper = new ConfigRetrievalHelper();
                var filePath = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).FilePath;
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                return await Task.FromResult(doc.DocumentElement["serverLogs"]);
            }
            catch (Exception ex)
            {
                Log.Error("GetServerLogConfigurationSection threw an exception: ", ex);
                return null;
            }
        }

        #endregion

        #region Public functions

        public async Task<List<ServerLogModel>> GetServers()
        {
            List<ServerLogModel> serverLogModels = new List<ServerLogModel>();
            try
            {
                // Only configured servers whose name appears among the cluster's machines are
                // returned, and both sides are lowercased, so NODE1 in the configuration matches
                // node1 from the cluster.
                var ntsClusters = ClusterManager.GetClusterManager(ServiceHelper.LoginService.Service);
                var machineNamesForNts = ntsClusters.MachineNames.Select(machine => machine.ToLower()).ToArray();

                var configHelper = new ConfigRetrievalHelper();
                var serverLogsElement = await GetServerLogConfigurationSection();
                if (serverLogsElement != null)
                {
                    XmlNodeList serverNodes = serverLogsElement.GetElementsByTagName("server");
                    if (serverNodes != null)
                    {
                        foreach (XmlElement serverNode in serverNodes)
                        {
                            var serverName = serverNode.GetAttribute("name");
                            if (!string.IsNullOrEmpty(serverName) && machineNamesForNts.Contains(serverName.ToLower()))
                            {
                                serverLogModels.Add(new ServerLogModel()
                                {
                                    Name = serverName,
                                    APIUrl = serverNode.GetAttribute("apiUrl")
                                });
                            }
                        }
                    }
                    else
                    {
                        Log.Info("GetServers - No server is configured to get log.");
                    }
                }
                else
                {
                    Log.Info("GetServers - The ServerLogs configuration section is null.");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the cluster lookup, returns whatever was collected so
                // far, which is usually an empty list.
                Log.Error("GetServers threw an exception: ", ex);
            }
            return await Task.FromResult(serverLogModels);
        }

        public async Task<List<LogTypeModel>> GetLogTypes(string serverName)
        {
            List<LogTypeModel> logs = new List<LogTypeModel>();
            try
            {
                var serverLogsElement = await GetServerLogConfigurationSection();
                if (serverLogsElement != null)
                {
                    XmlNodeList serverNodes = serverLogsElement.GetElementsByTagName("server");
                    if (serverNodes != null)
                    {
                        // The name match here is exact and case-sensitive, unlike in GetServers;
                        // with duplicate server entries only the first counts.
                        var selectedServer = serverNodes.Cast<XmlNode>().Where(node => (node as XmlElement).GetAttribute("name") == serverName).FirstOrDefault();
                        if (selectedServer != null)
                        {
                            foreach (XmlElement logTypeCfgEle in selectedServer["logTypes"]?.ChildNodes)
                            {
                                var logName = logTypeCfgEle.GetAttribute("name");
                                var logPattern = logTypeCfgEle.GetAttribute("pattern");
                                var logPath = logTypeCfgEle.GetAttribute("logPath");
                                bool enabled = false;
                                // A missing or unparsable enabled attribute leaves enabled false,
                                // so the entry is skipped; an entry also needs a non-empty name,
                                // pattern and logPath to be listed.
                                bool.TryParse(logTypeCfgEle.GetAttribute("enabled"), out enabled);
                                if (enabled && !string.IsNullOrEmpty(logName) && !string.IsNullOrEmpty(logPattern) && !string.IsNullOrEmpty(logPath))
                                {
                                    logs.Add(new LogTypeModel()
                                    {
                                        Name = logName,
                                        Pattern = logPattern,
                                        LogPath = logPath
                                    });
                                }
                            }
                        }
                        else
                        {
                            Log.Info("GetLogTypes - No log type is configured for server " + serverName + ".");
                        }
                    }
                    else
                    {
                        Log.Info("GetLogTypes - No server is configured to get log.");
                    }
                }
                else
                {
                    Log.Info("GetLogTypes - The ServerLogs configuration section is null.");
                }

            }
            catch (Exception ex)
            {
                Log.Error("GetLogTypes threw an exception: ", ex);
            }
            return await Task.FromResult(logs);
        }

        public async Task<List<LogFileModel>> GetLogs(string logPath, string pattern)
        {
            List<LogFileModel> logFileModels = new List<LogFileModel>();
            try
            {
                var userTimeZone = UserService.GetCurrentTimeZoneUser(LoggedinUser);
                // The caller's pattern becomes a regex prefix anchored at the start and followed
                // by any suffix. It is inserted unescaped, so regex characters in it keep their
                // meaning. Example: pattern trs matches trs.log and trs_2.log but not mytrs.log.
                string regularStrRegexPattern = string.Format(@"^{0}(.+?)?(\.[^.]*$|$)?$", pattern); 
                var searchRegex = new Regex(regularStrRegexPattern);
                // Normalizing to a full path without a trailing separator lets C:\Logs\ and
                // C:\Logs compare equal to the configured entries.
                var fullLogPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(logPath));
                var configuredLogPaths = new List<string>();
                var serverLogsElement = await GetServerLogConfigurationSection();
                if (serverLogsElement != null)
                {
                    // Gathers the log directories of every configured server, each normalized the
                    // same way; GetLogTypes drops disabled or incomplete entries, so their paths
                    // are not accepted.
                    foreach (XmlElement serverNode in serverLogsElement.GetElementsByTagName("server"))
                    {
                        configuredLogPaths.AddRange((await GetLogTypes(serverNode.GetAttribute("name"))).Select(logType => Path.TrimEndingDirectorySeparator(Path.GetFullPath(logType.LogPath))));
                    }
                }
                // A path not in that list throws here, and the catch below turns the exception
                // into an empty result rather than an error for the caller.
                if (!configuredLogPaths.Contains(fullLogPath, StringComparer.OrdinalIgnoreCase))
                {
                    throw new Exception("Invalid directory log path: " + logPath);
                }
                var directoryInfo = new DirectoryInfo(logPath);
                if (directoryInfo != null)
                {
                    // A file is kept when its name matches the regex, and the results are ordered
                    // newest first by last write time.
                    var filteredInfoFiles = directoryInfo.GetFiles("*", false).Where(file => searchRegex.IsMatch(file.Name)).OrderByDescending(file => file.LastWriteTime).ToList();
                    foreach (var file in filteredInfoFiles)
                    {
                        // Each file's local last-write time is passed to DateTimeHelper with the
                        // user's time zone to produce the displayed date.
                        logFileModels.Add(new LogFileModel()
                        {
                            Name = file.Name,
                            FullPath = file.FullName,
                            DateModified = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(file.LastWriteTime, userTimeZone)
                        });
                    }
                }
                else
                {
                    Log.Info("GetLogs - Invalid path of log directory: " + logPath + ".");
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetLogs threw an exception: ", ex);
            }
            return await Task.FromResult<List<LogFileModel>>(logFileModels);
        }

        /// <summary>
        /// Unlike the other public methods, this one rethrows after logging, so the caller sees the
        /// failure; on success it returns the full path of the new zip.
        /// </summary>
        public async Task<string> PrepareLogFile(string serverName, string logPath, string[] fileName)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(logPath);
                if (directoryInfo == null)
                {
                    throw new Exception("Invalid directory log path: " + logPath);
                }
                var fullLogPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(logPath));
                // The path must match a log type of the named server only, which is narrower than
                // GetLogs, where any server's directory is accepted.
                var configuredLogTypes = await GetLogTypes(serverName);
                if (!configuredLogTypes.Any(logType => string.Equals(Path.TrimEndingDirectorySeparator(Path.GetFullPath(logType.LogPath)), fullLogPath, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new Exception("Invalid directory log path: " + logPath);
                }
                // Separate random names for the staging folder and the zip keep concurrent
                // requests in the same session folder from colliding.
                var tmpFolderName = Guid.NewGuid().ToString();
                var zipFileName = Guid.NewGuid().ToString() + ".zip";
                var zipFilePath = ServiceHelper.LoginService.SessionFolder + "\\" + zipFileName;
                var tmpCopyFolderPath = ServiceHelper.LoginService.SessionFolder + "\\" + tmpFolderName;
                Directory.CreateDirectory(tmpCopyFolderPath);
                var invalidChars = Path.GetInvalidFileNameChars();
                Parallel.ForEach(fileName, file =>
                {
                    try
                    {
                        // Each requested name is resolved against the checked directory and
                        // skipped unless its parent is exactly that directory, so names such as
                        // ..\x or sub\x copy nothing.
                        string sourceFilePath = Path.GetFullPath(Path.Combine(fullLogPath, file));
                        if (!string.Equals(Path.GetDirectoryName(sourceFilePath), fullLogPath, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }
                        string prefixedFileName = serverName + "_" + file;
                        // The server-name prefix keeps files from different servers apart. Invalid
                        // file name characters are dropped by splitting on them and rejoining with
                        // underscores, so server A and file a:b.log give A_a_b.log.
                        string destinationFileName = string.Join("_", prefixedFileName.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries));
                        // File.Copy does not overwrite, so a name repeated in the request fails on
                        // its second copy. Any per-file failure is caught here, and that file is
                        // simply missing from the zip.
                        System.IO.File.Copy(
                                            sourceFilePath, 
                                            Path.Combine(tmpCopyFolderPath, destinationFileName));
                    }
                    catch
                    {
                    }
                });
                // This runs only after Parallel.ForEach has finished every copy; the staging
                // folder is deleted afterwards, but the zip stays in the session folder for the
                // caller.
                System.IO.Compression.ZipFile.CreateFromDirectory(tmpCopyFolderPath, zipFilePath);
                Directory.Delete(tmpCopyFolderPath, true);
                return await Task.FromResult(zipFilePath);
            }
            catch (Exception ex)
            {
                Log.Error("PrepareLogFile threw an exception: ", ex);
                throw;
            }
        }

        #endregion
    }
}
