using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// All behaviour is inherited from DBBaseFactory&lt;IDBDocumentService&gt;; this class only
    /// adds the interface.
    /// </summary>
    public class DBDocumentServiceFactory : DBBaseFactory<IDBDocumentService>, IDBDocumentServiceFactory
    {

    }
}
