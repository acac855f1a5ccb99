/*
 * Service contract for IpubExplorer records: add, update and delete return nullable longs and find
 * takes a long key, while the other queries return DataSets by names, by type and name, by
 * publication id or for the whole publication tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBExplorerService : IDBService
    {
        long? AddNew(IpubExplorer param);
        long? Delete(long param);
        IpubExplorer Find(long param);
        DataSet GetPubExplorersbyNames(IEnumerable<string> names);
        DataSet GetPubExplorersbyTypeandName(long type, string name);
        DataSet GetPublicationTree(bool bAllTree, bool bAllPubColumn);
        DataSet GetPublicationTreeByPublicationId(long publicationId, bool bAllTree, bool bAllPubColumn);
        DataSet RetrieveAll();
        long? Update(IpubExplorer param);
    }
}
