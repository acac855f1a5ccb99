namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using VELTATIA.TRS.WCF.DB.Contract;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;
    using log4net;

    /// <summary>
    /// Adds nothing to DBBaseFactory; the type argument alone selects the leaf-node-history service
    /// contract.
    /// </summary>
    public class DBLeafNodeHistoryServiceFactory: DBBaseFactory<IDBLeafNodeHistoryService>, IDBLeafNodeHistoryServiceFactory
    {
       
        public DBLeafNodeHistoryServiceFactory() : base()
        {
        }
    }
}
