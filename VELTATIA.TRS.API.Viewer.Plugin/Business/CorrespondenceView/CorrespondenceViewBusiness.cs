/*
 * Builds a dossier's correspondence view. GetCorrespondenceData loads the dossier and, only when
 * it has correspondence, fetches a raw DataTable from the administration service for
 * RetrieveCorrespondenceData. That helper maps each row to an item, converts the date to the
 * current user's zone and format, blanks the columns the archive type does not use, and sets the
 * folder path for three archive types.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Models.CorrespondenceView;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using log4net;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.API.Core.Services;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.CorrespondenceView
{
    public class CorrespondenceViewBusiness : ViewerBaseBusiness
    {
        /// <summary>
        /// Rows whose table carries this name get an empty DocumentSubtype instead of the subtype
        /// column's value.
        /// </summary>
        private const string CorrespondenceDMSTableName = "CorespondenceDMS";
        private static ILog _log = LogManager.GetLogger(typeof(CorrespondenceViewBusiness));
        private ApiUserService _apiUserService;
        private ApiLoginService _apiLoginService;
        /// <summary>
        /// Both services are resolved from the container when the object is built, and every later
        /// call reuses them.
        /// </summary>
        public CorrespondenceViewBusiness() {
            _apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>(null);
            _apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>(null);
        }

        public CorrespondenceViewModel GetCorrespondenceData(long dossierKey)
        {
            var result = new CorrespondenceViewModel();
            try
            {
                var dossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dossier>(e => e.GetDossier(dossierKey));
                // A missing dossier yields an empty model with no ArchiveType or items, rather
                // than an error.
                if (dossier == null)
                {
                    return result;
                }

                result.ArchiveType = dossier.ArchiveType;
                // Without correspondence, only ArchiveType is set, and Items and IsNonHierachy
                // keep their defaults.
                if (dossier.HasCorrespondence)
                {
                    var dataRaw =
                        DIContainerAccess.Instance.ResolveFunc<IAdministrationService, DataTable>(e =>
                            e.GetCorrespondenceData(dossier.DossierKey));
                 
                    result.Items = RetrieveCorrespondenceData(dataRaw, dossier);
                    result.IsNonHierachy = dossier.Repository.NonHierarchyStructure;
                }
            }
            catch (Exception e)
            {
                // Any failure, including one in the row mapping, is logged here and then rethrown
                // to the caller.
                _log.Error("Cannot Get Correspondence Data.", e);
                throw e;
            }

            return result;
        }

        private List<CorrespondenceViewItem> RetrieveCorrespondenceData(DataTable dataRaw, Dossier dossier)
        {
            var result = new List<CorrespondenceViewItem>();
            // The user, date format and time zone are read once per call and applied to every row.
            IUser user = _apiLoginService.User;
            string dateTimeFormat = _apiUserService.GetUserDateTimeFormat(user);
            string timeZone = _apiUserService
                .GetCurrentTimeZoneUser(user);
            foreach (DataRow row in dataRaw.Rows)
            {
                // Type and classification are filled only for TortenexVault dossiers with a
                // non-hierarchy repository, and unit only for FirstDoc. For example, a FirstDoc
                // dossier gets its unit but an empty type and classification. These == checks are
                // exact and case-sensitive.
                var iteam = new CorrespondenceViewItem() 
                { 
                    DocumentName = VELTATIA.TRS.Viewer.Utilities.Util.Db2String(row[CorrespondenceTable.CorrespondenceColumnDocumentName]),
                    ModifiedDateTime = VELTATIA.TRS.Viewer.Utilities.Util.Db2Date(row[CorrespondenceTable.CorrespondenceColumnDate]),
                    DocumentType = dossier.ArchiveType == "TortenexVault" && dossier.Repository.NonHierarchyStructure == true ? VELTATIA.TRS.Viewer.Utilities.Util.Db2String(row[CorrespondenceTable.CorrespondenceColumnDocumentType]) : string.Empty,
                    DocumentSubtype = row.Table.TableName == CorrespondenceDMSTableName ? string.Empty : VELTATIA.TRS.Viewer.Utilities.Util.Db2String(row[CorrespondenceTable.CorrespondenceColumnDocumentSubtype]),
                    DocumentUnit = dossier.ArchiveType == "FirstDoc" ? VELTATIA.TRS.Viewer.Utilities.Util.Db2String(row[CorrespondenceTable.CorrespondenceColumnDocumentUnit]) : string.Empty,
                    DocumentClassify = dossier.ArchiveType == "TortenexVault" && dossier.Repository.NonHierarchyStructure == true ? VELTATIA.TRS.Viewer.Utilities.Util.Db2String(row[CorrespondenceTable.CorrespondenceColumnDocumentClassify]) : string.Empty
                };
                // The raw date is shifted from the local zone into the user's zone before
                // formatting, so both strings below show user-zone time.
                iteam.ModifiedDateTime = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(iteam.ModifiedDateTime, timeZone);
                iteam.ModifiedDateTimeString = iteam.ModifiedDateTime.ToString(dateTimeFormat);
                // The filter string uses the same format as the display string, so the two are
                // identical.
                iteam.ModifiedDateTimeFilter = iteam.ModifiedDateTime.ToString(dateTimeFormat);
                var extension = Path.GetExtension(VELTATIA.TRS.Viewer.Utilities.Util.Db2String(row[CorrespondenceTable.CorrespondenceColumnUrl]));
                iteam.ObjectId = VELTATIA.TRS.Viewer.Utilities.Util.Db2String(row[CorrespondenceTable.CorrespondenceColumnObjectId]);
                iteam.Url = VELTATIA.TRS.Viewer.Utilities.Util.Db2String(row[CorrespondenceTable.CorrespondenceColumnUrl]);
                // Trim removes dots at both ends, so an extension such as ".pdf" is stored as
                // "pdf".
                iteam.Extension = extension.Trim('.');

                // These comparisons ignore case; for any other archive type, FolderPath is left
                // unset.
                if (dossier.ArchiveType.Equals("Documentum",
                        StringComparison.InvariantCultureIgnoreCase)
                    || dossier.ArchiveType.Equals("FirstDoc",
                        StringComparison.InvariantCultureIgnoreCase)
                    || dossier.ArchiveType.Equals("TortenexVault",
                         StringComparison.InvariantCultureIgnoreCase))
                {
                    iteam.FolderPath = dossier.ArchiveLocation;
                }
                
                result.Add(iteam);
            }

            return result;
        }

    }
}
