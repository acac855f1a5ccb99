/*
 * Builds the volume lists offered for a DMS driver. These combine the driver's own volumes and,
 * when user mapping is enabled, the logged-on user's mapped volumes, along with the configured
 * aliases and disabled volumes. BaseDmsBusiness supplies DmsManager, DmsRepo and DmsConfigService
 * for endpoints, lookups and configuration. A configured log directory name controls extra File
 * System entries: without the ISMAssignJobToTransferServices privilege, matching entries are
 * removed, and with it, one log share per cluster machine is added. ServiceHelper, Products and
 * ClusterManager come from Unity-injected factories and are created on first use.
 */
using System;
using System.Collections;
using VELTATIA.TRS.API.Core.Models;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Newtonsoft.Json;
using DmsVolume = VELTATIA.TRS.WCF.DMS.Domain.DmsVolume;
using Unity;
using System.Net.Http;
using VELTATIA.TRS.Job.Logic.Clustering;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.API.Core.Business
{
    public class VolumeBusiness : BaseDmsBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region HTTPClientFactory instance

        private IProducts _product = null;
        [Dependency]
        public Func<IProducts> GetProducts { get; set; }
        /// <summary>
        /// Resolves the ISM product by name and caches it only when non-null, so a null result is
        /// looked up again on the next access.
        /// </summary>
        protected IProducts Products
        {
            get
            {
                if (this._product == null)
                {
                    // Enum.GetName turns TrsProducts.ISM into the string "ISM".
                    string productName = Enum.GetName(typeof(TrsProducts), TrsProducts.ISM);
                    this._product = this.GetProducts()?.GetProductByName(productName);
                }
                return this._product;
            }
        }
        
        private IServiceHelper _serviceHelper = null;
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (this._serviceHelper == null && this.GetServiceHelper != null)
                {
                    this._serviceHelper = this.GetServiceHelper();
                }

                return this._serviceHelper;
            }
        }

        private ClusterManager _clusterManager;
        [Dependency]
        public Func<ClusterManager> GetClusterManager { get; set; }
        /// <summary>
        /// Created once from the injected factory. It stays null when the factory was not injected.
        /// </summary>
        protected ClusterManager ClusterManager
        {
            get
            {
                if (this._clusterManager == null && this.GetClusterManager != null)
                {
                    this._clusterManager = this.GetClusterManager();
                }

                return this._clusterManager;
            }
        }
        

        #endregion

        /// <summary>
        /// Only forwards the four factories to the base class, which exposes them as DmsRepo,
        /// DmsManager, DmsValidation and DmsConfigService.
        /// </summary>
        public VolumeBusiness(Func<IDmsMetaRepository> dmsMetaRepositoryFactory, Func<IDmsManager> dmsManagerFactory, Func<IDmsValidation> dmsValidationFactory, Func<DmsConfigurationService> dmsConfigFactory) : base(dmsMetaRepositoryFactory, dmsManagerFactory, dmsValidationFactory, dmsConfigFactory)
        {
        }

        #region Functions

        /// <summary>
        /// Get the volumes of a Dms driver, including the logged on user's mapped volumes
        /// </summary>
        /// <param name="driverName">Dms driver name</param>
        /// <returns></returns>
        public async Task<IEnumerable<DmsVolume>> GetVolumes(string driverName)
        {
            IEnumerable<DmsVolume> volList = Enumerable.Empty<DmsVolume>();

            // An empty endpoint means the driver is unknown, so an empty sequence is returned
            // before any repository call.
            string driverServiceEndpoint = this.DmsManager.GetDriverServiceEndpoint(driverName);
            if (string.IsNullOrEmpty(driverServiceEndpoint))
            {
                return Enumerable.Empty<DmsVolume>();
            }
            
            // Task.Run moves the synchronous repository call off the caller's thread.
            IList<DmsVolume> extVolList = await Task.Run(() => this.DmsRepo.Volumes(driverServiceEndpoint));
            volList = extVolList;
            
            if (this.DmsConfigService.IsEnabledUserMappingVolume(driverName))
            {
                // Keeps mappings for this driver, matched case-insensitively, whose volume is not
                // already listed, also compared case-insensitively. For example, listed "Data"
                // drops mapping "data" but keeps "Archive". Distinct uses the default
                // case-sensitive comparer, and the query is deferred.
                var x = this.DmsRepo.LoggedOnUser.DmsMappings.Where(x => string.Equals(x.Dms, driverName, StringComparison.OrdinalIgnoreCase) && volList.All(existed => string.Compare(existed.Name, x.Volume, ignoreCase: true) != 0)).Select(x => x.Volume).Distinct();

                IEnumerable<string> mappingVolumeNames;
                // add LogsRoot if has privilege ISMAssignJobToTransferServices
                if (!string.IsNullOrEmpty(this.LogDirectoryName) && driverName == "File System")
                {
                    try
                    {
                        // Without the privilege, mappings whose last path segment equals the log
                        // directory name are removed. For example, with "Logs", \\srv1\Logs is
                        // dropped.
                        if (!HasDownloadFilePrivilege())
                        {
                            mappingVolumeNames = x
                                .Where(volume => volume.Split('\\').Last().ToLower() != this.LogDirectoryName.ToLower());
                        }
                        else
                        {
                            // With the privilege, one share per cluster machine is added. For
                            // example, machines M1 and M2 with "Logs" give \\M1\Logs and
                            // \\M2\Logs, and Union merges duplicates case-insensitively.
                            var machineNames = this.ClusterManager.GetClusterManager(ServiceHelper.LoginService.Service).MachineNames;
                            var sourceLogs = machineNames.Select(m => $@"\\{m}\{this.LogDirectoryName}").ToArray();
                            mappingVolumeNames = x.Union(sourceLogs, StringComparer.OrdinalIgnoreCase).ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the privilege check or cluster lookup falls back to the
                        // unfiltered mappings, so the volume list is still returned.
                        Log.Error("GetVolume throws an exception: ", ex);
                        mappingVolumeNames = x;
                    }
                }
                else
                {
                    mappingVolumeNames = x;
                }


                // Returns null instead of throwing, so one unreachable mapped volume cannot fault
                // the Task.WhenAll below.
                Func<string, Task<DmsVolume>> getVolume = async volName =>
                {
                    try
                    {
                        return await Task.Run(() => this.DmsRepo.GetVolume(driverServiceEndpoint, volName));
                    }
                    catch (Exception ex)
                    {
                        Log.Info($"Unable to get volume {volName} in {driverName}", ex);
                        return null;
                    }
                };

                // Lookups run concurrently, and the results keep the order of mappingVolumeNames.
                DmsVolume[] users1Vols = await Task.WhenAll(
                    mappingVolumeNames.Select(async name => await getVolume(name)));

                // Failed lookups are dropped, and the driver's own volumes stay ahead of the
                // mapped ones.
                volList = volList.Concat(users1Vols.Where(x => x != null));
            }

            return volList;
        }
        
        public async Task<IEnumerable<VolumeAliasModel>> GetVolumeAlias()
        {
            IEnumerable<VolumeAliasModel> volumeAliasList = this.DmsConfigService.VolumeAlias;
            //remove LogsRoot volumes
            if (!string.IsNullOrEmpty(this.LogDirectoryName) && !HasDownloadFilePrivilege())
            {
                // Applies the same last-segment rule as GetVolumes. A null product in
                // HasDownloadFilePrivilege throws here, because this method does not catch it.
                volumeAliasList = volumeAliasList
                    .Where(alias => alias.Volume.Split('\\').Last().ToLower() != this.LogDirectoryName.ToLower());
            }
            
            return await Task.FromResult(volumeAliasList);
        }
        public async Task<IEnumerable<DisabledVolumeModel>> GetDisabledVolumes()
        {
            return await Task.FromResult(this.DmsConfigService.DisabledVolumes);
        }

        /// <summary>
        /// A null volume yields a null model rather than an empty one.
        /// </summary>
        public async Task<DmsVolumeModel> ToDmsVolumeModel(string driver, DmsVolume volume)
        {
            if (volume == null)
            {
                return null;
            }

            return await Task.FromResult(new DmsVolumeModel()
            {
                Name = volume.Name,
                Driver = driver
            });
        }
        private string LogDirectoryName
        {
            get
            {
                // Reads AppSettings on every access until a non-empty value is found. A missing
                // key therefore never caches.
                if (string.IsNullOrEmpty(this._logDirectoryName) && ConfigurationManager.AppSettings != null)
                {
                    this._logDirectoryName = ConfigurationManager.AppSettings["LogDirectoryName"];
                }
                return this._logDirectoryName;
            }
        }

        private string _logDirectoryName;

        private string AutoScalingGroupName
        {
            get
            {
                if (string.IsNullOrEmpty(this._autoScalingGroupName) && ConfigurationManager.AppSettings != null)
                {
                    this._autoScalingGroupName = ConfigurationManager.AppSettings["LogDirectoryName"];
                }
                return this._autoScalingGroupName;
            }
        }

        private string _autoScalingGroupName;
        
        /// <summary>
        /// Returns true only when the user's combined privileges for scope "DEFAULT" and the ISM
        /// product id are a Privileges object that grants ISMAssignJobToTransferServices.
        /// </summary>
        private bool HasDownloadFilePrivilege()
        {
            var user = this.ServiceHelper.LoginService.User;
            var product = this.Products.GetProductByName("ISM");
            // The `as` cast yields null for any other privilege type, which is treated as no
            // privilege.
            var combinedPriv = user.GetCombinedPrivileges("DEFAULT","", product.ID) as Privileges;
            if (combinedPriv == null)
                return false;
            if (!combinedPriv.GetPrivilege(AdminPrivileges.ISMAssignJobToTransferServices))
                return false;
            return true;
        }
        #endregion

        #region DmsManagement

        public async Task<IEnumerable<VolumeAliasModel>> GetVolumeDmsManagementAlias()
        {
            // Unlike GetVolumeAlias, log directory aliases are not filtered out here.
            IEnumerable<VolumeAliasModel> volumeAliasList = this.DmsConfigService.VolumeAlias;

            return await Task.FromResult(volumeAliasList);
        }

        #endregion
    }
}
