/*
 * Describes a node in a non-eCTD dossier tree, either a file or a folder. It carries the node's
 * file paths, document-management object id and repository key, plus the flags the tree uses to
 * expand and load it.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class NonEctdLeaf : LeafBase
    {
        public string FileUncPath { get; set; }
        public string FileVdPath { get; set; }
        public string NodeId { get; set; }
        public string Operation { get; set; }
        public string DocumentTitle { get; set; }
        public string ObjectName { get; set; }
        public string DmsObjectId { get; set; }
        public string RepositoryKey { get; set; }
        public string PageUrl { get; set; }
        public string NodeName { get; set; }
        public string FolderPath { get; set; }
        /// <summary>
        /// A string, not a bool, so callers compare its text.
        /// </summary>
        public string IsFolder { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Typed as the base class and left null until assigned.
        /// </summary>
        public List<LeafBase> Children { get; set; }
        public bool IsExpand { get; set; }
        public string LeafId { get; set; }
        public bool IsLeaf { get; set; }
        public bool IsLoading { get; set; }
        public long ObjectKey { get; set; }
        public string Version { get; set; }
    }
}
