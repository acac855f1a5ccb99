/*
 * Provides the admin operations on job clusters and agent servers: listing, searching, creating,
 * renaming and deleting clusters, assigning job types and machine names to them, and managing the
 * global list of agent servers under a license limit. Every method first obtains the cluster
 * manager for the current login's service through ClusterManager and GetLoginService, then reads
 * or changes clusters on it. Renames, job types and machine assignments change the cluster objects
 * directly, and SaveCluster is the only method here that calls Save on the manager. The delete and
 * add methods ending in ToDB instead call manager methods of the same name. Each change posts an
 * audit record with category 7 and a message key whose numeric suffix matches the number of
 * arguments passed after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Unity;

using log4net;

using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic.Clustering;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public class ClusterAgentServer : BaseAdminLogic
    {
        /// <summary>
        /// Logger named after the declaring type, so entries are tagged with this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The trailing space makes generated names read as "New Cluster 1", "New Cluster 2" and so
        /// on.
        /// </summary>
        private readonly string NAMECLUSTERDEFAULT = "New Cluster ";
        /// <summary>
        /// Unity fills this through the named registration "ISM". The license's "JobQueue" entry is
        /// used as the maximum number of agent servers.
        /// </summary>
        [Dependency("ISM")]
        public Func<VELTATIA.TRS.Common.Core.Interface.ICSCLicense> AdminLicenseFunc { get; set; }
        /// <summary>
        /// Returns true on success. Any failure is logged and rethrown, so false is never returned.
        /// </summary>
        public bool Refresh()
        {
            try
            {
                ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Refresh();
                return true;
            }
            catch (Exception e)
            {
                Log.Error("GetClusterAll throw error: ", e);
                throw;
            }
        }
        public async Task<List<ClusterManagementModel>> GetClusterAll()
        {
            try
            {
                // OfType keeps only concrete Cluster entries. The async wrapper uses
                // Task.FromResult, so all the work runs synchronously on the caller's thread.
                return await Task.FromResult(ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Select(a => new ClusterManagementModel(a.Name, a.Id)).OrderBy(x => x.Name).ToList());

            }
            catch (Exception e)
            {
                Log.Error("GetClusterAll throw error: ", e);
                throw;
            }
        }
        public async Task<List<ClusterManagementModel>> SearchCluster(string clusterName)
        {
            try
            {
                // string.Contains is a case-sensitive ordinal substring match, so an empty
                // clusterName matches every cluster. A null clusterName throws, and the exception
                // is logged and rethrown.
                return await Task.FromResult(ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Where(x => x.Name.Contains(clusterName)).Select(a => new ClusterManagementModel(a.Name, a.Id)).OrderBy(x => x.Name).ToList());
            }
            catch (Exception e)
            {
                Log.Error("SearchCluster throw error: ", e);
                throw;
            }
        }
        public async Task<List<ClusterManagementModel>> GetClustersByAgentServerName(string agentServerName)
        {
            try
            {
                // Returns the clusters whose machine list includes the given agent server, not the
                // machines themselves.
                return await Task.FromResult(ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Where(x => x.MachineNames.Contains(agentServerName)).ToList().Select(a => new ClusterManagementModel(a.Name, a.Id)).OrderBy(x => x.Name).ToList());
            }
            catch (Exception e)
            {
                Log.Error("GetClustersByAgentServerName throw error: ", e);
                throw;
            }
        }
        public bool SaveCluster(ClusterAgentServerModel clusterSave)
        {
            try
            {
                bool isCompleted = true;
                // The names are compared exactly, so a change of case alone still triggers a
                // rename. For example, Old "Alpha" and New "alpha" differ here, but
                // RenameCluster's case-insensitive check then finds "alpha" among the existing
                // names and refuses the rename.
                if (clusterSave.ClusterNameOld != clusterSave.ClusterNameNew)
                {
                    isCompleted = RenameCluster(clusterSave.ClusterNameOld, clusterSave.ClusterNameNew);
                }
                // A refused rename skips Save entirely, so no pending change is saved and the
                // caller receives false.
                if (isCompleted)
                {
                    var cm = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service);
                    cm.Save();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error("SaveCluster throw error: ", e);
                throw;
            }
        }
        public async Task<ClusterManagementModel> AddCluster()
        {
            try
            {
                var cm = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service);
                var isLoop = true;
                var index = 1;
                while (isLoop)
                {
                    // Finds the lowest free index, ignoring case. With existing names "new cluster
                    // 1" and "New Cluster 2", indexes 1 and 2 match and the loop ends at 3, giving
                    // "New Cluster 3".
                    isLoop = cm.ClusterNames.Select(e => e.ToLower()).Contains((NAMECLUSTERDEFAULT + index.ToString()).ToLower());
                    if (isLoop)
                    {
                        index = index + 1;
                    }
                }
                ICluster newCluster = cm.AddCluster(NAMECLUSTERDEFAULT + index.ToString());
                // AuditAsync is not awaited, so the audit write runs in the background and its
                // failures do not reach this try block.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Cluster.Added.1", newCluster.Name));
                // The returned model carries only the name; no id is set here.
                return await Task.FromResult(new ClusterManagementModel(newCluster.Name));
            }
            catch (Exception e)
            {
                Log.Error("AddCluster throw error: ", e);
                throw;
            }
        }
        public bool RenameCluster(string oldClusterName, string newClusterName)
        {
            try
            {
                var cm = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service);
                // Because the duplicate check ignores case, a rename to any existing name in a
                // different case returns false.
                if (cm.ClusterNames.Select(e => e.ToLower()).Contains(newClusterName.ToLower()))
                {
                    return false;
                }
                else
                {
                    // The lookup of the old name is case-sensitive. If no cluster matches,
                    // FirstOrDefault yields null, and the resulting NullReferenceException is
                    // logged and rethrown.
                    cm.Clusters.OfType<Cluster>().Where(x => x.Name.Equals(oldClusterName)).FirstOrDefault().Name = newClusterName;
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Cluster.Renamed.2", oldClusterName, newClusterName));
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("RenameCluster throw error: ", e);
                throw;
            }
        }
        public async Task<List<ClusterManagementModel>> GetJobTypeByClusterName(string clusterName)
        {
            try
            {
                // An unknown cluster name yields null from FirstOrDefault, so reading JobTypes
                // throws and the caller gets the exception.
                return await Task.FromResult(ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Where(x => x.Name.Equals(clusterName)).FirstOrDefault().JobTypes.OfType<string>().Select(a => new ClusterManagementModel(a.ToString())).OrderBy(x => x.Name).ToList());

            }
            catch (Exception e)
            {
                Log.Error("GetJobTypeByClusterName throw error: ", e);
                throw;
            }
        }
        public bool AddClusterJobType(string clusterName, string jobType)
        {
            try
            {
                var cluster = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Where(x => x.Name.Equals(clusterName)).FirstOrDefault();
                // The job type is added to the in-memory cluster only, and it reaches storage once
                // SaveCluster calls Save.
                cluster.AddJobType(jobType);
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Cluster.JobTypeAdded.2", clusterName, jobType));
                return true;
            }
            catch (Exception e)
            {
                Log.Error("AddClusterJobType throw error: ", e);
                // Unlike the other methods, failures here are swallowed after logging and reported
                // as false, including an unknown cluster name.
                return false;
            }
        }
        public bool DeleteClusterJobType(string clusterName, string jobType)
        {
            try
            {
                var cluster = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Where(x => x.Name.Equals(clusterName)).FirstOrDefault();
                // As with adding, an unknown cluster name throws here, but this method rethrows
                // instead of returning false.
                cluster.DeleteJobType(jobType);
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Cluster.JobTypeDeleted.2", clusterName, jobType));
                return true;
            }
            catch (Exception e)
            {
                Log.Error("DeleteClusterJobType throw error: ", e);
                throw;
            }
        }

        public bool AddClusterAgentServer(ClusterAgentServerModel clusterAgentServer)
        {
            try
            {
                var cluster = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Where(x => x.Name.Equals(clusterAgentServer.ClusterName)).FirstOrDefault();
                // Assigns the machine to the cluster in memory. It does not check the license
                // limit, which only AddAgentServerToDB enforces.
                cluster.AddMachineName(clusterAgentServer.AgentServerName);
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Cluster.MachineNameAdded.2", clusterAgentServer.ClusterName, clusterAgentServer.AgentServerName));
                return true;
            }
            catch (Exception e)
            {
                Log.Error("AddClusterAgentServer throw error: ", e);
                throw;
            }
        }
        public async Task<bool> DeleteClusterToDB(string clusterName)
        {
            try
            {
                var cm = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service);
                // The audit entry is posted before the deletion runs, so it is recorded even when
                // DeleteClusterToDB returns false or throws.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Cluster.Deleted.1", clusterName));
                return await Task.FromResult(cm.DeleteClusterToDB(clusterName));
            }
            catch (Exception e)
            {
                Log.Error("DeleteClusterToDB throw error: ", e);
                throw;
            }
        }
        public bool DeleteClusterAgentServer(string clusterName, string agentServerName)
        {
            try
            {
                var cluster = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Where(x => x.Name.Equals(clusterName)).FirstOrDefault();
               
                cluster.DeleteMachineName(agentServerName);
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Cluster.MachineNameDeleted.2", clusterName, agentServerName));
                return true;
            }
            catch (Exception e)
            {
                Log.Error("DeleteClusterAgentServer throw error: ", e);
                throw;
            }
        }
        public async Task<AgentServerModel> GetAgentServerAll()
        {
            try
            {
                // The machine names are copied into an ArrayList and filtered to strings before
                // projection. The second constructor argument is the licensed maximum, which is 0
                // when the "JobQueue" key is absent.
                return await Task.FromResult(new AgentServerModel(new ArrayList(ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).MachineNames).OfType<string>().Select(a => new ClusterManagementModel(a.ToString())).OrderBy(x => x.Name).ToList(),
                    AdminLicenseFunc().LicenseInfo.ContainsKey("JobQueue") ? AdminLicenseFunc().LicenseInfo["JobQueue"] : 0)
                    );

            }
            catch (Exception e)
            {
                Log.Error("GetAgentServerAll throw error: ", e);
                throw;
            }
        }
        public async Task<List<ClusterManagementModel>> SearchAgentServer(string agentServerName)
        {
            try
            {
                // Matches on machine membership like GetClustersByAgentServerName and returns
                // cluster names and ids.
                return await Task.FromResult(ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Where(x => x.MachineNames.Contains(agentServerName)).Select(a => new ClusterManagementModel(a.Name, a.Id)).OrderBy(x => x.Name).ToList());
            }
            catch (Exception e)
            {
                Log.Error("SearchAgentServer throw error: ", e);
                throw;
            }
        }
        public async Task<List<ClusterManagementModel>> GetAgentServerByClusterName(string clusterName)
        {
            try
            {
                // Lists the machines of one cluster, sorted by name. An unknown cluster name
                // throws a NullReferenceException that is logged and rethrown.
                return await Task.FromResult(ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service).Clusters.OfType<Cluster>().Where(x=>x.Name.Equals(clusterName)).FirstOrDefault().MachineNames.OfType<string>().Select(a => new ClusterManagementModel(a.ToString())).OrderBy(x => x.Name).ToList());

            }
            catch (Exception e)
            {
                Log.Error("GetAgentServerByClusterName throw error: ", e);
                throw;
            }
        }
        public async Task<bool> DeleteAgentServerByName(string agentServerName)
        {
            try
            {
                var cm = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service);
                // As in DeleteClusterToDB, the audit entry is posted before the manager reports
                // whether the delete succeeded.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Cluster.MachineNameDeleted.1", agentServerName));
                return await Task.FromResult(cm.DeleteMachineToDB(agentServerName));
            }
            catch (Exception e)
            {
                Log.Error("DeleteAgentServerByName throw error: ", e);
                throw;
            }
        }
        public async Task<bool> AddAgentServerToDB(string agentServerName)
        {
            try
            {
                var cm = ClusterManager.Invoke().GetClusterManager(GetLoginService.Invoke().Service);
                // The limit comes from the license. A missing "JobQueue" key gives 0, so every add
                // is refused.
                var maximumAgentServer = AdminLicenseFunc().LicenseInfo.ContainsKey("JobQueue") ? AdminLicenseFunc().LicenseInfo["JobQueue"] : 0;
                // The count check runs before the duplicate check. For example, with a limit of 3
                // and 3 machines registered, even a duplicate name gets the maximum-reached
                // message.
                if (cm.MachineNames.Length >= maximumAgentServer)
                {
                    throw new CustomException($"Cannot add new Agent Server. The maximum number of Agent Servers has been reached (Maximum = {maximumAgentServer})");
                }
                // Ignores case, so "AGENT1" is rejected when "agent1" already exists.
                if (cm.MachineNames.Select(e => e.ToLower()).Contains(agentServerName.ToLower()))
                {
                    throw new CustomException("Duplicate name");
                }
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.ID, 7, "AuditTrail.Cluster.MachineNameAdded.1", agentServerName));
                return await Task.FromResult(cm.AddMachineNameToDB(agentServerName));
            }
            catch (CustomException e)
            {
                Log.Error("AddAgentServerToDB throw error: ", e);
                throw;
            }
            catch (Exception e)
            {
                Log.Error("AddAgentServerToDB throw error: ", e);
                throw;
            }
        }
    }
}
