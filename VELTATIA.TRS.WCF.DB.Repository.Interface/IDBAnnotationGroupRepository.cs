/*
 * Disposable repository over LmAnnotationgroup that also returns a group's key as a DataSet,
 * looked up by group name.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBAnnotationGroupRepository : IDBAccess, IDisposable, IRepository<LmAnnotationgroup>
    {
        DataSet GetAnnotationGroupKey(string groupName);
    }
}
