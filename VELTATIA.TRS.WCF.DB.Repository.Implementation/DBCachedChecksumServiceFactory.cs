/*
 * Supplies a distinct factory type for the cached checksum service contract by closing the generic
 * base factory over it; the empty constructor adds no setup beyond the base.
 */
#region

using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBCachedChecksumServiceFactory : DBBaseFactory<IDBCachedChecksumService>,
        IDBCachedChecksumServiceFactory
    {
        #region Constructors

        /// <summary>
        ///     public constructor
        /// </summary>

        public DBCachedChecksumServiceFactory()
        {
        }

        #endregion
    }
}
