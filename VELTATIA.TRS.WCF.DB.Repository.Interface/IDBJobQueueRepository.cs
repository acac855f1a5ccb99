/*
 * Declares the VelvovoJobqueue store. It has add, update, delete and find by Int64, and a Dequeue
 * that takes a server name. Lookups go by type, status, creation date and name. Day-windowed
 * widget and report queries return a DataSet or DataTable. Add, update and delete return nullable
 * longs. Implementers must also satisfy IDBAccess and IDisposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBJobQueueRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoJobqueue param);
        long? Update(VelvovoJobqueue param);
        long? Delete(Int64 param);
        /// <summary>
        /// Takes both the job key and a server string and returns a bool, unlike the nullable-long
        /// write methods.
        /// </summary>
        bool Dequeue(Int64 jobKey, string server);
        DataSet DirtyJobs(IEnumerable<long> types, long status, string serverName);
        VelvovoJobqueue Find(Int64 param);
        DataSet GetJobs(IEnumerable<long> types, IEnumerable<long> statuses);
        DataTable GetJobsbyCreationDate(DateTime creationdate);
        DataSet GetJobsbyTypeandName(long jobType, string itemName);
        DataSet RetrieveAll();
        DataSet GetProcessingHistory(string application, string sequence, DateTime startDate, DateTime endDate);
        DataTable GetSuccessCompiledSubmissions(string application);
        DataSet GetPublicationInQueueInfo(long jobKey);
        /// <summary>
        /// Takes non-generic IList arguments, while GetJobs takes IEnumerable&lt;long&gt;, so
        /// element types are not checked at compile time here.
        /// </summary>
        DataSet GetJobsByTypeAndStatus(IList types, IList statuses);
        DataTable GetTimeProcessJobQueueWidgetByJobType(int day, List<int> invalidJobTypes);
        DataTable GetTimeProcessJobQueueWidgetByRegion(int day);
        DataTable GetDossiersProcessedByRegion(int day);
        DataTable GetTopApplicationTypesThatTakeLongTime(int day);
        DataTable GetAutomationJobWidget(int day);
        DataTable GetMyJobQueueWidget(string userName, List<int> invalidJobTypes);
    }
}
