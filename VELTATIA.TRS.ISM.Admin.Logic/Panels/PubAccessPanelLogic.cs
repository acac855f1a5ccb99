using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.ISM.Admin.Interface.Enums;

namespace VELTATIA.TRS.ISM.Admin.Logic.Panels
{
    /// <summary>
    /// The publisher access panel of the administration: what a user or group holds on the
    /// categories, products, publication types and publications. The levels of access build on
    /// each other: Browse reads, Modify also changes, Create also creates, Owner also deletes;
    /// Denied is an entry granting nothing, NotSet no entry (the object inherits).
    /// </summary>
    public class PubAccessPanelLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const AccessPrivileges Browse = AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS;
        private const AccessPrivileges Modify = Browse | AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS;
        private const AccessPrivileges Create = Modify | AccessPrivileges.Create;
        private const AccessPrivileges Owner = Create | AccessPrivileges.ACCESSPRIVILEGE_DELETE_ACCESS;

        [Dependency]
        public Func<IGrantedObject> GetGrantedObjectService { get; set; }

        [Dependency]
        public Func<IPubPublication> GetPubPublicationService { get; set; }

        /// <summary>
        /// The level of access the rights amount to; no rights is NotSet.
        /// </summary>
        public ItemPrivilege Privilege2ItemPrivilege(IPrivileges privileges, bool isCombinedPrivileges)
        {
            if (privileges == null)
                return ItemPrivilege.NotSet;
            if (privileges.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_DELETE_ACCESS))
                return ItemPrivilege.Owner;
            if (privileges.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS))
                return privileges.GetPrivilege(AccessPrivileges.Create) ? ItemPrivilege.Create : ItemPrivilege.Modify;
            return privileges.GetPrivilege(AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS) ? ItemPrivilege.Browse : ItemPrivilege.Denied;
        }

        /// <summary>
        /// The access bits of a level, none for Denied and for the levels that leave no entry.
        /// </summary>
        private static AccessPrivileges ItemPrivilege2Access(ItemPrivilege itemPrivilege)
        {
            switch (itemPrivilege)
            {
                case ItemPrivilege.Browse: return Browse;
                case ItemPrivilege.Modify: return Modify;
                case ItemPrivilege.Create: return Create;
                case ItemPrivilege.Owner: return Owner;
                default: return AccessPrivileges.Disabled;
            }
        }

        /// <summary>
        /// Replaces the entries of the security object on the objects: NotSet (and Inherit, None)
        /// leave none, Denied an entry granting nothing, the other levels an entry with their access
        /// bits and the feature rights given. False when a save fails.
        /// </summary>
        public bool SaveAccessPrivileges(ISecurityObject securityObject, IProducts product, ItemPrivilege itemPrivilege,
            IList<IGrantedObject> grantedObjects, Privileges accessPrivileges)
        {
            try
            {
                foreach (IGrantedObject grantedObject in grantedObjects)
                {
                    grantedObject.ProductID = product.ID;
                    grantedObject.Revoke(securityObject);
                    if (itemPrivilege == ItemPrivilege.NotSet || itemPrivilege == ItemPrivilege.Inherit || itemPrivilege == ItemPrivilege.None)
                        continue;

                    long flags = (long)ItemPrivilege2Access(itemPrivilege);
                    if (itemPrivilege != ItemPrivilege.Denied && accessPrivileges != null)
                        flags |= accessPrivileges.GetPrivilegeFlag(typeof(AccessPrivileges));
                    grantedObject.Privileges = new Privileges(typeof(AccessPrivileges), flags);
                    grantedObject.Grant(securityObject);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Saving the publisher access privileges of [{securityObject?.Name}] failed.", e);
                return false;
            }
        }
    }
}
