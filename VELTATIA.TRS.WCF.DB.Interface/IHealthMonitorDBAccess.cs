/*
 * Health monitor store: AddNew and Find take a name and an int type and return a nullable long,
 * not an object. Update takes a VelvovoHealthMonitor, while Delete and UpdateAlias take a long id.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IHealthMonitorDBAccess
    {
        long? AddNew(string name, int type);
        long? Update(VelvovoHealthMonitor healthMonitor);
        long? Find(string name, int type);
        long? Delete(long id);
        IList<VelvovoHealthMonitor> GetListHealthMonitor();
        long? UpdateAlias(long id, string alias);
    }
}
