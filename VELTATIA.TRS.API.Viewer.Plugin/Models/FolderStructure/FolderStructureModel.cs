/*
 * Defines parameter objects for folder-tree requests. GetChildNodesParams bundles a LeafNode with
 * folder, paging and submission values. GetRootFolderParams names a dossier and an archive
 * location. Both use public fields rather than properties.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.FolderStructure
{
    public class GetChildNodesParams
    {
        public LeafNode Node;
        public string FolderType;
        public long DossierKey;
        public string NodeText;
        public string FolderPath;
        public string FolderObjectId;
        public int PageData;
        public string Submission;
        public long SubmissionKey;
    }

    public class GetRootFolderParams
    {
        public long DossierKey;

        public string ArchiveLocation;

    }
}
