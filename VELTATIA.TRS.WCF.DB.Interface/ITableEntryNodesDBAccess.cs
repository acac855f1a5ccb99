/*
 * Declares add, update and delete for IpubTableentrynode records keyed by long, and
 * GetTableEntryNodes, a DataSet query with no filter argument.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ITableEntryNodesDBAccess
    {
        Nullable<long> AddNew(IpubTableentrynode param);
        Nullable<long> Delete(long param);
        Nullable<long> Update(IpubTableentrynode param);
        DataSet GetTableEntryNodes();
    }
}
