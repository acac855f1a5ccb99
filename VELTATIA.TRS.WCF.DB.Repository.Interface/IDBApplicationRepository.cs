/*
 * Declares application lookups on top of IApplicationDBAccess and IDBAccess. It inherits
 * IDisposable so a caller can scope an implementation in a using block. Every query returns an
 * ADO.NET DataSet or DataTable whose columns the caller must know, except the single boolean name
 * check.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBApplicationRepository : IApplicationDBAccess, IDBAccess, IDisposable
    {
        DataSet GetApplication(long applicationKey, bool isCombined);
        DataSet GetFullApplicationByKey(long applicationKey);
        DataSet GetApplicationByKey(long applicationKey, long[] submissionList);
        DataSet GetFullApplicationByName(string applicationName);
        DataSet GetAllUs33ApplicationInTermOfApplicationContainingFiles(string applicationContainingFilesMetaDataName, long templateKey);
        DataSet GetEctdApplicationTree(bool bAllColumn);
        DataTable GetApplicationByRegional(string regional);
        bool IsApplicationExist(string applicationName);
    }
}
