/*
 * Declares adding an LmBookmarkgroup and looking up group keys by submission tag as a DataSet.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBBookmarkGroupRepository : IDBAccess, IDisposable
    {
        long? AddNew(LmBookmarkgroup param);
        DataSet GetBookmarkGroupKey(string submissionTag);
    }
}
