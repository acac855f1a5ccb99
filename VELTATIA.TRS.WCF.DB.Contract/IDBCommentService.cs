/*
 * Service contract over IDBService and the generic IRepository for EctdComment, adding nothing.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBCommentService : IDBService, IRepository<EctdComment>
    {
    }
}
