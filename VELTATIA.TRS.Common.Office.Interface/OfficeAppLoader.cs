/*
 * Picks a driver assembly from the OfficeSuite app setting through OfficeAssemblyHelper, loads it,
 * and lets its RegisterType class register implementations in the Unity container. It then stores
 * the driver's reported Office version in a static property that other code can read.
 */
using System;
using System.Configuration;
using System.Reflection;
using Unity;
using Unity.Injection;

namespace VELTATIA.TRS.Common.Office.Interface
{
    public static class OfficeAppLoader
    {
        /// <summary>
        /// Holds its default, OfficeTypeNotRetrieved, until RegisterType completes without error.
        /// </summary>
        public static OfficeType OfficeVersion { get; set; }

        public static void RegisterType(IUnityContainer container, bool isNETFramework)
        {
            string officeAssemblyName = OfficeAssemblyHelper.GetAssemblyName(ConfigurationManager.AppSettings["OfficeSuite"] ?? "", isNETFramework);

            try
            {
                Assembly assembly = Assembly.Load(officeAssemblyName);
                // The class must be named RegisterType and sit in a namespace equal to the
                // assembly name, as in VELTATIA.DRALEVO.Common.Office.Microsoft.RegisterType; any
                // other class gives null here.
                IRegisterType registerType = assembly.CreateInstance(officeAssemblyName + ".RegisterType") as IRegisterType;
                registerType.Register(container);
                OfficeVersion = registerType.GetOfficeVersion();
            }
            catch
            {
                // Every failure in the try block, from loading, casting or registering, surfaces
                // as this one exception naming the assembly.
                throw new Exception("Cannot find an Office driver " + officeAssemblyName);
            }
        }
    }
}
