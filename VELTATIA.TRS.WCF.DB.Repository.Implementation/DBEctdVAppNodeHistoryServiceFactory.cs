/*
 * Supplies IDBEctdVAppNodeHistoryService channels; it adds nothing, so all creation behaviour
 * comes from DBBaseFactory.
 */
using System.ServiceModel;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBEctdVAppNodeHistoryServiceFactory : DBBaseFactory<IDBEctdVAppNodeHistoryService>, IDBEctdVAppNodeHistoryServiceFactory
    {



    }

}
