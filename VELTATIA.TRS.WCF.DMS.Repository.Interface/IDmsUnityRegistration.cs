/*
 * Lets a driver add its own type registrations to a given Unity container.
 */
using Unity;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsUnityRegistration
    {
        void FluentUnityRegistration(IUnityContainer container);
    }
}
