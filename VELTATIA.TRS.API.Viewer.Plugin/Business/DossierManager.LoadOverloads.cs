using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The loads by sequence list, leaf and section that the report and outline callers name.
    /// </summary>
    public partial class DossierManager
    {
        /// <summary>
        /// The dossier with only the given sequences (all when null), read again from the database.
        /// </summary>
        public EctdApplication GetDBEctdApplication(long dossierKey, string[] sequences, string dossierType)
        {
            return GetDBEctdApplication(dossierKey, sequences, false, dossierType);
        }

        /// <summary>
        /// The given sequences read in readMode; a leaf id (with its module) narrows the read to
        /// that leaf's node.
        /// </summary>
        public EctdApplication GetFullEctdDossier(long dossierKey, EctdProcessMode mode, string dossierType, string[] sequences,
            ReadModeType readMode, string leafId = "", string moduleNumber = null)
        {
            return GetFullEctdDossier(dossierKey, mode, dossierType, submissionNumbers: sequences, expandNodeId: leafId ?? string.Empty,
                modules: moduleNumber, readMode: readMode);
        }

        /// <summary>
        /// When the extracted submission folders changed (isUpdateFolderExtracted), the dossier is
        /// read again instead of taken from the cache.
        /// </summary>
        public EctdApplication GetFullEctdDossier(long dossierKey, EctdProcessMode mode, string dossierType, string langcode,
            string[] submissionNumbers, string expandNodeId, string modules, ReadModeType readMode, bool isUpdateFolderExtracted)
        {
            return GetFullEctdDossier(dossierKey, mode, dossierType, langcode, submissionNumbers, expandNodeId, modules, readMode,
                useCache: !isUpdateFolderExtracted);
        }

        /// <summary>
        /// One page of a sequence opened at a section (empty: the module's top), in the order of
        /// the tree view sortBy; the sequences and leaves keep the view's order.
        /// </summary>
        public EctdApplication GetDossierByPaging(long dossierKey, string dossierType, EctdProcessMode mode, out string nextSequences, ref int nextPage,
            ref int nextLeaf, string sequenceNumber, string sectionPath, ModuleType moduleNumber, ReadModeType readMode, string sortBy,
            string sequenceSortBy, string leafSortBy)
        {
            return GetDossierByPaging(dossierKey, dossierType, mode, out nextSequences, ref nextPage, ref nextLeaf, sequenceNumber: sequenceNumber,
                expandNodeId: sectionPath, module: moduleNumber, readMode: readMode, view: sortBy);
        }
    }
}
