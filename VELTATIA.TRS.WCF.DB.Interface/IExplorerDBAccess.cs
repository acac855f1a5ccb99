/*
 * Repository over IpubExplorer that adds a full listing and a publication tree query controlled by
 * two bool flags.
 */
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IExplorerDBAccess : IRepository<IpubExplorer>
    {
        DataSet RetrieveAll();
        DataSet GetPublicationTree(bool bAllTree, bool bAllPubColumn);
    }
}
