using System;
using System.Reflection;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Job.Logic.Clustering;

namespace VELTATIA.TRS.Pub.Main.Logic.Helper
{
    public class ServerClusterHelper
    {
        #region Log4net Declaration
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Dependency Injection Functions

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        [Dependency]
        public Func<ClusterManager> GetClusterManager { get; set; }
        #endregion

        /// <summary>
        /// This function is used to determine if this application is configured to use the ClusterManager for routing Jobs.
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool IsUsingClusterManager(JobOptions options)
        {
            try
            {
                string service = GetServiceHelper().LoginService.Service;
                var clusterManager = GetClusterManager().GetClusterManager(service);

                // A null Property makes the job type null; any failure returns false, meaning no
                // cluster routing.
                return clusterManager.GetClusterNames(options.Property?.GetValue("Job Type").ToString()).Length > 0;
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred determining to use server cluster manager.", ex);
            }

            return false;
        }

        /// <summary>
        /// This function is used to determine if this application is configured to use the ClusterManager for routing Jobs.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool IsUsingClusterManager(JobQueueType type)
        {
            try
            {
                string service = GetServiceHelper().LoginService.Service;
                var clusterManager = GetClusterManager().GetClusterManager(service);
                // "f" formats the queue type as its enum name, which is used as the cluster job
                // type.
                return clusterManager.GetClusterNames(type.ToString("f")).Length > 0;
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred determining to use server cluster manager.", ex);
            }

            return false;
        }
    }
}
