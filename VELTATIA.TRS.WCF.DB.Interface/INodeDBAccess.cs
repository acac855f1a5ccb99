/*
 * Declares keyed access to IpubNode records, a DataSet of all nodes, and a bulk ReplaceNodes call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface INodeDBAccess
    {
        Nullable<Int64> AddNew(IpubNode param);
        Nullable<Int64> Delete(Int64 param);
        IpubNode Find(Int64 param);
        Nullable<Int64> Update(IpubNode param);
        /// <summary>
        /// Maps each long key to a string and uses one column name for every entry; it returns a
        /// plain Int64 rather than a nullable one.
        /// </summary>
        Int64 ReplaceNodes(IDictionary<long, string> param, string column);
        DataSet RetrieveAll();
    }
}
