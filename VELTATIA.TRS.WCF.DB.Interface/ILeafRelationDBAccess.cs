/*
 * Repository over LmLeafrelation, named by a namespace-relative path, with DataSet queries by
 * source document key, source leaf key, product name, type and link key.
 */
using System;
using System.Data;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ILeafRelationDBAccess : IRepository<Common.Data.Domain.LmLeafrelation>
    {
        DataSet Query(long sourceDocKey);
        DataSet GetVirtualLinkLeafs(long sourceDocKey, long sourceLeafKey);
        DataSet GetBookmarkLeafs(long sourceDocKey, long sourceLeafKey);
        DataSet GetTargetLeafsbyProductTypeandLink(string productName, long type, long linkKey);
        DataSet GetTargetLeafNodeKey(string productName, long type, long linkKey, long sourceLeafKey);
    }
}
