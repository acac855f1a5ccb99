/*
 * A named group of machine names and job types with a read-only Id. NameChanged lets listeners
 * react to renames. Both arrays can be replaced whole or edited one entry at a time.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Job.Interface
{
    public interface ICluster
    {
        string Id { get; }
        event EventHandler NameChanged;
        string Name { get; set; }
        string[] JobTypes { get; set; }
        string[] MachineNames { get; set; }
        void AddJobType(string jobType);
        void DeleteJobType(string jobType);
        void AddMachineName(string machineName);
        void DeleteMachineName(string machineName);
    }
}
