/*
 * Declares the LmLeafrelation store on top of IRepository. Its queries select target or source
 * leaf keys by relation type, link key, source leaf or source document, with or without a product
 * name. It also has a count and a delete scoped by type, link key and source leaf. Implementers
 * must also satisfy IDBAccess and IDisposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBLeafRelationRepository : IDBAccess, IDisposable, IRepository<LmLeafrelation>
    {
        long DeleteByTypeAndLinkKeyAndSourceLeaf(long type, long linkKey, long sourceLeafKey);
        DataSet GetTargetLeafNodeKeyByTypeAndLink(long type, long linkKey);
        DataSet GetTargetLeafNodeKeyByTypeAndLinkAndSourceLeaf(long type, long linkKey, long sourceLeafKey);
        DataSet GetTargetLeafsbyProductTypeandLink(string productName, long type, long linkKey);
        DataSet GetTargetLeafNodeKey(string productName,long type, long linkKey, long sourceLeafKey);
        DataSet SelectSingleRelation(string productName, long type, long linkKey, long leafKey);
        int GetRelationCount(string productName, long type, long linkKey);
        /// <summary>
        /// Returns keys as IEnumerable&lt;long&gt; rather than a DataSet, filtered by product name,
        /// target leaf key and group name.
        /// </summary>
        IEnumerable<long> GetSourceLeafKeysWithLinksAndBookmarks(string productName, long targetLeafKey, string groupName);
        DataSet SelectALLTargetLeafNodeKeyBySrcDocument(long type, long sourceDocKey);
        DataSet SelectALLTargetLeafNodeKey(long type, long sourceDocKey, long sourceLeafKey);
        DataSet Query(long sourceDocKey);
        DataSet GetVirtualLinkLeafs(long sourceDocKey, long sourceLeafKey);
        DataSet GetBookmarkLeafs(long sourceDocKey, long sourceLeafKey);
    }
}
