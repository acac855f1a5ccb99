using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.WCF.DMS.Domain;
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;

namespace VELTATIA.TRS.Viewer.Agents.Discovery.Interface
{
    /// <summary>An agent that finds the dossiers of an archive repository and records them.</summary>
    public interface IDiscoveryAgent
    {
        /// <summary>Discovers a repository without folder hierarchy (a Tortenex vault) as a whole.</summary>
        bool ProcesssArchiveDossier(ArchiveRepository archivedRep, DmsCredential dmsCredential);

        void DiscoverArchiveDossier(ArchiveRepository archivedRep, DmsCredential dmsCredential, DmsFolder dmsFolder, int searchLevel = 1, bool isManual = false);
    }
}
