using System;

namespace VELTATIA.TRS.Job.Interface
{
    /// <summary>
    /// The screen the cluster presenter drives: it raises the user's actions as events (the
    /// sender carries the name acted on) and shows the clusters, job types and machine names.
    /// </summary>
    public interface IClusterView
    {
        event EventHandler Load;
        event EventHandler Save;
        event EventHandler Reset;
        event EventHandler ClusterAdding;
        event EventHandler ClusterRenaming;
        event EventHandler ClusterDeleted;
        event EventHandler ClusterChanged;
        event EventHandler JobTypeSelected;
        event EventHandler JobTypeUnselected;
        event EventHandler MachineNameSelected;
        event EventHandler MachineNameUnselected;
        event EventHandler MachineNameAdding;
        event EventHandler MachineNameDeleting;

        string[] SelectedJobTypes { get; set; }
        string[] SelectedMachineNames { get; set; }

        void AddClusters(string[] clusterNames);
        void AddJobTypes(string[] jobTypes);
        void AddMachineNames(string[] machineNames);
        void AddCluster(string name);
        void RenameCluster(string newName);
        void DeleteCluster(string name);
        void AddMachineName(string machineName);
        void DeleteMachineName(string machineName);
    }
}
