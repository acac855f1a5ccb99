using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.ISM.Admin.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.ISM.Admin.Logic.Panels
{
    /// <summary>
    /// The eCTD access panel of the administration: what a user or group holds on the regions,
    /// applications and sequences. An object with an entry of its own is allowed when the entry
    /// grants Read, denied when it grants nothing; without an entry it inherits.
    /// </summary>
    public class EctdAccessPanelLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<ICustomStatus> GetCustomStatusService { get; set; }

        [Dependency]
        public Func<IRegionalObject> GetRegionalObjectService { get; set; }

        [Dependency]
        public Func<IGrantedObject> GetGrantedObjectService { get; set; }

        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationService { get; set; }

        [Dependency]
        public Func<IGrantedSubmission> GetGrantedSubmission { get; set; }

        [Dependency]
        public Func<IDBAclEntryRepository> GetDBAclEntryRepository { get; set; }

        /// <summary>
        /// The entries of the security object (with its groups' when combined) on the sequences of
        /// the application.
        /// </summary>
        public DataSet GetSubmissionPriv(long securityId, bool isCombinedPrivileges, long applicationKey)
        {
            return GetDBAclEntryRepository().GetSubmissionPriv(securityId, isCombinedPrivileges, applicationKey);
        }

        /// <summary>
        /// The item privilege shown for the privileges read for an object: no privileges inherit
        /// (combined: nothing reaches the object), Read allows, anything else denies.
        /// </summary>
        public ItemPrivilege GetSubmissionAccess(IPrivileges privileges, bool isCombinedPrivileges)
        {
            if (privileges == null)
            {
                return isCombinedPrivileges ? ItemPrivilege.None : ItemPrivilege.Inherit;
            }

            return privileges.GetPrivilege(AccessPrivileges.Read) ? ItemPrivilege.Allow : ItemPrivilege.Deny;
        }

        /// <summary>
        /// Replaces the entries of the security object on the objects: Inherit and None leave no
        /// entry, Deny an entry granting nothing, Allow an entry with the access privileges given
        /// (the object's own when none are given) and Read. False when a save fails.
        /// </summary>
        public bool SaveAccessPrivileges(ISecurityObject securityObject, IProducts product, ItemPrivilege itemPrivilege,
            IList<IGrantedObject> grantedObjects, Privileges accessPrivileges)
        {
            try
            {
                foreach (var grantedObject in grantedObjects)
                {
                    grantedObject.ProductID = product.ID;
                    grantedObject.Revoke(securityObject);
                    if (itemPrivilege == ItemPrivilege.Inherit || itemPrivilege == ItemPrivilege.None)
                    {
                        continue;
                    }

                    var privileges = new Privileges(typeof(AccessPrivileges));
                    if (itemPrivilege != ItemPrivilege.Deny)
                    {
                        var granted = accessPrivileges ?? grantedObject.Privileges;
                        if (granted != null)
                        {
                            privileges = new Privileges(typeof(AccessPrivileges), granted.GetPrivilegeFlag(typeof(AccessPrivileges)));
                        }

                        privileges.SetPrivilege(AccessPrivileges.Read, true);
                    }

                    grantedObject.Privileges = privileges;
                    grantedObject.Grant(securityObject);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Saving the access privileges of [{securityObject?.Name}] failed.", e);
                return false;
            }
        }
    }
}
