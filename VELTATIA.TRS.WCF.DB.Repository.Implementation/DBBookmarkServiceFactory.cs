/*
 * Gives the bookmark service contract its own factory type by closing the generic base factory
 * over it, with only an empty public constructor.
 */
#region

using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBBookmarkServiceFactory : DBBaseFactory<IDBBookmarkService>,
        IDBBookmarkServiceFactory
    {
        #region Constructors

        public DBBookmarkServiceFactory()
        {
        }

        #endregion
    }
}
