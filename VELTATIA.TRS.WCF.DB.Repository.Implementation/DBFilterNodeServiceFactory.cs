/*
 * Closes DBBaseFactory over IDBFilterNodeService under the IDBFilterNodeServiceFactory interface,
 * adding no members of its own.
 */
#region Usings

using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

#endregion




namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBFilterNodeServiceFactory : DBBaseFactory<IDBFilterNodeService>, IDBFilterNodeServiceFactory
    {
    }
}
