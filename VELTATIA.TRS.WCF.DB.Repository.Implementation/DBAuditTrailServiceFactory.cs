using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Empty subclass that binds the shared factory logic to the audit trail contract.
    /// </summary>
    public class DBAuditTrailServiceFactory : DBBaseFactory<IDBAuditTrailService>, IDBAuditTrailServiceFactory
    {
    }
}
