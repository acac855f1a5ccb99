/*
 * Commit and rollback of a data access session's pending transaction.
 */
namespace VELTATIA.TRS.Viewer.DataAccess.Interface
{
    public interface IDbTransaction
    {
        void HandleTransaction();

        void Rollback();
    }
}
