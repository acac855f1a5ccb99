using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.TortenexVault;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Administration.Service.Contract
{
    public interface IAdministrationService
    {
        PasswordSettings GetPasswordSettings();
        bool UpdateVELVOVOConfigs(List<VELVOVOConfig> velvovoConfigs);

        ConfigEntity GetConfigsByKeyName(string keyName);
        bool CheckPreviousPassword(TrsVwrUser user, PasswordSettings passwordSettings, string password);
        List<string> GetErrorMessageFromPasswordValidation(TrsVwrUser user, PasswordSettings passwordSettings, string password, string errorMsg);
        PasswordExpiration GetsPasswordExpirationInfo(DateTime lastPasswordChangeDate, int passwordExpirationDays, int passwordExpiryWarning);
        bool InsertRepository(ArchiveRepository repository);
        bool UpdateRepository(ArchiveRepository repository);
        bool UpdateAutoValidationRepository(ArchiveRepository repository);
        bool UpdateStatusRepository(ArchiveRepository repository);
        bool DeleteRepository(int repositoryKey);
        bool DeleteRepositoryByPhysics(int repositoryKey);
        int UpdateRepositoryUpdatingBy(int repositoryKey, string machineName);
        string GetRepositoryUpdatingBy(int repositoryKey);
        List<ArchiveRepository> GetCertainTypeRepositories(string archiveType);
        List<ArchiveRepository> GetAllArchiveRepositories();
        ArchiveRepository GetArchiveRepository(Int32 repositoryKey);
        List<ArchiveRepository> GetArchiveRepositoryList(bool isIncludingDeletedRep);
        List<ArchiveRepository> GetArchiveRepositories(string repositoryTypes, string repositoryNames, bool isIncludingDeletedRep);
        bool UpdateArchiveRepositoryLastModifyDate(Int32 repositoryKey, DateTime? date);
        string GetWebtopInformation(string volume);
        bool SaveSetting(String webtopServer, String webtopPort, String webtopUrl, String volumeName);
        XElement GetDmsConfigureElement();
        void CheckExistingEctdConnection(EctdConnection connection);
        bool InsertEctdConnection(EctdConnection connection);
        List<EctdConnection> GetAllUnDeletedConnections(DatabaseType databaseType, bool isAll);
        EctdConnection GetEctdConnection(Int32 connectionKey);
        EctdConnection GetEctdConnectionByConnectionKey(int connectionKey);
        IList<EctdConnection> GetEctdConnections(string connectionNames);
        bool UpdateEctdConnection(EctdConnection connection);
        bool UpdateStatusEctdConnection(EctdConnection connection);
        bool DeleteEctdConnection(Int32 connectionKey);
        bool DeleteEctdConnectionByPhysics(int connectionKey);
        int UpdateCTDConnectionUpdatingBy(int connectionKey, string machineName);
        string GeteCTDConnectionUpdatingBy(int connectionKey);
        List<EctdConnection> GetAllEctdConnections(bool isIncludingDisableCon);
        bool TestDBConnection(string connectionString);
        List<CorrespondenceDMS> GetDMSConfigSetting();
        List<CorrespondenceFDRD> GetFDRDConfigSetting();
        bool UpdateDMSConfigSetting(List<CorrespondenceDMS> list);
        bool UpdateFDRDConfigSetting(List<CorrespondenceFDRD> list);
        List<string> GetDocumentType(string docbase);
        List<string> GetDocumentSubType(string docbase, string documentType);
        List<string> GetDocumentUnit(string docbase, string documentType, string documentSubtype);
        List<CorrespondenceSetting> GetCorrespondenceSettings();
        List<CorrespondenceDMS> GetDMSCorrespondenceSettings();
        DataTable GetCorrespondenceData(long dossierKey);
        List<Subtype> GetSubtypes();
        bool UpdateSubtype(Subtype subtype, bool deleteDossiersRelatedToSubType);
        bool ExistNonEctdDossiersSetFavorite(int subTypeKey);
        bool DeleteSubtype(int deleteTypeKey);
        bool InsertSubtype(Subtype subtype);
        List<CorrespondenceTortenex> GetTortenexConfigSettings();
        List<VaultType> GetTortenexTypes(string volume);
        List<VaultSubType> GetTortenexSubTypes(string volume, string url);
        List<VaultClassification> GetTortenexClassifications(string volume, string url);
        bool UpdateTortenexConfigSetting(List<CorrespondenceTortenex> list);
        void ResetRepositoriesAndConnectionsUpdatingBy(string machineName);
        bool SaveAdminSubmissionGateway(AdminSubmissionGatewayModel model);
        AdminSubmissionGatewayModel GetAdminSubmissionGatewayConfig();
        List<FdaEsgCenterModel> GetFdaEsgCentersConfig();
        bool SaveFdaEsgCentersConfig(FdaEsgCenterModel fdaEsgCenter);
        bool RemoveFdaEsgCenter(string center);
        FdaEsgCenterModel GetESGConfigByCenter(string center);
    }
}
