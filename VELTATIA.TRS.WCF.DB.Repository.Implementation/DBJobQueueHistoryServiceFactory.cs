namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using VELTATIA.TRS.WCF.DB.Contract;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;
    using log4net;

    /// <summary>
    /// All behaviour comes from DBBaseFactory; the type argument picks the job-queue-history
    /// service contract.
    /// </summary>
    public class DBJobQueueHistoryServiceFactory: DBBaseFactory<IDBJobQueueHistoryService>, IDBJobQueueHistoryServiceFactory
    {
       
        public DBJobQueueHistoryServiceFactory() : base()
        {
        }
    }
}
