using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Summary description for ILeafObject.
    /// </summary>
    [ComVisible(false)]
    public interface ILeafObject : ILeaf, IWCFObject<EctdLeafnode>, IUpdatable<ILeafObject>, INodeObject, IDisposable
    {
        /// <summary>
        /// Raised after the leaf has been updated.
        /// </summary>
        event EventHandler Updated;

        /// <summary>
        /// Untyped sequence of all links; HyperLinks gives only the hyperlinks, typed.
        /// </summary>
        IEnumerable Links { get; }

        IEnumerable<ILeafHyperLink> HyperLinks { get; }

        /// <summary>
        /// The DMSKEY of the DmsObject to which this item refers.
        /// </summary>
        long LifeCycleOrigin { get; set; }

        /// <summary>
        /// Original file path; IsModifiedFileInPathFormat reports whether it contains a backslash.
        /// </summary>
        string ModifiedFile { get; set; }

        string ModifiedFileID { get; set; }

        /// <summary>
        /// Lifecycle status of the leaf; GetLeafObjects filters by it.
        /// </summary>
        LeafStatus LeafNodeStatus { get; set; }

        /// <summary>
        /// The item containing the file to which the link refers.
        /// </summary>
        IDmsDocument FileObject { get; }

        /// <summary> 
        /// current DmsRendtion
        /// </summary>
        IDmsRendition DmsRendition { get; set; }

        /// <summary>
        /// The status of the item in a ectd folder.  All objects that are not related to an ectd will be undefined.
        /// </summary>
        Operation Operation { get; set; }

        /// <summary>
        /// Checksum of the leaf file.
        /// </summary>
        string Checksum { get; set; }

        LeafType LeafType { get; set; }

        FileLocator FileLocator { get; set; }

        bool IgnoreUnderscores { get; set; }

        bool AutoRenameFiles { get; set; }

        bool HasOpenComments { get; set; }

        bool HasComments { get; set; }

        /// <summary>
        /// Return True if ModifiedFile, the original file path, includes "\" 
        /// </summary>
        bool IsModifiedFileInPathFormat { get; }

        /// <summary>
        /// version date of the ectd standard the document conforms to (e.g. 2.1); shouldn't be changed by our application.
        /// </summary>
        string BindVersion { get; set; }

        /// <summary>
        /// The href to the file (excluding section and page number and leading seperator values for the url, e.g. #, ^).
        /// </summary>
        string xlinkHref { get; set; }

        /// <summary>
        /// Tells primary leaves apart from reference leaves, which point to another leaf through
        /// ReferenceLeafNodeKey.
        /// </summary>
        bool IsPrimaryLeaf { get; set; }

        bool ReplacedByALC { get; set; }

        /// <summary>
        /// Leaf this one refers to, looked up from ReferenceLeafNodeKey.
        /// </summary>
        ILeafObject ReferenceLeaf { get; }

        IFolderObject ParentFolder { get; set; }

        /// <summary>
        /// Node Group Key
        /// </summary>
        long NodeGroupKey { get; set; }

        string LeafID { get; set; }

        string FileTag { get; set; }

        bool EnableIchNamingCheck { get; set; }

        string SiteId { get; set; }

        /// <summary>
        /// Read only, so the module cannot be set directly on the leaf.
        /// </summary>
        Modules Module { get; }

        /// <summary>
        /// Double, so a leaf can be placed between two neighbours without renumbering them.
        /// </summary>
        double SortOrder { get; set; }

        long DmsRenditionKey { get; set; }

        string LeafPrefix { get; }

        long ReferenceLeafNodeKey { get; set; }

        string Title { get; set; }

        long FolderNodeKey { get; set; }

        /// <summary>
        /// Modified link leaf; unlike ModifiedLeafPreserveLeafID, it need not keep the leaf ID.
        /// </summary>
        ILeafObject ModifiedLeaf { get; }

        /// <summary>
        /// Returns the modified link leaf. This new leaf preserves leaf ID.
        /// </summary>
        ILeafObject ModifiedLeafPreserveLeafID { get; }

        string LeafIdPath { get; }

        ArrayList ReferencedLeafs { get; }

        CollectionBase EctdConfigs { get; set; }

        string ApplicationVersion { get; set; }

        string CompiledPdfVersion { get; set; }

        ISubmission ModifiedSubmission { get; set; }
        /// <summary>
        /// Gets the link leaf bookmarks.
        /// </summary>
        /// <returns></returns>
        ILeafBookmark[] Bookmarks { get; }
        /// <summary>
        /// Leaf Node Sequeunce
        /// </summary>
        string ModifiedSequence { get; }

        /// <summary>
        /// SqlInt64 so that a database null can be carried.
        /// </summary>
        SqlInt64 PropertyKey { get; set; }

        /// <summary>
        /// gets the original leaf id of a modified link leaf.
        /// </summary>
        /// <returns>The original leaf id of this node.</returns>
        string GetOriginalLeafID();

        /// <summary>
        /// Update and refresh all related Reference Leafs
        /// </summary>
        void UpdateDmsRenditionOfReferenceLeafs();

        /// <summary>
        /// Rewrites the href of every leaf that refers to this one, so their links follow a rename.
        /// </summary>
        void UpdateHrefOfReferenceLeafs();

        /// <summary>
        /// Builds the href that referencedLeaf should use to point at mainLeaf.
        /// </summary>
        string GetNewHrefForReferenceLeafs(ILeafObject mainLeaf, ILeafObject referencedLeaf);

        /// <summary>
        /// Get all reference leafs (through link)
        /// </summary>
        /// <param name="leafid"></param>
        /// <returns></returns>
        ArrayList GetReferencedLeafs(long leafid);

        /// <summary>
        /// Method to prepare a valid leaf href based on given file name.
        /// It basically removes invalid characters, eliminate spaces, and or substitute invalid filenames.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="isByPassNamingConvention">Indicator to check whether naming convention should be performed or not</param>
        void PrepareHref(string fileName, bool isByPassNamingConvention = false);

        /// <summary>
        /// Updates the title of the leaf.
        /// </summary>
        /// <param name="contentTitle">content title of a DMS object.</param>
        void UpdateReferenceLeafName(string contentTitle);

        /// <summary>
        /// Indicates that this leaf has dependent leaf(s).
        /// </summary>
        /// <returns>True if this leaf has one or more dependent leaf.</returns>
        bool HasDependentLeaf();

        /// <summary>
        /// Replaces the invalid characters with a valid character or string provided.
        /// </summary>
        /// <param name="href">The href.</param>
        /// <param name="replacement">The string or character used for replacing invalid characters.</param>
        /// <returns>The new string with invalid characters replaced.</returns>
        string ReplaceInvalidCharacters(string href, string replacement);

        /// <summary> 
        /// Replaces the invalid characters with a valid character or string provided.
        /// </summary>
        /// <param name="href">The href.</param>
        /// <returns>The new string with invalid characters replaced.</returns>
        string ReplaceInvalidCharacters(string href);

        /// <summary>
        /// Gets new href for leaves.
        /// </summary>
        /// <param name="href"></param>
        /// <returns>new href</returns>
        string GetNewHref(string href);

        /// <summary>
        /// Gets new href for leaves.
        /// </summary>
        /// <param name="href">The Href</param>
        /// <param name="enableNamingCheck">enable naming check</param>
        /// <returns></returns>
        string GetNewHref(string href, bool enableNamingCheck);

        /// <summary>
        /// Get reference leaf nodes via given leaf key.
        /// </summary>
        /// <param name="leafId">leaf key</param>
        /// <param name="submisionId">submission key, if given, will be use to search leaf only within the submission. </param>
        /// <returns></returns>
        DataSet GetReferenceLeafNodes(long leafId, long submisionId = 0);


        /// <summary>
        /// Gets the leaf object.
        /// </summary>
        /// <param name="leafid">the leaf key.</param>
        /// <returns></returns>
        ILeafObject GetLeafObject(long leafid);

        /// <summary>
        /// Gets the leaf Objects.
        /// </summary>
        /// <param name="folderId">the foldernode key.</param>
        /// <returns></returns>
        ArrayList GetLeafObjects(long folderId);

        /// <summary>
        /// Gets the leaf Objects.
        /// </summary>
        /// <param name="submissionKey">the submission key.</param>
        /// <param name="leafStatus">leaf status.</param>
        /// <returns></returns>
        ArrayList GetLeafObjects(long submissionKey, LeafStatus[] leafStatus);

        /// <summary>
        /// Gets the leaf Objects.
        /// </summary>
        /// <param name="submissionKey">the submission key.</param>
        /// <param name="leafStatus">leaf status.</param>
        /// <param name="fileName">The name of file.</param>
        /// <returns></returns>
        ArrayList GetLeafObjects(long submissionKey, LeafStatus[] leafStatus, string fileName);

        /// <summary>
        /// Get the dms rendition for this leaf
        /// </summary>
        /// <returns>the leaf rendition dmsobject specific for references</returns>
        IDmsRendition GetDmsRenditionWithReference();

        /// <summary>
        /// determined if the rendition is a draft
        /// </summary>
        /// <returns></returns>
        bool IsDraftDocument(string InitialID);

        /// <summary>
        /// return the default title for a deleted leaf.  if we end up with more to do we should
        /// consider BL.
        /// </summary>
        string DefaultDeletedLeafTitle { get; }

        /// <summary>
        /// a property to determine if a given ICH objecct can change its version of ICH specification.
        /// used primarily in SU and other applications.
        /// </summary>
        bool AllowPDFVersionChange { get; }

        /// <summary>
        /// Value form of LifeCycleOrigin for read-only use.
        /// </summary>
        long LifeCycleOriginValue { get; }

        String InfoType { get; }

        /// <summary>
        /// Array of comments related to the Leaf
        /// </summary>
        IComment[] Comments { get; }

        /// <summary>
        /// Checked before FireLifeCycleModifiedEvent is raised.
        /// </summary>
        bool CanFireLifeCycleModifiedEvent { get; }

        /// <summary>
        /// Null means not yet determined.
        /// </summary>
        bool? HasPdfRendition { get; set; }

        bool IsCompiled { get; }

        /// <summary>
        /// Indicates whether the current leaf replaced by a new version
        /// </summary>
        bool IsNewVersionAvailable { get; }

        bool IsPdfRenditionAvailable { get; }

        /// <summary>
        /// When this leaf date is Placeholder return true otherwise false.
        /// </summary>
        bool IsPlaceholder { get; }

        bool IsElneren { get; }

        string LatestVersion { get; set; }

        void CopyLinksTo(ILeaf targetSourceLeaf, ICopyLinkInfos copyLinkInfos, ITrsLogger logger);

        /// <summary>
        /// Checks ILeafObject instances for equality using the item's leaf id.
        /// </summary>
        /// <param name="obj"></param>
        bool Equals(object obj);

        /// <summary>
        /// fires an event that the lifecycle status has been changed.  Used primarily by
        /// the advance leaf folder component.
        /// </summary>
        void FireLifeCycleModifiedEvent(ILeafObject leaf);

        /// <summary>
        /// Hash code from the base object, as opposed to the leaf-id-based GetHashCode that matches
        /// Equals.
        /// </summary>
        int GetBaseHashCode();

        /// <summary>
        /// Return the existing source documents
        /// </summary>
        /// <param name="volume">The Volume</param>
        /// <param name="initialId"></param>
        /// <param name="versionLabel"></param>
        /// <param name="contentType"></param>
        /// <param name="id"></param>
        /// <param name="application"></param>
        /// <returns></returns>
        StringCollection GetExistingSourceDocuments(string volume, string initialId, string versionLabel, string contentType, long id, bool application);

        /// <summary>
        /// Extracts the file name part of an href.
        /// </summary>
        string GetFileNameFromHref(string href);

        /// <summary>
        /// Serves as a hash function for a particular type, suitable for use
        /// in hashing algorithms and data structures like a hash table
        /// </summary>
        /// <returns>The hashcode</returns>
        int GetHashCode();

        string GetHRef();

        /// <summary>
        /// The modified file is resolved relative to the given lifecycle folder.
        /// </summary>
        string GetModifiedFile(ILifeCycleFolder parentLCFolder);

        /// <summary>
        /// To determine if given href is in correct format for connecting files.
        /// </summary>
        /// <param name="href"></param>
        /// <returns></returns>
        bool IsValidHref(string href);

        /// <summary>
        /// To determine if given href is in correct format for connecting files.
        /// </summary>
        /// <param name="href">file name to check</param>
        /// <param name="enableNamingCheck">indicator whether to about invalid href in title name</param>
        /// <returns></returns>
        bool IsValidHref(string href, bool enableNamingCheck);

        /// <summary>
        /// check if the length of href is valid, checking the href's length and equals with the value given.
        /// </summary>
        /// <param name="href"></param>
        /// <param name="maxLength">maximum lenght of href!</param>
        /// <returns></returns>
        bool IsValidHref(string href, int maxLength);

        /// <summary>
        /// check if the length of href is valid, checking the href's length and equals with the value given.
        /// </summary>
        /// <param name="href">file name to check</param>
        /// <param name="maxLength">maximum lenght of href!</param>
        /// <param name="enableNamingCheck">indicator whether to about invalid href in title name</param>
        /// <returns></returns>
        bool IsValidHref(string href, int maxLength, bool enableNamingCheck);

        /// <summary>
        /// Splits a combined leaf id into submission and leaf keys; returns false when leafId
        /// cannot be parsed.
        /// </summary>
        bool Parse(string leafId, out long submissionKey, out long leafKey);

        IProperty Property { get; set; }

        /// <summary>
        /// Factory methods, so callers do not bind to concrete leaf and folder types.
        /// </summary>
        ILeafObject CreateLeafObject();
        IFolderObject CreateFolderObject();

        /// <summary>
        /// A remove should pair with each earlier add of the same handler, or the watcher keeps a
        /// reference to it.
        /// </summary>
        void RemoveLifeCycleModifiedWatcher(ILeafObject leaf, LeafLifeCycleModifiedDelegate handler);
        void AddLifeCycleModifiedWatcher(ILeafObject leaf, LeafLifeCycleModifiedDelegate handler);

        string XlinkType { get; set; }

        IFolderObject GetExtentionParentFolder();
    }
}
