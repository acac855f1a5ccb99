using VELTATIA.TRS.Viewer.DmsUtility;

namespace VELTATIA.TRS.Viewer.Dossier.Service.Impl
{
    public partial class DossierService
    {
        /// <summary>
        /// An index file of a non-hierarchical (Tortenex Vault) dossier whose m1 leaf matches none of
        /// the dossier's regional files holds the approved letter's related files, not a sequence.
        /// The viewer keeps no record of these: the file is logged and left out of the caching.
        /// </summary>
        public void CreateApprovedLetterRelatedFiles(DmsFile indexFile)
        {
            if (indexFile == null)
            {
                return;
            }
            _log.InfoFormat("Index file '{0}' [{1}] names no regional file of its dossier; its approved letter related files are not cached.",
                indexFile.ReferenceDmsFile?.FullPath, indexFile.ReferenceDmsFile?.ObjectID);
        }
    }
}
