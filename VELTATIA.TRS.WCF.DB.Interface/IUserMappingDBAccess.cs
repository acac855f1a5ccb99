/*
 * Declares add, update and delete for VelvovoUsermapping records keyed by Int64, with no lookup.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IUserMappingDBAccess
    {
        Int64? AddNew(VelvovoUsermapping param);
        Int64? Delete(Int64 param);
        Int64? Update(VelvovoUsermapping param);
    }
}
