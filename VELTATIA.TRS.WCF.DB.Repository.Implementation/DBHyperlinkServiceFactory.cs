namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    using VELTATIA.TRS.WCF.DB.Contract;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;
    using log4net;

    /// <summary>
    /// Adds nothing to DBBaseFactory; the type argument alone selects the hyperlink service
    /// contract.
    /// </summary>
    public class DBHyperlinkServiceFactory: DBBaseFactory<IDBHyperlinkService>, IDBHyperlinkServiceFactory
    {
       
        public DBHyperlinkServiceFactory() : base()
        {
        }
    }
}
