using System.Collections.Generic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface
{
    /// <summary>The access control entries: privileges of users and groups on objects.</summary>
    public interface IAclEntryDBAccess
    {
        /// <summary>The entries of these users or groups on objects of this type (all types when objectType is null).</summary>
        List<ObjectAccess> GetAclEntries(IEnumerable<long> userKeys, long? objectType);
    }
}
