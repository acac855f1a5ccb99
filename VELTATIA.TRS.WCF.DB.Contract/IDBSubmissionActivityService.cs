
/*
 * Service contract with no members beyond those it inherits from the disposable IDBService.
 */
namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBSubmissionActivityService : IDBService
    {
    }
}
