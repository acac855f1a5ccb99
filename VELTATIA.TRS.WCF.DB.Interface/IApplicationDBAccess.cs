/*
 * Application repository over EctdApplication with extra lookups by key, name, submission key or
 * metadata, tree views by region, and list forms. Results come back as DataSets, DataTables,
 * single EctdApplication objects or lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IApplicationDBAccess : IRepository<EctdApplication>
    {
        System.Data.DataSet GetApplicationIncrementallyByKey(bool includeParent, long applicationKey, string userkey = null);
        DataSet GetApplicationInfo(object param0);
        /// <summary>
        /// The two overloads differ only by includeDeletedApp; the shorter one leaves that choice
        /// to the implementation.
        /// </summary>
        DataSet GetEctdApplicationTreeByRegional(bool haveCustomFields, List<string> listRegion);
        DataSet GetEctdApplicationTreeByRegional(bool haveCustomFields, List<string> listRegion, bool includeDeletedApp);
        /// <summary>
        /// users is passed as a single string, not as a list.
        /// </summary>
        DataTable GetGrantedApplications(string users);
        DataSet GetApplicationKeyByMetaData(string metaDataName, string metaDataValue);
        DataSet GetApplicationKeyBySubmissionTypeMetaData(string metaDataValue);
        DataSet GetApplicationRegionMappingTable();
        EctdApplication GetApplicationBySubmissionKey(long submissionKey);
        /// <summary>
        /// param is typed object, so the compiler does not check what is passed.
        /// </summary>
        EctdApplication GetEctdApplicationObject(object param);
        List<EctdApplication> GetEctdApplicationObjectList(List<string> array);
        DataSet GetInforApplcationByKey(long applicationKey);
        DataSet GetSimpleApplicationByName(string applicationName);
        DataSet GetSimpleApplicationByKey(long appid);
        DataSet GetSimpleApplicationIncludeDeletedAppByKey(long appid);
        DataSet GetAllApplications();
    }
}
