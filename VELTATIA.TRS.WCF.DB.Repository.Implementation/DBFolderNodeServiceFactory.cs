/*
 * Closes DBBaseFactory over IDBFolderNodeService under IDBFolderNodeServiceFactory, adding no
 * members.
 */
#region Usings

using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

#endregion




namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBFolderNodeServiceFactory : DBBaseFactory<IDBFolderNodeService>, IDBFolderNodeServiceFactory
    {
    }
}
