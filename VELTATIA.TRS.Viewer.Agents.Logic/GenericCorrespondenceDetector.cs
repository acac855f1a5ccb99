/*
 * Decides whether a dossier's archive location in the DMS holds a folder whose name matches one of
 * the configured DMS correspondence settings. The dossier is kept only when it is an
 * EctdApplication, and otherwise the check is skipped and the answer is false. The overload that
 * takes a dossier overwrites the stored dossier and folders before delegating. One instance can
 * therefore serve several dossiers, but calls that share it change each other's state.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    public class GenericCorrespondenceDetector : JobBusiness, ICorrespondenceDetector
    {
        private static ILog _log = LogManager.GetLogger(typeof(GenericCorrespondenceDetector));
        protected virtual EctdApplication EctdDossier { get; set; }
        protected virtual List<DmsFolder> SequenceFolder { get; set; }

        public GenericCorrespondenceDetector(Dossier dossier, List<DmsFolder> sequenceFolder, TrsVwrUser user)
            : base(user)
        {
            // The as-cast leaves EctdDossier null for any dossier that is not an EctdApplication,
            // which CanCheckCorrespondence then reports as not checkable.
            EctdDossier = dossier as EctdApplication;
            SequenceFolder = sequenceFolder;
        }

        public virtual bool HasCorrespondence(List<CorrespondenceSetting> correspondenceSettings)
        {
            var result = false;
            if (CanCheckCorrespondence() && correspondenceSettings != null)
            {
                var dmsCredential = this.CreateDmsCredential();
                // Reads the folders directly under the dossier's archive location, using
                // credentials built for the job's user.
                var folders = DmsAccessUtil.GetFolderContent(dmsCredential, EctdDossier.ArchiveLocation);
                // Only CorrespondenceDMS settings count, and names match ignoring case, e.g. a
                // folder "Letters" matches a setting "LETTERS". An empty folder list or no DMS
                // settings gives false.
                result = folders.Any(folder => correspondenceSettings.Where(e => e is CorrespondenceDMS).Cast<CorrespondenceDMS>().Any(setting => string.Equals(setting.FolderName, folder.Name, StringComparison.CurrentCultureIgnoreCase)));
            }
            return result;
        }

        public virtual bool HasCorrespondence(Dossier dossier, List<DmsFolder> sequenceFolder, List<CorrespondenceSetting> correspondenceSettings)
        {
            // Replaces the state set by the constructor, so later calls on this instance see this
            // dossier.
            EctdDossier = dossier as EctdApplication;
            SequenceFolder = sequenceFolder;
            return HasCorrespondence(correspondenceSettings);
        }

        protected virtual bool CanCheckCorrespondence()
        {
            return EctdDossier != null;
        }
    }
}
