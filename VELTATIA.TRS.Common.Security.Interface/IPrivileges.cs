/*
 * Privilege set keyed by arbitrary objects, with a lock flag, a long flag value per type, loading
 * and combining sets by type, and a module-level lookup. It is IDisposable, so holders dispose it
 * when they are done.
 */
using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface IPrivileges : IDisposable
    {
        bool IsLocked { get; set; }

        bool HasPrivilege(object key);

        bool GetPrivilege(object key);

        void SetPrivilege(object key, bool privilege);

        long GetPrivilegeFlag(Type type);

        IPrivileges LoadPrivileges(Type type, long privilege);

        IPrivileges CombinePrivilege(Type type, IPrivileges priv1, IPrivileges priv2);

        AccessPrivileges GetModulePrivEnum(Modules module, AccessPrivileges first);
    }
}
