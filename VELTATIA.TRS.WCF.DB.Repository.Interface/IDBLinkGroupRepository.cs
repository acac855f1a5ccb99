/*
 * Extends IRepository<LmLinkgroup> with one lookup that takes a group name string and returns a
 * DataSet.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBLinkGroupRepository : IDBAccess, IDisposable, IRepository<LmLinkgroup>
    {
        DataSet GetLinkGroupKey(string linkgroupName);
    }
}
