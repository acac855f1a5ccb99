/*
 * Describes one leaf with typed members where LeafNode keeps strings: LeafStatus, LeafType,
 * FileLocator and Modules. It brings together lifecycle fields, DMS document and rendition keys,
 * checksum and href, the ICH naming-check switch, and placement data such as folder key, sort
 * order and prefix.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class LeafObjectModel
    {
        /// <summary>
        /// LifeCycleOrigin and LifeCycleOriginValue are two independent longs, and setting one
        /// leaves the other at 0.
        /// </summary>
        public long LifeCycleOrigin { get; set; }
        public string ModifiedFile { get; set; }
        public string ModifiedFileID { get; set; }
        public LeafStatus LeafNodeStatus { get; set; }
        public long DmsDocumentKey { get; set; }
        public long DmsRenditionKey { get; set; }
        public string Operation { get; set; }
        public string Checksum { get; set; }
        public LeafType LeafType { get; set; }
        public FileLocator FileLocator { get; set; }
        public string BindVersion { get; set; }
        /// <summary>
        /// xlinkHref and HRef are separate strings, so setting one does not change the other.
        /// </summary>
        public string xlinkHref { get; set; }
        public bool IsPrimaryLeaf { get; set; }
        public long NodeGroupKey { get; set; }
        public string LeafID { get; set; }
        public string FileTag { get; set; }
        public bool EnableIchNamingCheck { get; set; }
        public string SiteId { get; set; }
        public Modules Module { get; set; }
        public double SortOrder { get; set; }
        public string LeafPrefix { get; set; }
        public long ReferenceLeafNodeKey { get; set; }
        public string Title { get; set; }
        public long FolderNodeKey { get; set; }
        public string LeafIdPath { get; set; }
        public string ApplicationVersion { get; set; }
        public string CompiledPdfVersion { get; set; }
        public string ModifiedSequence { get; set; }
        public long LifeCycleOriginValue { get; set; }
        public bool IsCompiled { get; set; }
        public bool IsPlaceholder { get; set; }
        public bool IsElneren { get; set; }
        public string LatestVersion { get; set; }
        public string XlinkType { get; set; }        
        public long SubmissionKey { get; set; }
        public string HRef { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long ID { get; set; }
        /// <summary>
        /// PropertyKey is nullable, so an unset key reads null and not 0, unlike the other long
        /// keys.
        /// </summary>
        public long? PropertyKey { get; set; }
    }
}
