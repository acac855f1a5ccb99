/*
 * Assembles the audit view of one dossier document: its basic DMS properties, change-status audit
 * entries and system-generated audit entries. GetBasicObjectProperties checks whether the dossier
 * is eCTD and loads it to get its repository key. It then asks the audit trail service for the
 * document's DMS path and object id and fetches properties and the full audit trail. That trail is
 * split into the two tables, whose timestamps are shifted into the user's time zone. GetBasicInfo
 * turns the property list into fixed display rows, and each successful call replaces the full
 * trail kept in AuditTrailTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Models.DossierView;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.NonEctd.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class DocumentAuditBusiness : ViewerBaseBusiness	
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(DocumentAuditBusiness));

        private IEctdDossierService _dossierService;
        private IDossierDBAccess _dossierDBAccess;
        private DossierManager _dossierManager;
        private DataTable _auditTrailTable;
        private ApiLoginService _apiLoginService;
        private ApiUserService _apiUserService;
        /// <summary>
        /// Created thread-safely from the injected factory on first use; GetDmsMetaRepository is
        /// its accessor.
        /// </summary>
        private readonly Lazy<IDmsMetaRepository> _dmsRepo;

        public DocumentAuditBusiness(DossierManager dossierManager, Func<IDmsMetaRepository> dmsMetaRepositoryFunc)
        {
            _dossierService = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.Resolve<IEctdDossierService>();
            _dossierDBAccess = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.Resolve<IDossierDBAccess>();
            _dossierManager = dossierManager;
            _apiUserService = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.Resolve<ApiUserService>();
            _apiLoginService = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.Resolve<ApiLoginService>();
            _dmsRepo = new Lazy<IDmsMetaRepository>(dmsMetaRepositoryFunc, true);
        }

        public DataTable AuditTrailTable
        {
            // Never returns null: the first get with no table set creates an empty one, and
            // GetBasicObjectProperties overwrites it with the full audit trail.
            get { return _auditTrailTable ?? (_auditTrailTable = new DataTable()); }
            set { _auditTrailTable = value; }
        }

        /// <summary>
        /// Gets the non ectd manager business.
        /// </summary>
        /// <returns>INonEctdManagerBusiness.</returns>
        protected INonEctdManagerBusiness GetNonEctdManagerBusiness()
        {
         // Resolves a database access with a false argument only when the field is null, then
         // builds a new non-eCTD manager from it and CurrentUser on every call.
         if(_dossierDBAccess==null)
                _dossierDBAccess = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>()
               {
                        false
               });
            return VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.Resolve<INonEctdManagerBusiness>(new List<object>()
            {
                _dossierDBAccess,
                CurrentUser
            });
        }

        /// <summary>
        /// Gets the dms repository.
        /// </summary>
        /// <returns>IDmsMetaRepository.</returns>
        protected IDmsMetaRepository GetDmsMetaRepository()
        {
            // The lazy repository is created on the first call, so that creation falls inside the
            // timed block.
            using (LogTimerFactory.DMSTimer(_log, "GetDmsMetaRepository"))
            {
                return _dmsRepo.Value;
            }
          
        }

        public DocumentAuditTrailAll GetBasicObjectProperties(DocumentAuditTrail documentAuditTrail)
        {
            DocumentAuditTrailAll AllItems = new DocumentAuditTrailAll();
            string dmsFilePath = string.Empty;
            try
            {
                EctdApplication eCTDApp = null;
                VELTATIA.TRS.Viewer.Entity.DossierView.Dossier nonEctdDossier = null;
                var repoKey = 0;

                // The dossier type decides how the dossier is loaded; eCTDApp stays null for
                // non-eCTD dossiers and is still passed to the audit trail service below.
                var isEctdApp = IsEctdApplication(documentAuditTrail.DossierKey);

                if (isEctdApp)
                {
                    // The module number is upper-cased and parsed by enum name, so an unknown name
                    // throws and ends in the catch; a missing module number means all modules.
                    var moduleType =
                            string.IsNullOrEmpty(documentAuditTrail.moduleNumber) == false
                            ? (ModuleType)Enum.Parse(typeof(ModuleType), documentAuditTrail.moduleNumber.ToUpper())
                            : ModuleType.All;
                    string templateVersion = "";

                    var start = -1;
                    var end = -1;
                    eCTDApp = _dossierManager.GetDossierByPaging(documentAuditTrail.DossierKey, "",
                        EctdProcessMode.All, out templateVersion, ref start, ref end, "", documentAuditTrail.SequenceNumber, "", moduleType, ReadModeType.ReadOnly, "", "", "");
                    // A missing dossier gives repository key 0, which is then passed to the audit
                    // trail lookup.
                    repoKey = (eCTDApp != null) ? eCTDApp.Repository.Key : 0;
                }
                else
                {
                    nonEctdDossier = GetNonEctdManagerBusiness().GetInitialDossier(documentAuditTrail.DossierKey);
                    repoKey = (nonEctdDossier != null) ? nonEctdDossier.Repository.Key : 0;
                }

                // This path is used only in the NotMapping message built by the catch; it is
                // computed first so that message has it even when later steps fail.
                dmsFilePath = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(
                    service => service.GetDmsFilePath(eCTDApp, documentAuditTrail.LeafId, documentAuditTrail.SequenceNumber));

                // This overload returns the path and the object id joined by '|', so "a|b" gives
                // path "a" and id "b"; a result without '|' makes index 1 throw, which the catch
                // handles.
                var basicFilePaths = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(
                    service => service.GetDmsFilePath(eCTDApp,
                                                    documentAuditTrail.DmsObjId, documentAuditTrail.LeafId,
                                                    documentAuditTrail.SequenceNumber,
                                                     documentAuditTrail.SelectedNodePath, isEctdApp, DmsCredential)).Split('|');

                var _dmsFilePath = basicFilePaths[0];
                var objectId = basicFilePaths[1];
                var dmsProperties =
                    VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, List<Property>>(
                        service => service.GetDmsProperties(_dmsFilePath, GetDmsMetaRepository()));
                // The full trail is stored first because both the change-status and the
                // system-generated tables are derived from it.
                AuditTrailTable =
                    VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, DataTable>(
                        service => service.BindAllAuditTrailInfo(objectId, repoKey, DmsCredential));
                var tblChangeStatus =
                    VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, DataTable>(
                        service => service.GetChangeStatusAuditTrail(AuditTrailTable));
                var userTimezone = string.Empty;
                var user = _apiLoginService.User;
                if (user != null)
                    userTimezone = _apiUserService.GetCurrentTimeZoneUser(user);
                // Each time_stamp_sort cell is parsed from its string form and rewritten in the
                // user's time zone, in place in the returned table.
                foreach (DataRow item in tblChangeStatus.Rows)
                {
                    item["time_stamp_sort"] = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(DateTime.Parse(item["time_stamp_sort"].ToString()), userTimezone);
                }
                var tblsysGen = VELTATIA.TRS.Viewer.Plugin.DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, DataTable>(
                        service => service.GetSystemGeneratedAuditTrail(AuditTrailTable));
                foreach (DataRow item in tblsysGen.Rows)
                {
                    item["time_stamp_sort"] = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(DateTime.Parse(item["time_stamp_sort"].ToString()), userTimezone);
                }
                // The result's three fields are set only after every earlier step has succeeded.
                AllItems.basicTMFAudits = GetBasicInfo(dmsProperties);
                AllItems.changeStatusTable = tblChangeStatus;
                AllItems.sysGenDatatable = tblsysGen;
            }
            catch (Exception ex)
            {
                // Only an error whose message contains "user’s mapping", with a typographic
                // apostrophe, is rethrown as "NotMapping|" plus the first DMS path. Any other
                // error is swallowed, and the result comes back with none of the fields set here.
                if (ex.Message.ToString().Contains("user’s mapping"))
                {
                    throw new Exception("NotMapping|" + dmsFilePath);
                }
              
            }
            return AllItems;
        }

        /// <summary>
        /// True only when the stored dossier is an EctdApplication; a null dossier gives false.
        /// </summary>
        private bool IsEctdApplication(long dossierKey)
        {
            return _dossierDBAccess.GetDossier(dossierKey) is EctdApplication;
        }
        /// <summary>
        /// Gets basic information of the detail data grid
        /// </summary>
        /// <returns>The list of basic information</returns>
        private List<BasicTMFAudit> GetBasicInfo(List<Property> dmsProperties)
        {
            var basicTMFs = new List<BasicTMFAudit>();
            var userTimezone = string.Empty;
            var user = _apiLoginService.User;
            if (user != null)
                userTimezone = _apiUserService.GetCurrentTimeZoneUser(user);
            // The format is looked up even when no user is logged in, in which case null is
            // passed.
            var shortTimeFormat = _apiUserService.GetUserDateTimeFormat(user);
            try
            {
                #region Name

                var dmsProperty = dmsProperties.FirstOrDefault(p => p.Attribute == "object_name");
                var nameAudit = new BasicTMFAudit();
                nameAudit.AttributeName = "Object Name:";
                if (dmsProperty != null)
                {
                    nameAudit.AttributeValue = dmsProperty.Value;
                }

                basicTMFs.Add(nameAudit);

                #endregion Name

                #region Title
                var titleAudit = new BasicTMFAudit();
                titleAudit.AttributeName = "Title:";
                dmsProperty = dmsProperties.FirstOrDefault(p => p.Attribute == "title");
                if (dmsProperty != null)
                {
                    titleAudit.AttributeValue = dmsProperty.Value;
                }
                basicTMFs.Add(titleAudit);

                #endregion Title

                #region CreationDate

                var creationAudit = new BasicTMFAudit();
                creationAudit.AttributeName = "Creation Date:";
                dmsProperty = dmsProperties.FirstOrDefault(p => p.Attribute == "r_creation_date");
                if (dmsProperty != null)
                {
                    // The DMS date string is parsed with the current culture, shifted into the
                    // user's time zone and formatted with the user's date-time format; a value
                    // that doesn't parse throws into the catch below.
                    creationAudit.AttributeValue = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(DateTime.Parse(dmsProperty.Value), userTimezone).ToString(shortTimeFormat);
                }

                basicTMFs.Add(creationAudit);

                #endregion CreationDate

                #region LastModificationDate

                var lastModaudit = new BasicTMFAudit();

                lastModaudit.AttributeName = "Last Modified Date:";
                dmsProperty = dmsProperties.FirstOrDefault(p => p.Attribute == "r_modify_date");
                if (dmsProperty != null)
                {
                    lastModaudit.AttributeValue = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(DateTime.Parse(dmsProperty.Value), userTimezone).ToString(shortTimeFormat);
                }

                basicTMFs.Add(lastModaudit);

                #endregion LastModificationDate

                #region VersionLabels

                var versionLabaudit = new BasicTMFAudit();

                versionLabaudit.AttributeName = "Version Labels:";
                dmsProperty = dmsProperties.FirstOrDefault(p => p.Attribute == "r_version_label");
                if (dmsProperty != null)
                {
                    versionLabaudit.AttributeValue = dmsProperty.Value;
                }

                basicTMFs.Add(versionLabaudit);

                #endregion VersionLabels

                #region dosType

                var doctypeaudit = new BasicTMFAudit();

                doctypeaudit.AttributeName = "Document Type:";
                dmsProperty = dmsProperties.FirstOrDefault(p => p.Attribute == "document_type");
                if (dmsProperty != null)
                {
                    doctypeaudit.AttributeValue = dmsProperty.Value;
                }

                basicTMFs.Add(doctypeaudit);

                #endregion dosType

                #region dosSubType

                var doTypeaudit = new BasicTMFAudit();

                doTypeaudit.AttributeName = "Document Subtype:";
                dmsProperty = dmsProperties.FirstOrDefault(p => p.Attribute == "document_subtype");
                if (dmsProperty != null)
                {
                    doTypeaudit.AttributeValue = dmsProperty.Value;
                }

                basicTMFs.Add(doTypeaudit);

                #endregion dosSubType
            }
            catch (Exception ex)
            {

                // Failures are logged and rethrown, so the catch in GetBasicObjectProperties
                // decides whether they surface.
                _log.Error("Failed to GetBasicInfo.", ex);
                throw ex;
            }

            return basicTMFs;
        }
    }
}
