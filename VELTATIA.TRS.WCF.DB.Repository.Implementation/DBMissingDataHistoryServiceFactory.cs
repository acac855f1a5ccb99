/*
 * Adds no members; it binds DBBaseFactory to the missing-data history service contract and exposes
 * it through its factory interface.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
	public class DBMissingDataHistoryServiceFactory : DBBaseFactory<IDBMissingDataHistoryService>, IDBMissingDataHistoryServiceFactory
	{
	}
}
