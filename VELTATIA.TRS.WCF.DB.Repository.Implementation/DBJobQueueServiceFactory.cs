namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using VELTATIA.TRS.WCF.DB.Contract;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;
    using log4net;

    /// <summary>
    /// All behaviour comes from DBBaseFactory; the type argument selects the job-queue service
    /// contract.
    /// </summary>
    public class DBJobQueueServiceFactory: DBBaseFactory<IDBJobQueueService>, IDBJobQueueServiceFactory
    {
       
        public DBJobQueueServiceFactory() : base()
        {
        }
    }
}
