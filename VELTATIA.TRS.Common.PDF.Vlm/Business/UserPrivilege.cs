/*
 * Builds a map for the logged-in user from privilege names to whether each privilege is granted
 * for the ectdXpresso product, and answers single-name checks from that map. The login service and
 * product lookup arrive as factory delegates through Unity property injection. Dispose clears
 * them, and after that both methods fail. GetVlmUserPrivileges does all its work synchronously and
 * wraps the finished map in a completed Task; CheckPrivilege awaits that Task and looks up one
 * key. The map is rebuilt on every call, so nothing is cached between checks.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using Unity;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{

    public class UserPrivilege : IDisposable
    {
        /// <summary>
        /// One logger is shared by all instances and is named after this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        [Dependency]
        public Func<ILoginService> GetLoginService { get; set; }
        [Dependency]
        public Func<IProducts> GetProduct { get; set; }
        #region Constructor
        /// <summary>
        /// Does nothing; the two delegates can be used only after the container has injected them.
        /// </summary>
        public UserPrivilege()
        {

        }

        #endregion Constructor
        /// <summary>
        /// Returns 20 entries, 15 admin privileges followed by 5 access privileges, each keyed by
        /// its enum member name.
        /// </summary>
        public Task<IDictionary<string, bool>> GetVlmUserPrivileges()
        {

            IDictionary<string, bool> VlmUserPrivileges = null;
            try
            {
                VlmUserPrivileges = new Dictionary<string, bool>();
                // Each delegate is invoked to get a fresh service, and the current user is then
                // read from it.
                var user = GetLoginService().User;

                // The product is looked up by the enum member's name as a string, here
                // "ectdXpresso".
                var Productname = Enum.GetName(typeof(TrsProducts), TrsProducts.ectdXpresso);

                var productid = GetProduct().GetProductByName(Productname).ID;
                Privileges Privilege = null;

                // The arguments are "DEFAULT", an empty string and the product id. The as cast
                // yields null when the result is not a Privileges, and the next line then throws
                // into the catch below.
                Privilege = user.GetCombinedPrivileges("DEFAULT", "", productid) as Privileges;

                // Every privilege below is read from this one flag word.
                long vFlags = Privilege.GetPrivilegeFlag(null);

                // Admin Privileges
                string VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.MANAGE_USERS);
                // A privilege is true when its bit is set in the flag word; for example, if a
                // member were 0x1 and vFlags 0x5, then 0x5 & 0x1 = 1, which is greater than 0 and
                // gives true.
                bool VLMval = (vFlags & ((long)AdminPrivileges.MANAGE_USERS)) > 0 ? true : false;
                // Add throws on a repeated key, so every name added must be distinct across both
                // enums.
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.MANAGE_GROUPS);
                VLMval = (vFlags & ((long)AdminPrivileges.MANAGE_GROUPS)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.FOLDER_MANAGEMENT);
                VLMval = (vFlags & ((long)AdminPrivileges.FOLDER_MANAGEMENT)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.ADMINISTER_COLLAPSED_FOLDER);
                VLMval = (vFlags & ((long)AdminPrivileges.ADMINISTER_COLLAPSED_FOLDER)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.BACKUPRESTORE);
                VLMval = (vFlags & ((long)AdminPrivileges.BACKUPRESTORE)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.MOVE_CHECKINCHECKOUT);
                VLMval = (vFlags & ((long)AdminPrivileges.MOVE_CHECKINCHECKOUT)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.SET_SECURITY_ENFORCEMENT);
                VLMval = (vFlags & ((long)AdminPrivileges.SET_SECURITY_ENFORCEMENT)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.GENERIC_ADMINISTRATION);
                VLMval = (vFlags & ((long)AdminPrivileges.GENERIC_ADMINISTRATION)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.EXPORT_FILES);
                VLMval = (vFlags & ((long)AdminPrivileges.EXPORT_FILES)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.ALTER_ACLS);
                VLMval = (vFlags & ((long)AdminPrivileges.ALTER_ACLS)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.TROUBLESHOOT_FILES);
                VLMval = (vFlags & ((long)AdminPrivileges.TROUBLESHOOT_FILES)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.ADMINISTER_SCANNER);
                VLMval = (vFlags & ((long)AdminPrivileges.ADMINISTER_SCANNER)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.SET_USER_INTERFACE);
                VLMval = (vFlags & ((long)AdminPrivileges.SET_USER_INTERFACE)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.PURGE_OBSOLETE_LEAF);
                VLMval = (vFlags & ((long)AdminPrivileges.PURGE_OBSOLETE_LEAF)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AdminPrivileges), AdminPrivileges.SSO_ADMINISTRATION);
                VLMval = (vFlags & ((long)AdminPrivileges.SSO_ADMINISTRATION)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                // Access Privileges
                VLMkey = Enum.GetName(typeof(AccessPrivileges), AccessPrivileges.READ);
                // Access privileges are tested against the same flag word as admin privileges, so
                // an access bit equal to an admin bit gives both keys the same answer.
                VLMval = (vFlags & ((long)AccessPrivileges.READ)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AccessPrivileges), AccessPrivileges.COMMENT);
                VLMval = (vFlags & ((long)AccessPrivileges.COMMENT)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AccessPrivileges), AccessPrivileges.WRITE);
                VLMval = (vFlags & ((long)AccessPrivileges.WRITE)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AccessPrivileges), AccessPrivileges.DELETE);
                VLMval = (vFlags & ((long)AccessPrivileges.DELETE)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);

                VLMkey = Enum.GetName(typeof(AccessPrivileges), AccessPrivileges.RENAME);
                VLMval = (vFlags & ((long)AccessPrivileges.RENAME)) > 0 ? true : false;
                VlmUserPrivileges.Add(VLMkey, VLMval);
            }
            catch (Exception e)
            {
                Log.Error("GetVlmUserPrivileges throws exception", e);
                // The error is logged and rethrown. Because this method is not async, the
                // exception comes straight from the call instead of inside the returned Task.
                throw;
            }

            // Task.FromResult wraps a map that is already built; no work runs asynchronously.
            return Task.FromResult(VlmUserPrivileges);
        }

        public async Task<bool> CheckPrivilege(string funtionality)
        {
            // Because this method is async, an exception thrown by the call is captured into this
            // method's Task.
            var userPrivileges = await GetVlmUserPrivileges();
            bool hasPrivilege = false;
            // Lookup uses the exact, case-sensitive key, so a name that is missing or differs in
            // case leaves hasPrivilege false.
            userPrivileges?.TryGetValue(funtionality, out hasPrivilege);
            return hasPrivilege;
        }

        public virtual void Dispose()
        {
            // After Dispose both delegates are null, so a later privilege call throws
            // NullReferenceException, which is logged and rethrown.
            GetLoginService = null;
            GetProduct = null;
        }
    }
}
