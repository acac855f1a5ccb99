/*
 * Closes the generic base factory over the comment history service contract, giving it its own
 * named type with an empty public constructor and nothing else added.
 */
#region

using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBCommentHistoryServiceFactory : DBBaseFactory<IDBCommentHistoryService>,
        IDBCommentHistoryServiceFactory
    {
        #region Constructors

        public DBCommentHistoryServiceFactory()
        {
        }

        #endregion
    }
}
