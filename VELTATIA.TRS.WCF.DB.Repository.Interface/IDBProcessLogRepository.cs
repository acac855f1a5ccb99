/*
 * Declares VelvovoProcesslog access with AddNew and DataSet reads by job, error type, process
 * date, application and leaf. UpdateProcessLog takes job, application and sequence ids and returns
 * a bool. GetListProcessByAppID is the one read that takes its ids as strings.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBProcessLogRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoProcesslog param);
        DataSet GetProcessLogByJob(long jobKey);
        DataSet GetProcessLogByJobAndErrorType(long jobKey, int errorType);
        DataSet GetProcessLogs(long jobKey, int errorType, DateTime processDate);
        DataSet GetListProcessByAppID(string appID, string stringSubID);
        bool UpdateProcessLog(long jobID, long appID, long seqID);
        DataSet GetProcessLogByLeafID(long appID, long subID, string leafID);
    }
}
