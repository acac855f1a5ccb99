/*
 * Service over VelvovoHealthMonitor records keyed by long id; nullable results allow a third
 * outcome.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IHealthMonitorService
    {
        bool? UpdateAlias(long id, string alias);

        bool? DeleteInstance(long id);

        IList<VelvovoHealthMonitor> GetAll();
    }
}
