using System;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Health record of one service instance, mirrored to and from the VelvovoHealthMonitor data
    /// object.
    /// </summary>
    public interface IHealthMonitor : IWCFObject<VelvovoHealthMonitor>
    {
        long ID { get; set; }
        string InstanceName { get; set; }
        string Alias { get; set; }
        int Type { get; set; }
        string InstanceData { get; set; }
        DateTime LastModified { get; set; }

        void Initialize();
        /// <summary>
        /// Adds the named service with its state, or updates it when a service of that name is
        /// already present.
        /// </summary>
        void AddOrUpdateService(string name, ServiceState state);
    }
}
