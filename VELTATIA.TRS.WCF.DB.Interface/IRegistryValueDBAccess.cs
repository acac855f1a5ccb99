/*
 * Declares add, update and delete for VelvovoRegistryValue records keyed by long, and
 * OpenRegistryValue, which returns a DataSet without any filter argument.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IRegistryValueDBAccess
    {
        DataSet OpenRegistryValue();
        long? AddNew(VelvovoRegistryValue param);
        long? Delete(long param);
        long? Update(VelvovoRegistryValue param);
    }
}
