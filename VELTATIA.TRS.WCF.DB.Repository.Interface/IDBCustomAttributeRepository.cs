/*
 * Declares EctdCustomattribute writes that return nullable longs and a DataSet read of the custom
 * attributes for one submission key.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBCustomAttributeRepository : IDBAccess, IDisposable
    {
        DataSet GetCustomAttributeBySubmission(long submissionKey);
        long? AddNew(EctdCustomattribute param);
        long? Update(EctdCustomattribute param);
        long? Delete(long param);
    }
}
