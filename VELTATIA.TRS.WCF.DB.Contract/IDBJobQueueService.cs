/*
 * Service contract for VelvovoJobqueue records: add, update, delete, find and retrieve all,
 * lookups by type and name, by creation date or by job key, and DataTable widget queries that take
 * a day count and, in some cases, a user name or a list named invalidJobTypes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBJobQueueService : IDBService
    {
        long? AddNew(VelvovoJobqueue param);
        long? Delete(Int64 param);
        VelvovoJobqueue Find(Int64 param);
        DataTable GetAutomationJobWidget(int day);
        DataTable GetDossiersProcessedByRegion(int day);
        /// <summary>
        /// Takes non-generic IList arguments, so the element types of types and statuses are not
        /// checked at compile time.
        /// </summary>
        DataSet GetJobsByTypeAndStatus(IList types, IList statuses);
        DataTable GetJobsbyCreationDate(DateTime creationdate);
        DataSet GetJobsbyTypeandName(long jobType, string itemName);
        DataTable GetMyJobQueueWidget(string userName, List<int> invalidJobTypes);
        DataSet GetPublicationInQueueInfo(long jobKey);
        DataTable GetTimeProcessJobQueueWidgetByJobType(int day, List<int> invalidJobTypes);
        DataTable GetTimeProcessJobQueueWidgetByRegion(int day);
        DataTable GetTopApplicationTypesThatTakeLongTime(int day);
        DataSet RetrieveAll();
        long? Update(VelvovoJobqueue param);
    }
}
