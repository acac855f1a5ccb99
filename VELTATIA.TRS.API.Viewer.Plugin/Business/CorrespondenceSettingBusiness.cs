using VELTATIA.TRS.API.Viewer.Plugin.Models.CorrrespondenceSetting;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.TortenexVault;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using VELTATIA.TRS.Viewer.Common.DataAccess;

namespace  VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class CorrespondenceSettingBusiness : ViewerBaseBusiness
    {
        #region fields
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IConfigDBAccess _configDBAccessWithoutTransaction;

        private IConfigDBAccess _configDBAccessWithTransaction;

        private IMemoryCache _cache;


        // Cache effect time: 3 mins.
        private int CacheTimeByMins = 3;
        #endregion fields
        public CorrespondenceSettingBusiness(IMemoryCache cache)
        {
            _cache = cache;
        }
        private IConfigDBAccess GetConfigDBAccess(bool isTransaction = false)
        {
            if (isTransaction == true)
            {
                if (_configDBAccessWithTransaction == null)
                    _configDBAccessWithTransaction = DIContainerAccess.Instance
                                                                .Resolve<IConfigDBAccess>(
                                                                new List<object>() { isTransaction });
                return _configDBAccessWithTransaction;
            }
            else
            {
                if (_configDBAccessWithoutTransaction == null)
                    _configDBAccessWithoutTransaction = DIContainerAccess.Instance
                                                                .Resolve<IConfigDBAccess>(
                                                                new List<object>() { isTransaction });
                return _configDBAccessWithoutTransaction;
            }
        }
        private ICorrespondenceSettingsBusiness GetCorrespondenceSettingsBusiness(bool isTransaction = false)
        {
            try
            {
                return DIContainerAccess.Instance
                           .Resolve<ICorrespondenceSettingsBusiness>(
                               new List<object>() { GetConfigDBAccess(isTransaction), CurrentUser });
            }
            catch (Exception ex)
            {
                Log.Error($"Cannot Get Correspondence Settings Business.", ex);
                throw ex;
            }
        }

        #region regular correspondence

        public async Task<List<RegularCorresModel>> GetRegularCorres()
        {
            var viewModels = new List<RegularCorresModel>();
            var correspondences = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<CorrespondenceDMS>>(x => x.GetDMSConfigSetting());
            viewModels.AddRange(correspondences.Select(c => new RegularCorresModel()
            {
                FolderName = c.FolderName
            }));
            return await Task.FromResult(viewModels);
        }

        #endregion

        #region FirstDoc correspondence

        public async Task<List<FirstDocCorresModel>> GetFirstDocCorres()
        {
            var cacheKey = $"{CurrentUser.ID}_CachedfirstDocCorresList";
            var firstDocCorresViewModels = new List<FirstDocCorresModel>();
            if (_cache.TryGetValue(cacheKey, out firstDocCorresViewModels) == false && firstDocCorresViewModels is null)
            {
                firstDocCorresViewModels = new List<FirstDocCorresModel>();
                firstDocCorresViewModels.AddRange(GetCorrespondenceSettingsBusiness().GetFDRDConfigSetting().Select(c => new FirstDocCorresModel()
                {
                    Docbase = c.Docbase,
                    DocumentSubType = c.DocumentSubType,
                    DocumentType = c.DocumentType,
                    DocumentUnit = c.DocumentUnit
                }));
                _cache.Set(cacheKey, firstDocCorresViewModels, new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMinutes(CacheTimeByMins)));
            }
            return await Task.FromResult(firstDocCorresViewModels);
        }

        public async Task<RegularCorresModel> AddRegularCorres(RegularCorresModel model)
        {
            var correses = GetCorrespondenceSettingsBusiness().GetDMSConfigSetting();
            if (model == null || string.IsNullOrEmpty(model.FolderName?.Trim()) ||
                correses.Any(c => c.FolderName == model.FolderName))
            {
                return await Task.FromResult<RegularCorresModel>(null);
            }
            var dmsCorrespondence = new CorrespondenceDMS()
            {
                FolderName = model.FolderName
            };
            correses.Add(dmsCorrespondence);
            if(DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(x => x.UpdateDMSConfigSetting(correses)))
            {
                LogAddingDMSCorrespondenceAction(dmsCorrespondence, CurrentUser);
                return await Task.FromResult(model);
            }else
            {
                return await Task.FromResult<RegularCorresModel>(null);
            }
        }

        private void LogAddingDMSCorrespondenceAction(CorrespondenceDMS dmsCorrespondence, TrsVwrUser loginUser)
        {
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(x => x.GetConfiguration("correspondence-settings-dms-add"));

                var paramStr = $"{dmsCorrespondence.FolderName}";

                string description = "correspondence-settings-dms-add";
                if (!string.IsNullOrEmpty(description))
                {
                    AuditTrailEntity audit = new AuditTrailEntity()
                    {
                        ActionType = ActionType.Create,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = ObjectType.CorrespondenceSettings,
                        UserName = loginUser.FullName,
                        Parameters = paramStr
                    };
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(x => x.Add(audit));
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        public async Task<RegularCorresModel> ModifyRegularCorres(RegularCorresModel oldCorres, RegularCorresModel newCorres)
        {
            var correses = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<CorrespondenceDMS>>(
                                x => x.GetDMSConfigSetting());
            if(oldCorres == null || string.IsNullOrEmpty(oldCorres.FolderName?.Trim()) || 
                newCorres == null || string.IsNullOrEmpty(newCorres.FolderName?.Trim()) ||
                correses.Any(c => c.FolderName == newCorres.FolderName)
                )
            {
                return await Task.FromResult<RegularCorresModel>(null);
            }
            var beforeDMSCorrespondence = correses.FirstOrDefault(c => c.FolderName == oldCorres.FolderName);
            if (beforeDMSCorrespondence == null)
            {
                return await Task.FromResult<RegularCorresModel>(null);
            }
            var afterDMSCorrespondence = new CorrespondenceDMS()
            {
                FolderName = newCorres.FolderName
            };
            correses.Remove(beforeDMSCorrespondence);
            correses.Add(afterDMSCorrespondence);
            if (DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(x => x.UpdateDMSConfigSetting(correses)))
            {
                LogModifyingDMSCorrespondenceAction(beforeDMSCorrespondence, afterDMSCorrespondence, CurrentUser);
                return await Task.FromResult(newCorres);
            }
            else
            {
                return await Task.FromResult<RegularCorresModel>(null);
            }
        }

        public void LogModifyingDMSCorrespondenceAction(CorrespondenceDMS beforeDMSCorrespondence, CorrespondenceDMS afterDMSCorrespondence, TrsVwrUser loginUser)
        {
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(x => x.GetConfiguration("correspondence-settings-dms-modify"));

                var paramStr =$"{beforeDMSCorrespondence.FolderName},{afterDMSCorrespondence.FolderName}";

                string description = "correspondence-settings-dms-modify";
                if (!string.IsNullOrEmpty(description))
                {
                    AuditTrailEntity audit = new AuditTrailEntity()
                    {
                        ActionType = ActionType.Update,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = ObjectType.CorrespondenceSettings,
                        UserName = loginUser.FullName,
                        Parameters = paramStr
                    };
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(x => x.Add(audit));
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        public async Task<RegularCorresModel> DeleteRegularCorres(RegularCorresModel model)
        {
            var correses = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<CorrespondenceDMS>>(
                                x => x.GetDMSConfigSetting());
            if (model == null || string.IsNullOrEmpty(model.FolderName?.Trim()))
            {
                return await Task.FromResult<RegularCorresModel>(null);
            }
            var targetDMSCorrespondence = correses.FirstOrDefault(c => c.FolderName == model.FolderName);
            if (targetDMSCorrespondence == null)
            {
                return await Task.FromResult<RegularCorresModel>(null);
            }
            correses.Remove(targetDMSCorrespondence);
            if (DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(x => x.UpdateDMSConfigSetting(correses)))
            {
                LogDeletingDMSCorrespondenceAction(targetDMSCorrespondence, CurrentUser);
                return await Task.FromResult(model);
            }
            else
            {
                return await Task.FromResult<RegularCorresModel>(null);
            }
        }

        public void LogDeletingDMSCorrespondenceAction(CorrespondenceDMS dmsCorrespondence, TrsVwrUser loginUser)
        {
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(x => x.GetConfiguration("correspondence-settings-dms-delete"));

                var paramStr = $"{dmsCorrespondence.FolderName}";
                string description = "correspondence-settings-dms-delete";
                if (!string.IsNullOrEmpty(description))
                {
                    AuditTrailEntity audit = new AuditTrailEntity()
                    {
                        ActionType = ActionType.Delete,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = ObjectType.CorrespondenceSettings,
                        UserName = loginUser.FullName,
                        Parameters = paramStr
                    };
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(x => x.Add(audit));
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        public async Task<IEnumerable<DocbaseModel>> GetFirstDocVolumes()
        {
            var volumes = DmsAccessUtil.GetVolumes("Documentum", DmsCredential);
            var viewModels = volumes?.Select(v => new DocbaseModel
            {
                Name = v.Name,
                RootFolderPath = v.RootFolderPath
            });
            return await Task.FromResult(viewModels);
        }

        public async Task<IEnumerable<string>> GetFirstDocTypes(string volumePath)
        {
			if (GetVolumeType(volumePath) == DmsVolumeType.ArchiveVolume)
			{
				throw new Exception($"This volume isn't a firstdoc volume.");
			}
			var cacheKey = $"{CurrentUser.ID}_{volumePath}_CachedGetFirstDocTypes";
            if(_cache.TryGetValue(cacheKey, out IEnumerable<string> types) == false)
            {
                if (types is null)
                    types = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<string>>(x => x.GetDocumentType(volumePath));
                _cache.Set(cacheKey, types, new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMinutes(CacheTimeByMins)));
            }
            return await Task.FromResult(types);
        }
		private DmsVolumeType GetVolumeType(string volumeName)
		{
			var dmsCredential = CreateDmsCredential();
			var dmsMgr = DmsVolumeManager.GetDmsVolumeManagerInstance(dmsCredential);
			DmsVolumeType result = dmsMgr.GetVolumeType(volumeName);
			try
			{
				if (result == DmsVolumeType.Unknown)
				{
					result = DmsAccessUtil.InitialVolumeType(volumeName, "Documentum", dmsCredential); 
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetVolumeType throw an error: ", ex);
				throw ex;
			}
			return result;
		}

		public async Task<IEnumerable<string>> GetFirstDocSubTypes(string volumePath, string type)
        {
            var cacheKey = $"{CurrentUser.ID}_${volumePath}_${type}_CachedFirstDocSubTypes";
            if (_cache.TryGetValue(cacheKey, out IEnumerable<string> subtypes) == false)
            {
                if (subtypes is null)
                    subtypes = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<string>>(x => x.GetDocumentSubType(volumePath, type));
                _cache.Set(cacheKey, subtypes, new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMinutes(CacheTimeByMins)));
            }
            return await Task.FromResult(subtypes);
        }
        public async Task<IEnumerable<string>> GetFirstDocUnits(string volumePath, string type, string subtype)
        {
            var cacheKey = $"{CurrentUser.ID}_{volumePath}_{type}_{subtype}_CachedFirstDocUnitsList";
            if (_cache.TryGetValue(cacheKey, out IEnumerable<string> units) == false)
            {
                if (units is null)
                    units = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<string>>(x => x.GetDocumentUnit(volumePath, type, subtype));
                _cache.Set(cacheKey, units, new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMinutes(CacheTimeByMins)));
            }

            return await Task.FromResult(units);
        }
        public async Task<FirstDocCorresModel> AddFirstDocCorres(FirstDocCorresModel model)
        {
            var correses = GetCorrespondenceSettingsBusiness().GetFDRDConfigSetting();
            if (model == null || 
                string.IsNullOrEmpty(model.Docbase?.Trim()) ||
                string.IsNullOrEmpty(model.DocumentSubType?.Trim()) ||
                string.IsNullOrEmpty(model.DocumentType?.Trim()) ||
                string.IsNullOrEmpty(model.DocumentUnit?.Trim()) ||
                correses.Any(c => c.Docbase == model.Docbase 
                              && c.DocumentSubType == model.DocumentSubType 
                              && c.DocumentType == model.DocumentType 
                              && c.DocumentUnit == model.DocumentUnit)
                )
            {
                return await Task.FromResult<FirstDocCorresModel>(null);
            }
            var fdrdCorrespondence = new CorrespondenceFDRD()
            {
                Docbase = model.Docbase,
                DocumentUnit = model.DocumentUnit,
                DocumentType = model.DocumentType,
                DocumentSubType = model.DocumentSubType
            };
            correses.Add(fdrdCorrespondence);
            if (DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(x => x.UpdateFDRDConfigSetting(correses)))
            {
                _cache.Remove($"{CurrentUser.ID}_CachedfirstDocCorresList");
                LogAddingFDRDCorrespondenceAction(fdrdCorrespondence, CurrentUser);
                return await Task.FromResult(model);
            }
            else
            {
                return await Task.FromResult<FirstDocCorresModel>(null);
            }
        }
        private void LogAddingFDRDCorrespondenceAction(CorrespondenceFDRD fdrdCorrespondence, TrsVwrUser loginUser)
        {
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(x => x.GetConfiguration("correspondence-settings-fd-add"));

                var paramStr = $"{fdrdCorrespondence.Docbase},{fdrdCorrespondence.DocumentType},{fdrdCorrespondence.DocumentSubType},{fdrdCorrespondence.DocumentUnit}";

                string description = "correspondence-settings-fd-add";
                if (!string.IsNullOrEmpty(description))
                {
                    AuditTrailEntity audit = new AuditTrailEntity()
                    {
                        ActionType = ActionType.Create,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = ObjectType.CorrespondenceSettings,
                        UserName = loginUser.FullName,
                        Parameters = paramStr
                    };
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(x => x.Add(audit));
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        public async Task<FirstDocCorresModel> ModifyFirstDocCorres(FirstDocCorresModel oldCorres, FirstDocCorresModel newCorres)
        {
            var correses = GetCorrespondenceSettingsBusiness().GetFDRDConfigSetting();
            if (oldCorres == null || newCorres == null ||
                string.IsNullOrEmpty(newCorres.Docbase?.Trim()) ||
                string.IsNullOrEmpty(newCorres.DocumentSubType?.Trim()) ||
                string.IsNullOrEmpty(newCorres.DocumentType?.Trim()) ||
                string.IsNullOrEmpty(newCorres.DocumentUnit?.Trim()) ||
                correses.Any(c => c.Docbase == newCorres.Docbase
                              && c.DocumentSubType == newCorres.DocumentSubType
                              && c.DocumentType == newCorres.DocumentType
                              && c.DocumentUnit == newCorres.DocumentUnit)
                )
            {
                return await Task.FromResult<FirstDocCorresModel>(null);
            }
            var beforeFDRDCorrespondence = correses.FirstOrDefault(c => c.Docbase == oldCorres.Docbase
                                                && c.DocumentSubType == oldCorres.DocumentSubType
                                                && c.DocumentType == oldCorres.DocumentType
                                                && c.DocumentUnit == oldCorres.DocumentUnit);
            if(beforeFDRDCorrespondence == null)
            {
                return await Task.FromResult<FirstDocCorresModel>(null);
            }
            var afterFDRDCorrespondence = new CorrespondenceFDRD()
            {
                Docbase = newCorres.Docbase,
                DocumentSubType = newCorres.DocumentSubType,
                DocumentType = newCorres.DocumentType,
                DocumentUnit = newCorres.DocumentUnit
            };
            correses.Remove(beforeFDRDCorrespondence);
            correses.Add(afterFDRDCorrespondence);
            if (DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(x => x.UpdateFDRDConfigSetting(correses)))
            {
                _cache.Remove($"{CurrentUser.ID}_CachedfirstDocCorresList");
                LogModifyingFDRDCorrespondenceAction(beforeFDRDCorrespondence, afterFDRDCorrespondence, CurrentUser);
                return await Task.FromResult(newCorres);
            }
            else
            {
                return await Task.FromResult<FirstDocCorresModel>(null);
            }
        }

        private void LogModifyingFDRDCorrespondenceAction(CorrespondenceFDRD beforeFDRDCorrespondence, CorrespondenceFDRD afterFDRDCorrespondence, TrsVwrUser loginUser)
        {
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(x => x.GetConfiguration("correspondence-settings-fd-modify"));

                var paramStr = $"{beforeFDRDCorrespondence.Docbase},{beforeFDRDCorrespondence.DocumentType},{beforeFDRDCorrespondence.DocumentSubType},{beforeFDRDCorrespondence.DocumentUnit},{afterFDRDCorrespondence.Docbase},{afterFDRDCorrespondence.DocumentType},{afterFDRDCorrespondence.DocumentSubType},{afterFDRDCorrespondence.DocumentUnit}";

                string description = "correspondence-settings-fd-modify";
                if (!string.IsNullOrEmpty(description))
                {
                    AuditTrailEntity audit = new AuditTrailEntity()
                    {
                        ActionType = ActionType.Update,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = ObjectType.CorrespondenceSettings,
                        UserName = loginUser.FullName,
                        Parameters = paramStr
                    };
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(x => x.Add(audit));
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        public async Task<FirstDocCorresModel> DeleteFirstDocCorres(FirstDocCorresModel model)
        {
            var correses = GetCorrespondenceSettingsBusiness().GetFDRDConfigSetting();
            if (model == null ||
                string.IsNullOrEmpty(model.Docbase?.Trim()) ||
                string.IsNullOrEmpty(model.DocumentSubType?.Trim()) ||
                string.IsNullOrEmpty(model.DocumentType?.Trim()) ||
                string.IsNullOrEmpty(model.DocumentUnit?.Trim())
                )
            {
                return await Task.FromResult<FirstDocCorresModel>(null);
            }
            var targetFDRDCorrespondence = correses.FirstOrDefault(c => c.Docbase == model.Docbase
                                                                     && c.DocumentSubType == model.DocumentSubType
                                                                     && c.DocumentType == model.DocumentType
                                                                     && c.DocumentUnit == model.DocumentUnit);
            if (targetFDRDCorrespondence == null)
            {
                return await Task.FromResult<FirstDocCorresModel>(null);
            }
            correses.Remove(targetFDRDCorrespondence);
            if (DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(x => x.UpdateFDRDConfigSetting(correses)))
            {
                _cache.Remove($"{CurrentUser.ID}_CachedfirstDocCorresList");
                LogDeletingFDRDCorrespondenceAction(targetFDRDCorrespondence, CurrentUser);
                return await Task.FromResult(model);
            }
            else
            {
                return await Task.FromResult<FirstDocCorresModel>(null);
            }
        }

        public virtual void LogDeletingFDRDCorrespondenceAction(CorrespondenceFDRD fdrdCorrespondence, TrsVwrUser loginUser)
        {
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(x => x.GetConfiguration("correspondence-settings-fd-delete"));

                var paramStr = $"{fdrdCorrespondence.Docbase},{fdrdCorrespondence.DocumentType},{fdrdCorrespondence.DocumentSubType},{fdrdCorrespondence.DocumentUnit}";

                string description = "correspondence-settings-fd-delete";
                if (!string.IsNullOrEmpty(description))
                {
                    AuditTrailEntity audit = new AuditTrailEntity()
                    {
                        ActionType = ActionType.Delete,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = ObjectType.CorrespondenceSettings,
                        UserName = loginUser.FullName,
                        Parameters = paramStr
                    };
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(x => x.Add(audit));
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        #endregion

        #region tortenex correspondence

        public async Task<bool> IsFirstDocSupported()
        {
            return await Task.FromResult(IsDmsTypeSupported("FirstDoc"));
        }
        public async Task<List<CorrespondenceTortenex>> GetTortenexConfigSettings()
        {
            List<CorrespondenceTortenex> correspondences = new List<CorrespondenceTortenex>();
            try
            {
                correspondences.AddRange(GetCorrespondenceSettingsBusiness().GetTortenexConfigSetting());
            }
            catch (Exception ex)
            {
                Log.Error("Cannot Get Tortenex Config Setting.", ex);
                throw;
            }
            return await Task.FromResult(correspondences);
        }
        public async Task<IEnumerable<TortenexModel>> GetTortenexVolumes()
        {
            var volumes = DmsAccessUtil.GetVolumes("TortenexVault", DmsCredential);
            var viewModels = volumes?.Select(v => new TortenexModel
            {
                Name = v.Name,
                RootFolderPath = v.RootFolderPath
            });
            return await Task.FromResult(viewModels);
        }
        public async Task<List<VaultType>> GetTortenexTypes(string volume)
        {
            List<VaultType> list = new List<VaultType>();
            try
            {
                list.AddRange(GetCorrespondenceSettingsBusiness().GetTortenexTypes(volume));
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Cannot GetTortenexTypes.", ex);
            }
            return await Task.FromResult(list);
        }
        public async Task<List<VaultSubType>> GetTortenexSubTypes(string volume, string url)
        {
            List<VaultSubType> list = new List<VaultSubType>();
            try
            {
                list.AddRange(GetCorrespondenceSettingsBusiness().GetTortenexSubTypes(volume, url));
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Cannot GetTortenexSubTypes.", ex);
            }
            return await Task.FromResult(list);
        }
        public async Task<List<VaultClassification>> GetTortenexClassifications(string volume, string url)
        {
            List<VaultClassification> list = new List<VaultClassification>();
            try
            {
                list.AddRange(GetCorrespondenceSettingsBusiness().GetTortenexClassifications(volume, url));
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Cannot GetTortenexClassifications.", ex);
            }
            return await Task.FromResult(list);
        }
        public async Task<VaultSelectedValues> GetSelectedValues(string selectedVolume, string selectedType, string selectedSubtype, string selectedClassify)
        {
            VaultSelectedValues result = new VaultSelectedValues();
            try
            {
                var types = GetCorrespondenceSettingsBusiness().GetTortenexTypes(selectedVolume);
                if (types != null && types.Count > 0)
                {
                    var type = types.Where(item => item.Label == selectedType).FirstOrDefault();
                    if (type != null)
                    {
                        result.SelectedTypes = types;
                        var subTypes = GetCorrespondenceSettingsBusiness().GetTortenexSubTypes(selectedVolume, type.Value);
                        if (subTypes != null && subTypes.Count > 0)
                        {
                            var subType = subTypes.Where(item => item.Label == selectedSubtype).FirstOrDefault();
                            if (subType != null)
                            {
                                result.SelectedSubTypes = subTypes;
                                var classifications = GetCorrespondenceSettingsBusiness().GetTortenexClassifications(selectedVolume, subType.Value);
                                if (classifications != null && classifications.Count > 0)
                                {
                                    var classify = classifications.Where(item => item.Label == selectedClassify).FirstOrDefault();
                                    if (classify != null)
                                        result.SelectedClassifications = classifications;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Cannot GetSelectedValues.", ex);
            }
            return await Task.FromResult(result);
        }
        public async Task<bool> AddTortenexConfigSetting(CorrespondenceTortenex tortenexCorrespondence)
        {
            try
            {
                //get all tortenex correspondences from DB
                var correspondences = new List<CorrespondenceTortenex>(GetCorrespondenceSettingsBusiness().GetTortenexConfigSetting());
                correspondences.Add(tortenexCorrespondence);
                var result = UpdateTortenexConfigSetting(correspondences);
                if (result)
                {
                    LogAddingTortenexCorrespondenceAction(tortenexCorrespondence, CurrentUser);
                }
                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Cannot Update FDRD Config Setting.", ex);
                throw ex;
            }
        }

        public async Task<bool> ModifyTortenexConfigSetting(CorrespondenceTortenex beforeCorrespondence, CorrespondenceTortenex afterCorrespondence)
        {
            try
            {
                //get all tortenex correspondences from DB
                var correspondences = new List<CorrespondenceTortenex>(GetCorrespondenceSettingsBusiness().GetTortenexConfigSetting());
                var targetCorrespondence = correspondences.FirstOrDefault(s =>
                                            s.Volume == beforeCorrespondence.Volume &&
                                            s.Type == beforeCorrespondence.Type &&
                                            s.SubType == beforeCorrespondence.SubType &&
                                            s.Classification == beforeCorrespondence.Classification
                                            );

                if (targetCorrespondence != null)
                {
                    correspondences.Remove(targetCorrespondence);
                    correspondences.Add(afterCorrespondence);
                }
                var result = UpdateTortenexConfigSetting(correspondences);
                if (result)
                {
                    LogModifyingTortenexCorrespondenceAction(beforeCorrespondence, afterCorrespondence, CurrentUser);
                }
                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Cannot Update Tortenex Vault Config Setting.", ex);
                throw ex;
            }
        }
        public async Task<bool> DeleteTortenexConfigSetting(CorrespondenceTortenex selectedCorrespondenceVV)
        {
            try
            {
                //get all tortenex correspondences from DB
                var correspondences = new List<CorrespondenceTortenex>(GetCorrespondenceSettingsBusiness().GetTortenexConfigSetting());
                var selectedCorrespondence = new CorrespondenceTortenex()
                { 
                    Volume = selectedCorrespondenceVV.Volume ?? "", 
                    SubType = selectedCorrespondenceVV.SubType ?? "",
                    Type = selectedCorrespondenceVV.Type ?? "",
                    Classification = selectedCorrespondenceVV.Classification ?? ""
                };
                var targetCorrespondence = correspondences.FirstOrDefault(s =>
                                            s.Volume == selectedCorrespondence.Volume &&
                                            s.SubType == selectedCorrespondence.SubType &&
                                            s.Type == selectedCorrespondence.Type &&
                                            s.Classification == selectedCorrespondence.Classification);
                if (targetCorrespondence != null)
                {
                    correspondences.Remove(targetCorrespondence);
                }
                var result = UpdateTortenexConfigSetting(correspondences);
                if (result)
                {
                    LogDeletingTortenexCorrespondenceAction(selectedCorrespondence, CurrentUser);
                }
                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Cannot Update FDRD Config Setting.", ex);
                throw ex;
            }
        }
        public bool UpdateTortenexConfigSetting(List<CorrespondenceTortenex> list)
        {
            try
            {
                return GetCorrespondenceSettingsBusiness().UpdateTortenexConfigSetting(list);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Cannot GetTortenexClassifications.", ex);
            }
            return false;
        }
        public bool IsTortenexSupported()
        {
            return IsDmsTypeSupported("TortenexVault");
        }

        public virtual void LogAddingTortenexCorrespondenceAction(CorrespondenceTortenex tortenexCorrespondence, TrsVwrUser loginUser)
        {
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(x => x.GetConfiguration("correspondence-settings-vv-add"));

                var paramStr = $"{tortenexCorrespondence.Volume},{tortenexCorrespondence.Type},{tortenexCorrespondence.SubType},{tortenexCorrespondence.Classification}";

                string description = "correspondence-settings-vv-add";
                if (!string.IsNullOrEmpty(description))
                {
                    AuditTrailEntity audit = new AuditTrailEntity()
                    {
                        ActionType = ActionType.Create,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = ObjectType.CorrespondenceSettings,
                        UserName = loginUser.FullName,
                        Parameters = paramStr
                    };
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(x => x.Add(audit));
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        public virtual void LogModifyingTortenexCorrespondenceAction(CorrespondenceTortenex beforeCorrespondence, CorrespondenceTortenex afterCorrespondence, TrsVwrUser loginUser)
        {
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(x => x.GetConfiguration("correspondence-settings-vv-modify"));

                var paramStr = $"{beforeCorrespondence.Volume},{beforeCorrespondence.Type},{beforeCorrespondence.SubType},{beforeCorrespondence.Classification},{afterCorrespondence.Volume},{afterCorrespondence.Type},{afterCorrespondence.SubType},{afterCorrespondence.Classification}";

                string description = "correspondence-settings-vv-modify";
                if (!string.IsNullOrEmpty(description))
                {
                    AuditTrailEntity audit = new AuditTrailEntity()
                    {
                        ActionType = ActionType.Update,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = ObjectType.CorrespondenceSettings,
                        UserName = loginUser.FullName,
                        Parameters = paramStr
                    };
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(x => x.Add(audit));
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        public virtual void LogDeletingTortenexCorrespondenceAction(CorrespondenceTortenex tortenexCorrespondence, TrsVwrUser loginUser)
        {
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(x => x.GetConfiguration("correspondence-settings-vv-delete"));

                var paramStr = $"{tortenexCorrespondence.Volume},{tortenexCorrespondence.Type},{tortenexCorrespondence.SubType},{tortenexCorrespondence.Classification}";

                string description = "correspondence-settings-vv-delete";
                if (!string.IsNullOrEmpty(description))
                {
                    AuditTrailEntity audit = new AuditTrailEntity()
                    {
                        ActionType = ActionType.Delete,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = ObjectType.CorrespondenceSettings,
                        UserName = loginUser.FullName,
                        Parameters = paramStr
                    };
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(x => x.Add(audit));
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        #endregion
    }
}
