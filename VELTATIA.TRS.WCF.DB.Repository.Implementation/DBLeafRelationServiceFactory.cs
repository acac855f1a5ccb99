/*
 * Binds the shared base factory to the IDBLeafRelationService contract for use as
 * IDBLeafRelationServiceFactory; it adds only a parameterless constructor.
 */
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Implementation;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBLeafRelationServiceFactory : DBBaseFactory<IDBLeafRelationService>, IDBLeafRelationServiceFactory
    {
        #region [ CTORS ]
        public DBLeafRelationServiceFactory() : base()
        {
        }
        #endregion
    }
}
