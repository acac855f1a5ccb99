using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IAclEntryDBAccess
    {
        DataSet GetApplicationPrivilegeAndDeleted(Int64 userKey, bool isUser, bool combined, object appNameorKey, bool includeDeleted);
    }
}
