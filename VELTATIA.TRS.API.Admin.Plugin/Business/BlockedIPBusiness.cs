/*
 * Lists the IP addresses that are still blocked and lifts the block on one. Blocks are config
 * entries under "IP Address", each naming an IP and the time it was blocked, and an entry counts
 * as active while its time is within blockedMinutesTime minutes of now. Unblocking resets the IP's
 * failed-logon counter in the "User Logon" registry, backdates its block time so it falls out of
 * the window, and writes an audit entry. GetBlockList always reloads the config and leaves
 * filtering by age to its callers.
 */
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public class BlockedIPBusiness : BaseAdminLogic
    {
        /// <summary>
        /// Read once in the constructor; a later change to AppSetting.IPAddressBlockTime is not
        /// seen by this instance.
        /// </summary>
        private readonly int blockedMinutesTime;
        private const string IPAddressKey = "IP Address";
        private const string UserLogonFactoryKey = "User Logon";
        private const string LogonFailedKey = "LogonFailed";
        private Func<RegistryFactory> _registryFactory { get; }
        private Func<IConfig> _configFunc { get; }
        private IServiceHelper _serviceHelper { get; }
        private ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ApiUserService _apiUserService;

        public BlockedIPBusiness(Func<IConfig> configFunc,
            Func<RegistryFactory> registryFactory,
            IServiceHelper serviceHelper,
            ApiUserService apiUserService)
        {
            _configFunc = configFunc;
            _registryFactory = registryFactory;
            _serviceHelper = serviceHelper;
            _apiUserService = apiUserService;
            blockedMinutesTime = AppSetting.IPAddressBlockTime;
        }
        /// <summary>
        ///  Get blocked time ip address list .
        /// </summary>
        /// <returns></returns>
        public async Task<List<BlockedIPModel>> GetBlockedIpList()
        {
            var listBlockedIp = new List<BlockedIPModel>();
            try
            {
                var userTimeZone = _apiUserService.GetCurrentTimeZoneUser(this._serviceHelper.LoginService.User);
                var userRegistry = this._apiUserService.GetUserDateTimeFormat(this._serviceHelper.LoginService.User, null);
                // Get ip in time block
                var BlockedIpList = GetBlockList()
                    .Where(x => DateTime.Now.Subtract(x.BlockedDate).TotalMinutes <= blockedMinutesTime)
                    .OrderByDescending(x => x.BlockedDate)
                    .ToList();
                if (BlockedIpList.Count > 0)
                {
                    foreach (var item in BlockedIpList)
                    {
                        // Conversion to the user's zone happens only after filtering, because the
                        // window check compares stored local times with DateTime.Now.
                        item.BlockedDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(item.BlockedDate, userTimeZone);
                    }
                    listBlockedIp = BlockedIpList;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                // The original exception is only logged; callers get a generic exception with a
                // fixed message.
                throw new Exception("There is error when get blocked IP list");
            }

            return await Task.FromResult(listBlockedIp);
        }

        /// <summary>
        /// Unblocked ip address
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public async Task<ApiResult> UnblockIpAddress(string ipAddress)
        {
            try
            {
                // True means the block already expired, so nothing is reset. An IP with no entry
                // gives false and still goes through the reset steps below.
                if (CheckIPUnblock(ipAddress))
                {
                    return await Task.FromResult(new ApiResult()
                    {
                        Success = false,
                        Messages = new List<ErrorMessage>() {
                            new ErrorMessage
                            {
                                Message = "admin_unblock_ip_already",
                            } }
                    });
                }
                // Steps save one after another with no rollback, so a failure in a later step
                // leaves earlier changes saved and returns the failure message.
                UpdateNumberLoginFailed(ipAddress);
                UpdateTimeIpBlocked(ipAddress);
                RecordLog(ipAddress);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return await Task.FromResult(new ApiResult()
                {
                    Success = false,
                    Messages = new List<ErrorMessage>() {
                        new ErrorMessage
                        {
                            Message = "admin_block_ip_failed",
                        } }
                });
            }
            return await Task.FromResult(new ApiResult()
            {
                Success = true,
                Messages = new List<ErrorMessage>() {
                        new ErrorMessage
                        {
                            Message = "admin_block_ip_successful",
                        } }
            });
        }
        private void UpdateNumberLoginFailed(string ipAddress)
        {
            var registry = _registryFactory().CreateRegistry(UserLogonFactoryKey);
            var objKey = registry.Users.OpenSubKey(ipAddress, false);

            if (objKey == null)
            {
                // An IP with no subkey gets one, so the counter is always written as 0.
                objKey = registry.Users.CreateSubKey(ipAddress);
            }
            objKey.SetValue(LogonFailedKey, 0);
            registry.Save();
        }

        private void UpdateTimeIpBlocked(string ipAddress)
        {
            var config = _configFunc().GetConfig(IPAddressKey, ipAddress);
            var blockedTime = DateTime.Now;
            // Stored time is now minus the block time, e.g. 30 minutes at 10:00 stores 09:30; from
            // 10:00:01 the elapsed time exceeds 30, so the IP leaves the list and CheckIPUnblock
            // reports it as unblocked.
            blockedTime = blockedTime.AddMinutes(-blockedMinutesTime);
            // Written with ToString() and read back with DateTime.Parse, both in the current
            // culture, so writer and reader must share a culture format; fractional seconds are
            // dropped.
            config.StringValue = blockedTime.ToString();
            config.Save();
        }
        private void RecordLog(string ipAddress)
        {
            // The audit entry is filed under the current user's ID, with that user's name and the
            // IP as its message parameters.
            _serviceHelper.AuditTrailService.Audit(
                    new TrsHistory(
                        _serviceHelper.LoginService.User.ID,
                            (int)AuditTrailFeature.UnblockIpAddress, "AuditTrail.Unblock.IpAddress",
                                new string[] {
                                _serviceHelper.LoginService.User.Name,
                                ipAddress
                                        }));
        }

        private List<BlockedIPModel> GetBlockList()
        {
            // Clearing the cache first makes the list reflect entries saved by other requests,
            // including ones just backdated here.
            _configFunc().ClearCache();
            // Fields are read by reflection through the ValueName and StringValue properties; a
            // value that DateTime.Parse cannot read throws and aborts the whole list.
            return _configFunc().GetConfigList(IPAddressKey) // get blocked IP list
                .Cast<object>()
                .Select(x => new BlockedIPModel
                {
                    IpAddress = x.GetType().GetProperty("ValueName").GetValue(x).ToString(),
                    BlockedDate = DateTime.Parse(x.GetType().GetProperty("StringValue").GetValue(x).ToString()),
                    Status = "Blocking"
                })
                .ToList();
        }
        private bool CheckIPUnblock(string ipAddress)
        {
            // With duplicate entries for one IP, only the first is checked.
            var ipAddressBlockList = GetBlockList().FirstOrDefault(x => x.IpAddress == ipAddress);
            if (ipAddressBlockList != null)
            {
                return DateTime.Now.Subtract(ipAddressBlockList.BlockedDate).TotalMinutes > blockedMinutesTime;
            }
            return false;
        }
    }
}
