using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Metadata;
using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using EctdMetadata = VELTATIA.TRS.Viewer.Ectd.Entity.Metadata;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Metadata
{
    /// <summary>
    /// The viewer's reading of a submission's eCTD and regional metadata (the metadata dialog) and
    /// of a dossier's information. The metadata comes from the viewer's index of the submissions
    /// (what the caching read from the envelopes and backbones); only the submissions the user is
    /// granted are read.
    /// </summary>
    public class MetadataBusiness : ViewerBaseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MetadataBusiness));
        private readonly DossierManager _dossierManager;

        public MetadataBusiness()
        {
            _dossierManager = DIContainerAccess.Instance.Resolve<DossierManager>();
        }

        #region Public
        /// <summary>
        /// The submission with its metadata. Read as the submission's own (ReadSubmissionMetadata),
        /// the values are those of the sequence alone; otherwise the values the dossier holds at that
        /// sequence, its own and those of the sequences before it. Only the Metadata mode reads the
        /// values; dates are given in the user's time zone.
        /// </summary>
        public Task<SubmissionMetadataModel> GetMetadataBySubmission(long dossierKey, string submissionNumber, string timeZoneUser, string dossierType,
            EctdProcessMode mode, ReadModeType readMode)
        {
            var dossier = GetDossier(dossierKey);
            var submission = GetDossierDBAccess().GetArchivedSubmissions(dossierKey, new[] { submissionNumber }, dossierType).FirstOrDefault();
            if (submission == null)
            {
                throw new KeyNotFoundException($"Dossier {dossierKey} has no sequence '{submissionNumber}'.");
            }
            var grantedObjectBusiness = GetGrantedObjectBusiness();
            if (!grantedObjectBusiness.HasAccessRight(grantedObjectBusiness.GetUserGrantedAccess(CurrentUser.ID, (long)ObjectType.All, true), CurrentUser.ID, dossier, submission, true))
            {
                throw new UnauthorizedAccessException($"Sequence '{submissionNumber}' of dossier {dossierKey} is not granted to the user.");
            }

            var model = new SubmissionMetadataModel
            {
                DossierKey = dossier.DossierKey,
                DossierName = dossier.Name,
                Region = dossier.Region,
                DossierType = string.IsNullOrEmpty(submission.DossierType) ? dossier.DossierType : submission.DossierType,
                SubmissionKey = submission.SubmissionKey,
                SequenceNumber = submission.SequenceNumber,
                Description = submission.Description,
                LastModifiedDate = ToUserTime(submission.LastModifiedDate, timeZoneUser),
                LastCachedDate = ToUserTime(submission.LastCachedDate, timeZoneUser),
                TimeZone = timeZoneUser
            };

            if (mode == EctdProcessMode.Metadata)
            {
                var values = GetDossierDBAccess().GetSubmissionMetadataByDossier(dossierKey, dossierType)
                    .Where(m => readMode == ReadModeType.ReadSubmissionMetadata
                        ? m.SequenceNumber == submissionNumber
                        : string.CompareOrdinal(m.SequenceNumber, submissionNumber) <= 0)
                    .GroupBy(m => new { m.Name, m.Value })
                    .Select(g => g.First())
                    .ToList();
                model.Metadata = EctdMetadata.OrderMetadata(values);
            }

            if (Log.IsDebugEnabled) Log.DebugFormat("Metadata of {0} sequence {1}: {2} value(s)", dossier.Name, submissionNumber, model.Metadata.Count);
            return Task.FromResult(model);
        }

        /// <summary>
        /// The dossier with its product metadata (substance, product, ... of all its sequences), for
        /// a user granted the dossier.
        /// </summary>
        public Task<EctdApplication> GetDossierInfo(long dossierKey)
        {
            var dossier = VELTATIA.TRS.Viewer.Utilities.Util.CloneObject(GetDossier(dossierKey)) as EctdApplication;
            var grantedObjectBusiness = GetGrantedObjectBusiness();
            if (!grantedObjectBusiness.HasAccessRight(grantedObjectBusiness.GetUserGrantedAccess(CurrentUser.ID, (long)ObjectType.All, true), CurrentUser.ID, dossier, ObjectType.Dossier, true))
            {
                throw new UnauthorizedAccessException($"Dossier {dossierKey} is not granted to the user.");
            }

            var ichMetadata = GetDossierDBAccess().GetDossiersDBMetaData(dossierKey.ToString()).FirstOrDefault();
            if (ichMetadata != null)
            {
                dossier.IchMetadata = ichMetadata.IchMetadata;
                dossier.MetaDataInfoBySequences = ichMetadata.MetaDataInfoBySequences;
                dossier.IsLoadedIchData = true;
            }
            return Task.FromResult(dossier);
        }

        /// <summary>
        /// The details of one sequence of the dossier (without its metadata values).
        /// </summary>
        public SubmissionMetadataModel GetSubmissionInformation(SubmissionInformationRequestModel model)
        {
            return GetMetadataBySubmission(model.DossierKey, model.SequenceNumber, null, model.DossierType, EctdProcessMode.Information, ReadModeType.ReadSubmissionMetadata).Result;
        }
        #endregion

        #region Private
        private EctdApplication GetDossier(long dossierKey)
        {
            var dossier = _dossierManager.GetDossierEntityByKey(dossierKey) as EctdApplication;
            if (dossier == null)
            {
                throw new KeyNotFoundException($"Dossier {dossierKey} is no eCTD dossier of the viewer.");
            }
            return dossier;
        }

        private static IDossierDBAccess GetDossierDBAccess()
        {
            return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
        }

        private static IGrantedObjectBusiness GetGrantedObjectBusiness()
        {
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            return DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
        }

        private static DateTime ToUserTime(DateTime dateTime, string timeZoneUser)
        {
            return string.IsNullOrEmpty(timeZoneUser) ? dateTime : DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(dateTime, timeZoneUser);
        }
        #endregion
    }
}
