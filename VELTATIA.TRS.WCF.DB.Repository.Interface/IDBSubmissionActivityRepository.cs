/*
 * Declares submission activity data access in two parallel sets. The named methods are
 * AddNewSubmissionActivity, which returns a string, and update and delete methods returning
 * nullable longs. The generic AddNew, Find, Update and Delete form the other set, and Delete takes
 * either the entity or its key.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBSubmissionActivityRepository : IDBAccess, IDisposable
    {
        string AddNewSubmissionActivity(SubmissionActivity param);
        DataSet GetSubmissionActivity(long SubmissionKey);
        long? UpdateSubmissionActivity(SubmissionActivity param);
        long? DeleteSubmissionActivity(SubmissionActivity param);
        long? Delete(SubmissionActivity param);
        long? AddNew(SubmissionActivity param);
        SubmissionActivity Find(long param);
        DataSet GetSubmissionActivity(int submissionKey, string userName);
        long? Update(SubmissionActivity param);
        long? Delete(long param);
    }
}
