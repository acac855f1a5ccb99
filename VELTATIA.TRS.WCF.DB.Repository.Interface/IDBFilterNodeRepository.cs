/*
 * Adds to the EctdFilternode repository a delete by filter key and template node id that returns a
 * long, and a read by filter key.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBFilterNodeRepository : IDBAccess, IDisposable, IRepository<EctdFilternode>
    {
        long DeleteByFilterKeyAndTemplateNodeId(long filterKey, string templateNodeId);
        DataSet GetFilterNodes(long filterKey);
    }
}
