using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBApplicationRepository : IDBAccess, IDisposable
    {
        Nullable<long> AddNew(EctdApplication param);
        EctdApplication Find(long param);
        Nullable<long> Update(EctdApplication param);
        Nullable<long> Delete(long param);
        DataSet GetAllApplications();
        DataSet GetApplication(long applicationKey, bool isCombined);
        EctdApplication GetEctdApplicationObject(object param);
        System.Collections.Generic.List<EctdApplication> GetEctdApplicationObjectList(System.Collections.Generic.List<string> arr);
        DataSet GetFullApplicationByKey(long applicationKey);
        DataSet GetApplicationByKey(long applicationKey, long[] submissionList);
        DataSet GetFullApplicationByName(string applicationName);
        DataSet GetAllUs33ApplicationInTermOfApplicationContainingFiles(string applicationContainingFilesMetaDataName, long templateKey);
        DataSet GetEctdApplicationTree(bool bAllColumn);
        DataSet GetApplicationKeyByMetaData(string metaDataName, string metaDataValue);
        DataSet GetApplicationKeyBySubmissionTypeMetaData(string metaDataValue);
        DataSet GetApplicationRegionMappingTable();
        DataTable GetApplicationByRegional(string regional);
        DataTable GetGrantedApplications(string users);
        bool IsApplicationExist(string applicationName);
        DataSet GetEctdApplicationTreeByRegional(bool haveCustomFields, System.Collections.Generic.List<string> listRegion);
        DataSet GetEctdApplicationTreeByRegional(bool haveCustomFields, System.Collections.Generic.List<string> listRegion, bool includeDeletedApp);
        DataSet GetApplicationInfo(object application);
        EctdApplication GetApplicationBySubmissionKey(long submissionKey);
        DataSet GetInforApplcationByKey(long applicationKey);
        DataSet GetApplicationIncrementallyByKey(bool includeParent, long applicationKey, string userkey = null);
        DataSet GetSimpleApplicationByName(string applicationName);
        DataSet GetSimpleApplicationByKey(long applicationKey);
        DataSet GetSimpleApplicationIncludeDeletedAppByKey(long applicationKey);
    }
}
