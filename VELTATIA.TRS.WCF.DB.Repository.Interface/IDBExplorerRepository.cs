/*
 * Adds to the IpubExplorer repository DataSet queries by type, by type and parent key, by type and
 * name, or by a set of names. It also adds a full listing and publication trees, for all
 * publications or for one id, shaped by the bAllTree and bAllPubColumn flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBExplorerRepository : IDBAccess, IDisposable, IRepository<IpubExplorer>
    {
        DataSet GetPubExplorersbyType(long type);
        DataSet GetPubExplorersbyTypeandParentKey(long type, long parentObjectKey);
        DataSet GetPubExplorersbyNames(IEnumerable<string> names);
        DataSet GetPubExplorersbyTypeandName(long type, string name);
        DataSet RetrieveAll();
        DataSet GetPublicationTree(bool bAllTree, bool bAllPubColumn);
        DataSet GetPublicationTreeByPublicationId(long publicationId, bool bAllTree, bool bAllPubColumn);
    }
}
