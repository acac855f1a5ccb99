/*
 * Builds short text fragments that say where a dossier is stored, to be appended to log messages.
 * Both static methods branch on whether the stage is Archived. An archived dossier is described by
 * its repository's archive path, and any other stage by its eCTD connection name. The submission
 * variant also adds the stage and the dossier name. The methods share no state and can be called
 * in any order.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    public class CachingCommondOperation
    {
        #region fields

        private static ILog _log = LogManager.GetLogger(typeof(CachingCommondOperation));

        #endregion

        #region Public methods

        /// <summary>
        /// Result has leading and trailing spaces so it can be spliced into a sentence; e.g. a
        /// dossier "A" in progress on connection "C" yields " of In progress dossier: A, in eCTD
        /// Connection:C ".
        /// </summary>
        public static string GetLogSubmissionAdditionalInfo(EctdApplication dossier)
        {
            string stage = string.Empty;
            if (dossier.Stage == DossierStage.Archived)
            {
                stage = "Archived";
            }
            else
            {
                stage = "In progress";
            }

            string dossierRepoConnection = string.Empty;
            if (dossier.Stage == DossierStage.Archived)
            {
                dossierRepoConnection = "Repository";
            }
            else
            {
                dossierRepoConnection = "eCTD Connection";
            }
            
            string dossierReponame = string.Empty;
            // Only one of Repository or Connection is dereferenced, chosen by stage, so the other
            // is never read here.
            if (dossier.Stage == DossierStage.Archived)
            {
                dossierReponame = dossier.Repository.ArchivePath;
            }
            else
            {
                dossierReponame = dossier.Connection.Name;
            }

            string sAdditionalString = string.Format(" of {0} dossier: {1}, in {2}:{3} ", stage, dossier.Name, dossierRepoConnection, dossierReponame);

            return sAdditionalString;            
        }

        /// <summary>
        /// Uses the same location rule as GetLogSubmissionAdditionalInfo but omits stage and name,
        /// e.g. " in Repository:path " for an archived dossier.
        /// </summary>
        public static string GetLogDossierAdditionalInfo(Dossier dossier)
        {
            string dossierRepoConnection = string.Empty;
            if (dossier.Stage == DossierStage.Archived)
            {
                dossierRepoConnection = "Repository";
            }
            else
            {
                dossierRepoConnection = "eCTD Connection";
            }

            string dossierReponame = string.Empty;
            if (dossier.Stage == DossierStage.Archived)
            {
                dossierReponame = dossier.Repository.ArchivePath;
            }
            else
            {
                dossierReponame = dossier.Connection.Name;
            }

            string sAdditionalString = string.Format(" in {0}:{1} ", dossierRepoConnection, dossierReponame);

            return sAdditionalString;
        }

        #endregion
    }
}
