/*
 * Custom status access: add, update and delete by key, look up by status name and type, and check
 * with a bool whether a status key is in use.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ICustomStatusDBAccess
    {
        Int64? AddNew(VelvovoCustomstatus param);
        Int64? Update(VelvovoCustomstatus param);
        Int64? Delete(Int64 param);
        VelvovoCustomstatus GetCustomStatus(string statusName, string statusType);
        bool IsCustomStatusUsed(long customStatusKey);
    }
}
