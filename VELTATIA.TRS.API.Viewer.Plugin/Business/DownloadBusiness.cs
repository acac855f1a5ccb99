using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Downloads for the file handling and folder structure views: a DMS file (a given version)
    /// copied to a local download folder, the grouped submissions of a dossier, and which
    /// submissions of a dossier the user may download.
    /// </summary>
    public class DownloadBusiness : ViewerBaseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DownloadBusiness));
        internal const string DownloadFolderName = "ViewerDownload";

        /// <summary>
        /// Copies the file (the version asked for, else its latest) into a folder of its own under
        /// the temporary folder and returns that local path; null when the DMS has no such file.
        /// </summary>
        public string DownloadDmsFile(string fullPath, string initialId, string version)
        {
            var fileName = Path.GetFileName(fullPath.Replace('\\', '/'));
            var localPath = Path.Combine(Path.GetTempPath(), DownloadFolderName, Guid.NewGuid().ToString("N"), fileName);
            try
            {
                var dmsFile = DmsAccessUtil.DownloadDmsFileToCacheLocation(fullPath, localPath, version, string.Empty, DmsCredential);
                if (dmsFile == null)
                {
                    Log.WarnFormat("No DMS file at {0} (initial id {1}, version {2}).", fullPath, initialId, version);
                    return null;
                }

                return localPath;
            }
            catch (Exception ex)
            {
                Log.Error($"Cannot download {fullPath} (initial id {initialId}, version {version}).", ex);
                throw;
            }
        }

        /// <summary>
        /// The submissions grouped with the dossier's: for each group, the other dossier and its
        /// sequence, and whether this dossier holds the primary side.
        /// </summary>
        public object GetDownloadGroupSubmissionFolder(long dossierKey)
        {
            var groups = DIContainerAccess.Instance.ResolveFunc<IDossierService, List<GroupedSubmission>>(service => service.ViewGroupSubmission(dossierKey));
            if (groups == null)
            {
                return null;
            }

            return groups.Select(g =>
            {
                var isPrimary = g.PRDossierKey == dossierKey;
                return new
                {
                    IsPrimary = isPrimary,
                    Sequence = isPrimary ? g.PRSequenceNumber : g.NPRSeqNumber,
                    GroupDossierKey = isPrimary ? g.NPRDossierKey : g.PRDossierKey,
                    GroupDossierName = isPrimary ? g.NPRDossierName : g.PRDossierName,
                    GroupSequence = isPrimary ? g.NPRSeqNumber : g.PRSequenceNumber
                };
            }).ToList();
        }

        /// <summary>
        /// The sequences of the dossier the user may download: those the user can open, when the
        /// user holds the download privilege of the viewer; none otherwise.
        /// </summary>
        public object ProcessCheckPrivilegeDownloadFile(EctdApplication ectdApplication)
        {
            var canDownload = DIContainerAccess.Instance.ResolveFunc<Administrator.UserPrivilegeBusiness, bool>(e => e.CheckPriviledgeDownloadFile().Result);
            var sequences = canDownload
                ? ectdApplication.Submissions.Values.Where(s => s.CanAccess).Select(s => s.SequenceNumber).ToList()
                : new List<string>();
            return new
            {
                ectdApplication.DossierKey,
                CanDownload = canDownload && sequences.Count > 0,
                Sequences = sequences
            };
        }
    }
}
