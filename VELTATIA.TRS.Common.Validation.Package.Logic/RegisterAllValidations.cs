/*
 * Puts every located validation into a Unity child container. That child is registered in the
 * parent as a container-controlled singleton, named by IValidation's full name.
 */
using System;
using System.Reflection;
using VELTATIA.TRS.Common.Validation.Package.Interface;
using VELTATIA.TRS.eCTD.Validation.Core.Interface;
using log4net;
using Unity;
using Unity.Lifetime;

namespace VELTATIA.TRS.Common.Validation.Package.Logic
{
    public class RegisterAllValidations
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool Register(IUnityContainer container, ValidationLocator validationLocator)
        {
            try
            {
                //Create a child container
                var childContainer = container.CreateChildContainer();
                container.RegisterInstance(typeof(IValidation).FullName, childContainer,
                    new ContainerControlledLifetimeManager());

                foreach (var validation in validationLocator.AllValidations)
                {
                    var validationType = validation.Value.GetType();
                    // Reading Value creates the lazy export. Each instance is named by its
                    // concrete type's full name, so exports of the same class share one name.
                    childContainer.RegisterInstance<IValidation>(validationType.FullName, validation.Value);
                    // Injects dependencies into the already-created instance through the child,
                    // which can also resolve the parent's registrations.
                    childContainer.BuildUp(validationType, validation.Value);
                }

                // Failures are rethrown, so the method only ever returns true.
                return true;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Register threw exception: ", ex);
                throw;
            }
        }
    }
}
