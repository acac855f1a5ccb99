/*
 * Applies the unity section of the application's configuration file to a given container, logging
 * each failure as fatal before rethrowing it.
 */
using System;
using Unity;
using Unity.Resolution;
using System.Configuration;
using Microsoft.Practices.Unity.Configuration;
using log4net;

namespace VELTATIA.TRS.Unity.Container
{
    public static class UnityContainerConfig
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void GetUnityContainerViaConfig(IUnityContainer container)
        {
            try
            {
                UnityConfigurationSection section = (UnityConfigurationSection)ConfigurationManager.GetSection("unity");
                // A missing section, or one with no containers, leaves the container untouched.
                if (section != null && section.Containers.Count > 0)
                {
                    try
                    {
                        section.Configure(container);
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsFatalEnabled) Log.Fatal("Exception configuring Unity: ", ex);
                        // The outer catch logs this same failure a second time before it reaches
                        // the caller.
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches a section that cannot be cast to UnityConfigurationSection.
                if (Log.IsFatalEnabled) Log.Fatal("Loading Unity Configuration threw exception: ", ex);
                throw;
            }
        }
    }
}
