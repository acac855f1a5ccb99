/*
 * Disposable repository contract with one DataTable query that takes a user key string, a
 * submission key and an object type string.
 */
using System;
using System.Data;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBAclBitmapRepository : IDBAccess, IDisposable
    {
        DataTable GetAclBitmapByUserAndSubmission(string userKey, long submissionKey, string objectType);
    }
}
