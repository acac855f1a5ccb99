/*
 * Binds the generic base factory to the comment service contract as a separate type that declares
 * only an empty public constructor.
 */
#region

using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBCommentServiceFactory : DBBaseFactory<IDBCommentService>,
        IDBCommentServiceFactory
    {
        #region Constructors

        public DBCommentServiceFactory()
        {
        }

        #endregion
    }
}
