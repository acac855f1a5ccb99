/*
 * Closes the generic base factory over the application service contract to implement its factory
 * interface, adding no members.
 */
#region Using...

using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBApplicationServiceFactory : DBBaseFactory<IDBApplicationService>, IDBApplicationServiceFactory
    {
    }
}
