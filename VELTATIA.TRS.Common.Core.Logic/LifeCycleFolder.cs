/*
 * Merges the copies of one folder that appear in several submissions of an eCTD application into a
 * single lifecycle view: each copy is kept in FolderVersions, and the display properties are read
 * from the copy chosen by RepresentativeFolder. Leaves are indexed in two hashtables as InsertLeaf
 * receives them: by LifeCycleOrigin, which groups a leaf with the leaves that modify it, and by
 * submission sequence number, which records the ancestors those leaves point at. The lifecycle
 * queries only see leaves inserted since construction or the last Refresh or ClearLeafNodes, since
 * each of those empties the tables. GetLeafNodes and GetSortedChildren walk the owning
 * application's submissions in order, group leaves by lifecycle, and place groups and custom
 * sub-folders by the sort order each submission gives them.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Of the overridden properties with setters, only LeafPath writes anything; assigning Title,
    /// Visible, FolderType or the others has no effect, since their values are read from the
    /// representative version.
    /// </summary>
    public class LifeCycleFolder : FolderObject, VELTATIA.TRS.Common.Core.Interface.ILifeCycleFolder, IUpdatable<IFolderObject>
    {
        /// <summary>
        /// Filled by Unity property injection when the instance is resolved through the container;
        /// Refresh calls it to get the application that rebuilds each version.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> CreateEctdApplicationNoParam { get; set; }

        [Dependency]
        public Func<ILifeCycleFolder> CreateLifeCycleFolderNoParam { get; set; }

        /// <summary>
        /// CreateLifeCycleFolder forwards its argument to this injected factory unchanged.
        /// </summary>
        [Dependency]
        public Func<IFolderObject, ILifeCycleFolder> CreateLifeCycleFolderWithParam { get; set; } // folder

        /// <summary>
        /// The folder copies merged into this lifecycle folder; index 0 is the reference copy for
        /// CanAdded, and the last entry is the fallback for RepresentativeFolder and
        /// GetCurrentFolder(null).
        /// </summary>
        private FolderObjectCollection _folderVersions = new FolderObjectCollection();
        /// <summary>
        /// Each value is a LeafObjectCollection holding every inserted leaf of that lifecycle in
        /// insertion order; GetDependentLeafs, GetAncestor and the Has* queries all read from it.
        /// </summary>
        private readonly Hashtable _htLifeCycle = new Hashtable();  //key = lifeCycleOrigin
        /// <summary>
        /// Each value holds the first ancestors of the leaves inserted for that sequence; an entry
        /// is created even when a leaf has no ancestor, so a key can map to an empty collection.
        /// </summary>
        private readonly Hashtable _htRelated = new Hashtable();    //key = sequenceNumber
        /// <summary>
        /// Emptied by Refresh before versions are rebuilt, read directly by GetSortedChildren, and
        /// disposed together with this instance.
        /// </summary>
        private LifeCycleFolderCollection _subFolders = new LifeCycleFolderCollection();              //sub-folders
        private string leafPath = string.Empty;
        /// <summary>
        /// Set after the first cleanup pass so that repeated Dispose calls skip the cleanup.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Seeds FolderVersions with the given folder and copies its NodeGroup and NodeGroupKey; a
        /// null folder leaves an empty lifecycle folder whose properties return their empty-case
        /// defaults.
        /// </summary>
        public LifeCycleFolder(IFolderObject folder)
        {
            if (!(folder == null))
            {
                ((FolderObjectCollection)FolderVersions).Add(folder);

                this.NodeGroup = folder.NodeGroup;
                NodeGroupKey = folder.NodeGroupKey;
            }
        }

        public ILifeCycleFolder CreateLifeCycleFolder(IFolderObject folder)
        {
            return CreateLifeCycleFolderWithParam(folder);
        }

        /// <summary>
        /// Constructor that Unity selects when resolving the type; it starts with no versions, so
        /// the empty-case defaults apply until versions are added to FolderVersions.
        /// </summary>
        [InjectionConstructor]
        public LifeCycleFolder()
        {

        }


        /// <summary>
        /// True only when every version reports its leaves initialized; with no versions the loop
        /// is skipped and it returns true. The setter ignores the value.
        /// </summary>
        public override bool LeafNodeInitialized
        {
            get
            {
                foreach (IFolderObject folder in FolderVersions)
                {
                    if (!folder.LeafNodeInitialized)
                        return false;
                }
                return true;
            }
            set
            {

            }
        }

        /// <summary>
        /// Applies the same rule as LeafNodeInitialized, here to sub-folder initialization, and
        /// also has an empty setter.
        /// </summary>
        public override bool SubFolderInitialized
        {
            get
            {
                foreach (IFolderObject folder in FolderVersions)
                {
                    if (!folder.SubFolderInitialized)
                        return false;
                }
                return true;
            }
            set
            {

            }

        }

        /// <summary>
        /// Exposed as CollectionBase but backed by a FolderObjectCollection; the class casts it
        /// back to add, index and copy versions. Returns null after Dispose.
        /// </summary>
        public virtual CollectionBase FolderVersions
        {
            get { return _folderVersions; }
        }

        /// <summary>
        /// Determine whether the added folder object is equivalent to this one.
        /// Equivalent folder objects will be added to FolderVersions collection of this one.
        /// </summary>
        public virtual bool CanAdded(IFolderObject target)
        {
            // An empty folder has no reference version, so nothing counts as equivalent to it.
            // Otherwise only the first version is compared: the same TemplateNodeID and the same
            // node-extension flag are required before any title or metadata test.
            if (FolderVersions.Count == 0)
                return false;

            IFolderObject version = ((FolderObjectCollection)FolderVersions)[0];

            if (version.TemplateNodeID == target.TemplateNodeID)
            {
                if (version.NodeGroup.IsNodeExtension == target.NodeGroup.IsNodeExtension)
                {
                    // For a normal node, a title without a "${" placeholder and a template ID
                    // other than the two listed means the template ID alone decides; otherwise the
                    // titles must match.
                    if (!version.NodeGroup.IsNodeExtension)
                    {                     
                        //node with dynamic substitution string must be compared using content
                        if (version.Title.IndexOf("${", StringComparison.Ordinal) < 0 && version.TemplateNodeID != "us-m1-15" && version.TemplateNodeID != "us-m1-15-2")
                            return true;

                        // Titles are compared case-insensitively first, then exactly after every
                        // "EMEA" becomes "EMA"; for example "EMEA opinion" and "EMA opinion" fail
                        // the first test and pass the second. A null FullTitle counts as empty in
                        // the second test.
                        if (string.Equals(version.FullTitle, target.FullTitle, StringComparison.CurrentCultureIgnoreCase))
                            return true;

                        string versionTitle = version.FullTitle ?? string.Empty;
                        string targetTitle = target.FullTitle ?? string.Empty;

                        versionTitle = versionTitle.Replace("EMEA", "EMA");
                        targetTitle = targetTitle.Replace("EMEA", "EMA");

                        if (versionTitle == targetTitle)
                            return true;
                    }
                    else
                    {
                        // Node extensions match only when both carry a MetaDataCollection, and then
                        // on their "Title" and "FolderName" metadata.
                        MetaDataCollection VersionMetadata = version.NodeGroup.Properties as MetaDataCollection;
                        if (VersionMetadata == null || !(target.NodeGroup.Properties is MetaDataCollection))
                            return false;
                        if (VersionMetadata != null)
                        {
                            string Versiontitle = VersionMetadata.GetMetaDataValue("Title");
                            string Targettitle = (target.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue("Title");
                            // string.Equals without a comparison argument is ordinal and
                            // case-sensitive, and two null values count as equal; the same holds
                            // for FolderName below.
                            if (!string.Equals(Versiontitle, Targettitle))
                                return false;
                        }

                        string Versionfoldername = (version.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue("FolderName");
                        string Targetfoldername = (target.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue("FolderName");
                        if (!string.Equals(Versionfoldername, Targetfoldername))
                            return false;

                        return true;
                    }
                }
            }

            // Reached when the template IDs or the extension flags differ, or when a normal node's
            // titles differ under both tests.
            return false;
        }

        /// <summary>
        /// Refresh the Lifecycle folder.  This method should be called after the parent folder is modified.
        /// It will rebuild the leaf node collection.
        /// </summary>
        public virtual void Refresh()
        {
            // Emptying first means the rebuild starts from nothing; InsertLeaf appends to the
            // existing lists, so leaves inserted again without this step would appear twice.
            SubFolders.Clear();
            _htLifeCycle.Clear();
            _htRelated.Clear();

            // A fresh application object comes from the injected factory on each call, and
            // BuildLifeCycleFolder runs once per version, in FolderVersions order.
            IEctdApplication app = CreateEctdApplicationNoParam();
            foreach (IFolderObject folder in FolderVersions)
            {
                app.BuildLifeCycleFolder(this, folder);
            }
        }
       
        public override void InsertLeaf(ILeafObject leaf)
        {
            // The leaf goes into the version that belongs to its own submission; if no version
            // matches, the leaf is still indexed below but no folder holds it.
            IFolderObject folder = GetCurrentFolder(leaf.Submission);
            if (folder != null)
                folder.InsertLeaf(leaf);

            //insert leaf to lifecycle table
            LeafObjectCollection collection;
            // Leaves are appended under their origin, and the list is created on first sight, so
            // insertion order is the order the lifecycle queries later walk.
            if (_htLifeCycle.ContainsKey(leaf.LifeCycleOrigin))
                collection = _htLifeCycle[leaf.LifeCycleOrigin] as LeafObjectCollection;
            else
            {
                collection = new LeafObjectCollection();
                _htLifeCycle[leaf.LifeCycleOrigin] = collection;
            }
            collection.Add(leaf);

            LeafObjectCollection relationCollection;
            // The relation list for the leaf's sequence is created even if no ancestor is found,
            // so GetRelatedSequences returns an empty list for that sequence instead of null.
            if (_htRelated.ContainsKey(leaf.Submission.SequenceNumber))
                relationCollection = _htRelated[leaf.Submission.SequenceNumber] as LeafObjectCollection;
            else
            {
                relationCollection = new LeafObjectCollection();
                _htRelated[leaf.Submission.SequenceNumber] = relationCollection;
            }

            // The ancestor is found only after the leaf is in the lifecycle table, and only among
            // leaves already inserted under the same origin; an ancestor inserted later is not
            // recorded for this leaf.
            ILeafObject ancestor = GetFirstAncestor(leaf);
            if (ancestor != null)
                relationCollection.Add(ancestor);

            // When the leaf allows it, the leaf it modifies raises the lifecycle-modified event
            // and passes itself as the argument.
            if (leaf.CanFireLifeCycleModifiedEvent)
            {
                ILeafObject modifiedLeaf = leaf.ModifiedLeaf;
                if (modifiedLeaf != null)
                    modifiedLeaf.FireLifeCycleModifiedEvent(modifiedLeaf);
            }
        }

        public override void RemoveLeaf(ILeafObject leaf)
        {
            // Mirrors InsertLeaf: the leaf leaves its submission's version, its lifecycle list and
            // one ancestor entry in its sequence's relation list. Emptied lists and their keys
            // stay in both tables.
            IFolderObject folder = GetCurrentFolder(leaf.Submission);

            if (folder != null)
            {            
                //remove leaf from the folder
                folder.RemoveLeaf(leaf);
            }

            if (_htLifeCycle.ContainsKey(leaf.LifeCycleOrigin))
            {
                LeafObjectCollection collection = _htLifeCycle[leaf.LifeCycleOrigin] as LeafObjectCollection;
                collection.Remove(leaf);
            }

            if (_htRelated.ContainsKey(leaf.Submission.SequenceNumber))
            {
                LeafObjectCollection relationCollection = _htRelated[leaf.Submission.SequenceNumber] as LeafObjectCollection;
                ILeafObject ancestor = GetFirstAncestor(leaf);
                if (ancestor != null)
                    relationCollection.Remove(ancestor);
            }

            // Unlike InsertLeaf, the event is raised through the removed leaf, with the modified
            // leaf as the argument.
            if (leaf.CanFireLifeCycleModifiedEvent)
            {
                ILeafObject modifiedLeaf = leaf.ModifiedLeaf;
                if (modifiedLeaf != null)
                    leaf.FireLifeCycleModifiedEvent(modifiedLeaf);
            }
        }

        /// <summary>
        /// Empties every version and both tables; SubFolders is left as it is.
        /// </summary>
        public override void ClearLeafNodes()
        {
            foreach (IFolderObject folderObject in FolderVersions)
            {
                folderObject.ClearLeafNodes();
            }

            _htLifeCycle.Clear();
            _htRelated.Clear();
        }

        public override ArrayList GetLeafNodes()
        {
            // Without an argument, only this folder's own leaves are returned, not those of custom
            // sub-folders.
            return GetLeafNodes(true);
        }

        /// <summary>
        /// Build leaf collection. Note that only leaves of immediate child folder will be returned if parameter immediateLeafOnly is set to true.
        /// </summary>
        public virtual void BuildSortOrder(bool immediateLeafOnly, ArrayList leaves, Hashtable lifeCycle, ISubmission submission)
        {
            // Adds one submission's leaves: the leaves of that submission's version are grouped by
            // LifeCycleOrigin in lifeCycle, and leaves records each origin the first time it
            // appears. Callers run this for each submission in order, so a lifecycle takes the
            // position of its earliest leaf and later leaves join its group. A submission with no
            // copy of this folder adds nothing.
            IFolderObject folder = GetCurrentFolder(submission);
            if (folder == null)
                return;

            foreach (ILeafObject leaf in folder.GetLeafNodes())
            {
                LeafObjectCollection collection = null;
                if (lifeCycle.ContainsKey(leaf.LifeCycleOrigin))
                    collection = lifeCycle[leaf.LifeCycleOrigin] as LeafObjectCollection;
                else
                {
                    collection = new LeafObjectCollection();
                    lifeCycle.Add(leaf.LifeCycleOrigin, collection);
                    leaves.Add(leaf.LifeCycleOrigin);
                }

                collection.Add(leaf);
            }

            // The recursion shares the same list and table, so leaves of custom sub-folders join
            // this folder's lifecycles when their origins coincide; non-custom sub-folders are
            // never descended into.
            if (!immediateLeafOnly)
            {
                foreach (ILifeCycleFolder subFolder in SubFolders)
                {
                    if (subFolder.FolderType == FolderType.Custom)                        
                        subFolder.BuildSortOrder(immediateLeafOnly, leaves, lifeCycle, submission);
                }                
            }
        }

        /// <summary>
        /// Build leaf collection. Note that only leaves of immediate child folder will be returned if parameter immediateLeafOnly is set to true.
        /// </summary>
        public override ArrayList GetLeafNodes(bool immediateLeafOnly)
        {
            // Example: submission 1 holds A (origin 10) and B (origin 20), and submission 2 holds
            // C (origin 20) and D (origin 30); leaves becomes [10, 20, 30] and the result is A, B,
            // C, D. With no versions an empty collection is returned.
            LeafObjectCollection collection = new LeafObjectCollection();
            if (FolderVersions.Count > 0)
            {
                ArrayList leaves = new ArrayList();
                Hashtable lifeCycle = new Hashtable();

                // The submission order comes from the application that owns the last version's
                // submission.
                IEctdApplication evApplication = GetCurrentFolder(null).NodeGroup.OwnerSubmission.Application;
                foreach (ISubmission submission in evApplication?.Submissions)
                {
                    BuildSortOrder(immediateLeafOnly, leaves, lifeCycle, submission);
                }

                foreach (long key in leaves)
                {
                    foreach (ILeafObject leaf in (LeafObjectCollection)lifeCycle[key])
                    {
                        collection.Add(leaf);
                    }
                }
            }
            return collection;
        }

        #region LeafWithSameFileIdInDifferentSub

        /// <summary>
        /// Gives the position an item takes within submission current: for a lifecycle group, the
        /// SortOrder of its first leaf from that submission; for a lifecycle folder, the sort order
        /// of its version from that submission, with a missing value read as 0. Returns false when
        /// the item has nothing in that submission or is of neither type.
        /// </summary>
        protected virtual bool GetSubmissionSortOrder(object o, ISubmission current, out double sortOrder)
        {
            sortOrder = 0;
            LeafObjectCollection collection = o as LeafObjectCollection;
            ILifeCycleFolder lifeCycleFolder = o as ILifeCycleFolder;
            if (collection != null)
            {
                foreach (ILeafObject leaf in collection)
                {
                    if (leaf.Submission.ID == current.ID)
                    {
                        sortOrder = leaf.SortOrder;
                        return true;
                    }
                }
            }
            else if (lifeCycleFolder != null)
            {
                foreach (IFolderObject subFolder in lifeCycleFolder.FolderVersions)
                {
                    if (subFolder.Submission.ID == current.ID)
                    {
                        sortOrder = subFolder.NodeGroup.DataModel.SortOrder.GetValueOrDefault();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// One placement pass for one submission: items present in it are appended to output by
        /// ascending sort order, items whose sort order is already taken follow in encounter order,
        /// and items absent from it are returned for later passes.
        /// </summary>
        protected virtual ArrayList BuildSortOrder2(ArrayList source, ISubmission current, ArrayList output)
        {
            double sortOrder = 0;
            SortedList sortedList = new SortedList();
            ArrayList notContain = new ArrayList();
            ArrayList conlicts = new ArrayList();
            bool isNeedtoRebuild = false;
            foreach (object collection in source)
            {
                if (!GetSubmissionSortOrder(collection, current, out sortOrder))
                {
                    notContain.Add(collection);
                }
                else
                {
                    if (!sortedList.ContainsKey(sortOrder))
                    {
                        sortedList.Add(sortOrder, collection);
                    }
                    else
                    {
                        conlicts.Add(collection);
                        IFolderObject folderObject = collection as IFolderObject;
                        // A tie involving a custom folder abandons this pass and restarts it
                        // below, with folders and lifecycle groups ordered in separate passes.
                        if (folderObject != null && folderObject.FolderType == FolderType.Custom)
                        {
                            isNeedtoRebuild = true;
                            break;
                        }
                    }
                }
            }

            if (isNeedtoRebuild)
            {
                ArrayList Exsources = new ArrayList();
                ArrayList Leafsources = new ArrayList();

                // Items are split by kind; all folders present in this submission are output
                // first, then all lifecycle groups, and the items absent from both passes are
                // returned. Example: a group at order 1 and a custom folder at order 1 come out as
                // the folder, then the group.
                foreach (object collection in source)
                {
                    IFolderObject folderObject = collection as IFolderObject;
                    if (folderObject != null)
                    {
                        Exsources.Add(collection);
                    }
                    else
                    {
                        Leafsources.Add(collection);
                    }
                }

                if (Exsources.Count > 0)
                {
                    notContain = RebuildOrderNodeExConlicts(Exsources, current, output);
                }

                if (Leafsources.Count > 0)
                {
                    notContain.AddRange(RebuildOrderNodeExConlicts(Leafsources, current, output));
                }
            }
            else
            {
                output.AddRange(sortedList.Values);
                output.AddRange(conlicts);
            }

            return notContain;
        }

        /// <summary>
        /// Does the same split as the first pass of BuildSortOrder2, without the rebuild check:
        /// sorted items first, then ties, and the absent items are returned.
        /// </summary>
        private ArrayList RebuildOrderNodeExConlicts(ArrayList source, ISubmission current, ArrayList output)
        {
            double sortOrder = 0;
            SortedList sortedList = new SortedList();
            ArrayList notContain = new ArrayList();
            ArrayList conlicts = new ArrayList();
            foreach (object collection in source)
            {
                if (!GetSubmissionSortOrder(collection, current, out sortOrder))
                {
                    notContain.Add(collection);
                }
                else
                {
                    if (!sortedList.ContainsKey(sortOrder))
                    {
                        sortedList.Add(sortOrder, collection);
                    }
                    else
                    {
                        conlicts.Add(collection);
                    }
                }
            }

            output.AddRange(sortedList.Values);
            output.AddRange(conlicts);
            return notContain;
        }

        /// <summary>
        /// Places every item by submission: first in current when it is given, then in each other
        /// submission in application order, and each pass takes only what earlier passes left.
        /// Items that no submission places are left out of the result. Example: current holds
        /// folder F at 2 and group G2 at 5, and another submission holds only group G1, so the
        /// output is F, G2, G1.
        /// </summary>
        private ArrayList BuildSortOrder2(ArrayList source, ISubmission current)
        {
            ArrayList output = new ArrayList();
            if (source == null || source.Count == 0)
                return output;
            if (current != null)
                source = BuildSortOrder2(source, current, output);
            IEctdApplication evApplication = GetCurrentFolder(null).NodeGroup.OwnerSubmission.Application;
            foreach (ISubmission submission in evApplication?.Submissions)
            {
                if (current != null && submission.ID == current.ID)
                {
                    continue;
                }
                source = BuildSortOrder2(source, submission, output);
            }
            return output;
        }
        #endregion

        /// <summary>
        /// Builds the children for display: lifecycle groups are collected as in GetLeafNodes, then
        /// sub-folders are added. Custom sub-folders, or every sub-folder when this folder is a CTD
        /// module, are ordered together with the groups by BuildSortOrder2, and the rest follow at
        /// the end in SubFolders order.
        /// </summary>
        public override ICollection GetSortedChildren(bool immediateLeafOnly, ISubmission current)
        {
            //Get all leaves
            ArrayList leaves = new ArrayList();
            Hashtable lifeCycle = new Hashtable();

            if (FolderVersions.Count > 0)
            {
                IEctdApplication evApplication = GetCurrentFolder(null).NodeGroup.OwnerSubmission.Application;
                foreach (ISubmission submission in evApplication?.Submissions)
                {
                    BuildSortOrder(immediateLeafOnly, leaves, lifeCycle, submission);
                }
            }

            ///Modify sort order of life cycle folders and leaves
            ArrayList sortOrdered = new ArrayList();
            ArrayList unsortOrdered = new ArrayList();

            #region Build LeafWithSameFileIdInDifferentSub

            ArrayList reOrder = new ArrayList();

            foreach (long key in leaves)
            {
                LeafObjectCollection leafOfLefe = lifeCycle[key] as LeafObjectCollection;
                reOrder.Add(leafOfLefe);
            }

            foreach (IFolderObject subFolder in _subFolders)
            {
                if (subFolder.FolderType == FolderType.Custom || FolderType == FolderType.CTDModule)
                    reOrder.Add(subFolder);
                else
                    unsortOrdered.Add(subFolder);
            }

            if (reOrder.Count > 0)
            {
                ArrayList BuildNoOrder = BuildSortOrder2(reOrder, current);
                foreach (object o in BuildNoOrder)
                {
                    // Groups are expanded into their leaves, so the result holds leaves and
                    // folders but never a LeafObjectCollection.
                    if (o is LeafObjectCollection)
                        sortOrdered.AddRange((LeafObjectCollection)o);
                    else
                        sortOrdered.Add(o);
                }
            }

            #endregion BuildLeafWithSameFileIdInDifferentSub

            sortOrdered.AddRange(unsortOrdered);
            return sortOrdered;            
        }

        /// <summary>
        /// A leaf stops being current when it is itself a delete, when a direct dependent deletes
        /// or replaces it, or when a leaf further up its modification chain is deleted in a later
        /// sequence; a leaf with a new operation is also not current when an ancestor is replaced
        /// in a later sequence.
        /// </summary>
        public virtual bool IsLeafCurrent(ILeafObject curLeaf)
        {
            if (curLeaf.Operation == Operation.Delete)
                return false;

            foreach (ILeafObject dependentLeafObj in GetDependentLeafs(curLeaf))
            {
                if (dependentLeafObj.Operation == Operation.Delete || dependentLeafObj.Operation == Operation.Replace)
                    return false;
            }

            // Example: L1 is in seq 1, L2 replaces L1 in seq 2, and L3 deletes L1 in seq 3. For L2
            // the walk reaches L1, whose dependents include the seq-3 delete, so L2 is not
            // current.
            if (AncestorHasHigherDelete(curLeaf))
                return false;

            if (curLeaf.Operation == Operation.New)
            {
                if (AncestorHasHigherReplace(curLeaf))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Dependents are leaves of the same lifecycle whose ModifiedFileID equals this leaf's
        /// LeafID, excluding the leaf itself by ID; an unknown origin gives an empty list.
        /// </summary>
        public virtual ArrayList GetDependentLeafs(ILeafObject leafObj)
        {
            LeafObjectCollection collection = new LeafObjectCollection();
            LeafObjectCollection lifeCycle = _htLifeCycle[leafObj.LifeCycleOrigin] as LeafObjectCollection;
            if (lifeCycle == null)
                return collection;

            foreach (ILeafObject item in lifeCycle)
            {
                if (item.ModifiedFileID == leafObj.LeafID && item.ID != leafObj.ID)
                {
                    collection.Add(item);
                }
            }

            return collection;
        }

        /// <summary>
        /// Returns the live list from the table, or null for an origin that was never inserted.
        /// </summary>
        public virtual ArrayList GetLifeCycleLeafs(long lifeCycleOrigin)
        {
            return _htLifeCycle[lifeCycleOrigin] as LeafObjectCollection;
        }

        public virtual ILeafObject GetFirstAncestor(ILeafObject leafObj)
        {
            return GetAncestor(leafObj, null);
        }

        /// <summary>
        /// Looks only within the leaf's own lifecycle: first by ModifiedFileID with subName, then
        /// by the ModifiedFile href. Returns null when neither finds a leaf or the origin is
        /// unknown.
        /// </summary>
        public ILeafObject GetAncestor(ILeafObject leafObj, string subName)
        {
            LeafObjectCollection lifeCycle = _htLifeCycle[leafObj.LifeCycleOrigin] as LeafObjectCollection;
            if (lifeCycle == null)
            {
                return null;
            }

            ILeafObject ancestor = lifeCycle.GetLeaf(leafObj.ModifiedFileID, subName);
            if (ancestor == null)
            {
                ancestor = lifeCycle.GetLeafByHref(leafObj.ModifiedFile, subName);
            }

            return ancestor;
        }

        /// <summary>
        /// Walks up the chain from the leaf's direct ancestor through ModifiedFileID until no
        /// ancestor is found, checking each ancestor's dependents for a delete from a sequence
        /// later than the leaf's.
        /// </summary>
        private bool AncestorHasHigherDelete(ILeafObject leafObj)
        {
            LeafObjectCollection lifeCycle = _htLifeCycle[leafObj.LifeCycleOrigin] as LeafObjectCollection;
            if (lifeCycle != null)
            {
                ILeafObject leaf = lifeCycle.GetLeaf(leafObj.ModifiedFileID);
                while (leaf != null)
                {
                    //dependent objects
                    foreach (ILeafObject dependentLeafObj in GetDependentLeafs(leaf))
                    {
                        if (dependentLeafObj.Operation == Operation.Delete && dependentLeafObj.Submission.SequenceNumber > leafObj.Submission.SequenceNumber)
                            return true;
                    }

                    //next ancestor
                    leaf = lifeCycle.GetLeaf(leaf.ModifiedFileID);
                }
            }
            return false;
        }

        /// <summary>
        /// Makes the same walk as AncestorHasHigherDelete, looking for a later replace instead of a
        /// delete.
        /// </summary>
        private bool AncestorHasHigherReplace(ILeafObject leafObj)
        {
            LeafObjectCollection lifeCycle = _htLifeCycle[leafObj.LifeCycleOrigin] as LeafObjectCollection;
            if (lifeCycle != null)
            {
                ILeafObject leaf = lifeCycle.GetLeaf(leafObj.ModifiedFileID);
                while (leaf != null)
                {
                    //dependent objects
                    foreach (ILeafObject dependentLeafObj in GetDependentLeafs(leaf))
                    {
                        if (dependentLeafObj.Operation == Operation.Replace && dependentLeafObj.Submission.SequenceNumber > leafObj.Submission.SequenceNumber)
                            return true;
                    }

                    //next ancestor
                    leaf = lifeCycle.GetLeaf(leaf.ModifiedFileID);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the sequence number of each recorded ancestor, one entry per ancestor, so
        /// repeats are possible. Returns null when the sequence has no entry and an empty list when
        /// its entry has no ancestors.
        /// </summary>
        public virtual ArrayList GetRelatedSequences(int sequenceNumber)
        {
            LeafObjectCollection collection = _htRelated[sequenceNumber] as LeafObjectCollection;
            if (collection == null)
                return null;

            ArrayList sequences = new ArrayList();
            foreach (ILeafObject leaf in collection)
            {
                sequences.Add(leaf.Submission.SequenceNumber);
            }

            return sequences;
        }

        /// <summary>
        /// Inverse of GetRelatedSequences: returns the key of every sequence whose recorded
        /// ancestors, as ContainsSequence reports, include one from sequenceNumber.
        /// </summary>
        public virtual ArrayList GetDependentSequences(int sequenceNumber)
        {
            ArrayList sequences = new ArrayList();
            foreach (object key in _htRelated.Keys)
            {
                LeafObjectCollection relationCollection = _htRelated[key] as LeafObjectCollection;
                if (relationCollection != null && relationCollection.ContainsSequence(sequenceNumber))
                    sequences.Add(key);
            }
            return sequences;
        }

        /// <summary>
        /// Works on a copy of the version list. A null submission selects the last version;
        /// otherwise it selects the first version whose data model's SubmissionKey equals the
        /// submission ID, or null if none matches.
        /// </summary>
        public override IFolderObject GetCurrentFolder(ISubmission submission)
        {
            IFolderObject[] array = ((FolderObjectCollection)FolderVersions).ToArray();
            if (submission == null)
                return array.LastOrDefault();
            else
                return array.FirstOrDefault(x => x.NodeGroup.DataModel.SubmissionKey == submission.ID);
        }

        /// <summary>
        /// True when any leaf of that lifecycle belongs to the given sequence; false for an unknown
        /// origin.
        /// </summary>
        public virtual bool HasSequence(int sequenceNumber, long lifeCycleOrigin)
        {
            LeafObjectCollection lifeCycle = _htLifeCycle[lifeCycleOrigin] as LeafObjectCollection;
            if (lifeCycle != null)
            {
                foreach (ILeafObject leaf in lifeCycle)
                {
                    if (leaf.Submission.SequenceNumber == sequenceNumber)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the whole lifecycle, not only the leaves that modify one particular leaf as the
        /// ILeafObject overload does.
        /// </summary>
        public virtual bool HasDeleteInLifeCycle(long lifeCycleOrigin)
        {
            LeafObjectCollection lifeCycle = _htLifeCycle[lifeCycleOrigin] as LeafObjectCollection;
            if (lifeCycle != null)
            {
                foreach (ILeafObject leafObj in lifeCycle)
                {
                    if (leafObj.Operation == Operation.Delete)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for a replace or delete that targets leafObj, meaning its ModifiedFileID equals
        /// leafObj's LeafID under StringHelper.Equals. With allowMultipleLeafs a replace never sets
        /// the result, so only deletes count; otherwise a match counts when it comes from a
        /// sequence other than leafObj's. Example: leafObj in seq 1 and a seq-2 replace aimed at it
        /// give true without the flag and false with it.
        /// </summary>
        public virtual bool HasLifeCycleReplaceOrDelete(ISubmission selectedSubmission, ILeafObject leafObj, bool allowMultipleLeafs)
        {
            bool hasReplace = false;
            bool configKey;

            LeafObjectCollection lifeCycle = _htLifeCycle[leafObj.LifeCycleOrigin] as LeafObjectCollection;
            if (lifeCycle == null)
                return false;

            foreach (ILeafObject leaf in lifeCycle)
            {
                if (leaf.Operation == Operation.Replace || leaf.Operation == Operation.Delete)
                {
                    if (StringHelper.Equals(leaf.ModifiedFileID, leafObj.LeafID, true, true, true))
                    {
                        if (allowMultipleLeafs && leaf.Operation != Operation.Delete)
                        {
                            if (leaf.Submission.SequenceNumber == selectedSubmission.SequenceNumber)
                            {
                                hasReplace = false;
                            }
                        }
                        else
                        {
                            // If leafObj's LeafID is shared by more than one leaf of the lifecycle
                            // and the AllowDoLifeCycleOnDuplicatedLeafID app setting parses as
                            // true, the method returns false at once; a missing or unparsable
                            // setting reads as false.
                            if (lifeCycle.Cast<ILeafObject>().Count(l => l.LeafID==leafObj.LeafID) > 1)
                            {
                                string allowAppSetting = ConfigurationManager.AppSettings["AllowDoLifeCycleOnDuplicatedLeafID"];
                                configKey = false;
                                bool.TryParse(allowAppSetting, out configKey);
                                if (configKey)
                                {
                                    return false;
                                }
                            }

                            if (leaf.Submission.SequenceNumber != leafObj.Submission.SequenceNumber)
                                hasReplace = true;
                        }
                    }
                }

                // hasReplace only ever turns true, so the first qualifying modifier ends the
                // search.
                if (hasReplace)
                {
                    break;
                }
            }

            return hasReplace;
        }

        /// <summary>
        /// Finds the new or replace leaf of the selected submission's sequence that targets
        /// leafObj; the first match in lifecycle order wins, and null means none was found.
        /// </summary>
        public virtual ILeafObject GetLifeCycledLeaf(ISubmission selectedSubmission, ILeafObject leafObj)
        {
            ILeafObject lifeCycledLeaf = null;

            LeafObjectCollection lifeCycle = _htLifeCycle[leafObj.LifeCycleOrigin] as LeafObjectCollection;
            if (lifeCycle != null)
            {
                foreach (ILeafObject leaf in lifeCycle)
                {
                    if (leaf.Submission.SequenceNumber == selectedSubmission.SequenceNumber)
                    {
                        if (leaf.Operation == Operation.New || leaf.Operation == Operation.Replace)
                        {
                            if (leafObj.LeafID == leaf.ModifiedFileID)
                            {
                                lifeCycledLeaf = leaf;
                                break;
                            }
                        }
                    }
                }
            }

            return lifeCycledLeaf;
        }

        /// <summary>
        /// Unlike the overload that takes an origin, this checks only the direct dependents of this
        /// leaf.
        /// </summary>
        public virtual bool HasDeleteInLifeCycle(ILeafObject leaf)
        {
            ArrayList dependents = GetDependentLeafs(leaf);
            foreach (ILeafObject l in dependents)
            {
                if (l.Operation == Operation.Delete)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first delete in insertion order, or null when the lifecycle has none or is
        /// unknown.
        /// </summary>
        public virtual ILeafObject GetDeleteLeaf(long lifeCycleOrigin)
        {
            LeafObjectCollection collection = _htLifeCycle[lifeCycleOrigin] as LeafObjectCollection;
            if (collection == null)
            {
                return null;
            }

            foreach (ILeafObject leaf in collection)
            {
                if (leaf.Operation == Operation.Delete)
                    return leaf;
            }

            return null;
        }

        public override IList SubFolders
        {
            get { return _subFolders; }
        }

        /// <summary>
        /// With no versions a lifecycle folder cannot hold leaves; otherwise the representative
        /// version decides.
        /// </summary>
        public override bool CanHaveLeaf
        {
            get
            {
                if (FolderVersions.Count == 0)                
                    return false;                
                return RepresentativeFolder.CanHaveLeaf;
            }
            set
            {

            }
        }

        public override string AutoRename
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return null;
                return RepresentativeFolder.AutoRename;
            }
            set
            {

            }
        }
        public override string AutoTitle
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return null;
                return RepresentativeFolder.AutoTitle;
            }
            set
            {

            }
        }

        public override bool CanHaveLabel
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return false;
                return RepresentativeFolder.CanHaveLabel;
            }
            set
            {
            }
        }

        /// <summary>
        /// The setter writes only to the representative version, so the other versions keep their
        /// own LeafPath.
        /// </summary>
        public override string LeafPath
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return "";
                return RepresentativeFolder.LeafPath;
            }
            set
            {
                IFolderObject folder = RepresentativeFolder;
                if (folder != null)
                    folder.LeafPath = value;
            }
        }

        /// <summary>
        /// Reads the representative's CanHaveLeaf, so it returns the same value as CanHaveLeaf.
        /// </summary>
        public override bool CanHaveElneren
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return false;
                return RepresentativeFolder.CanHaveLeaf;
            }
            set
            {

            }
        }

        public override bool CanHaveNodeExtension
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return false;
                return RepresentativeFolder.CanHaveNodeExtension;
            }
            set
            {

            }
        }

        public override bool CanHaveCustomFolder
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return false;
                return RepresentativeFolder.CanHaveCustomFolder;
            }
            set
            {

            }
        }

        /// <summary>
        /// With no versions, a lifecycle folder reports itself as a template holder, visible and
        /// custom-drawn, with type Fixed and no module.
        /// </summary>
        public override bool IsTemplateHolder
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return true;
                return RepresentativeFolder.IsTemplateHolder;
            }
        }
        public override FolderType FolderType
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return FolderType.Fixed;
                return RepresentativeFolder.FolderType;
            }
            set
            {

            }
        }
        public override bool Visible
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return true;
                return RepresentativeFolder.Visible;
            }
            set
            {

            }
        }

        public override bool CustomDraw
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return true;
                return RepresentativeFolder.CustomDraw;
            }
            set
            {

            }
        }
        public override string AlternateTitle
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return null;
                return RepresentativeFolder.AlternateTitle;
            }
            set
            {

            }
        }

        public override string Title
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return null;
                return RepresentativeFolder.Title;
            }
            set
            {

            }
        }

        public override string FullTitle
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return null;
                return RepresentativeFolder.FullTitle;
            }
        }

        public override Modules Module
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return Modules.NoModule;

                return RepresentativeFolder.Module;
            }
            set
            {

            }
        }

        /// <summary>
        /// Unlike the other forwarded properties there is no empty check here, so reading it needs
        /// at least one version.
        /// </summary>
        public override string SectionNumber
        {
            get
            {
                return RepresentativeFolder.SectionNumber;
            }
        }

        public override string TemplateNodeID
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return null;
                return RepresentativeFolder.TemplateNodeID;
            }
            set
            {

            }
        }

        /// <summary>
        /// Selects which version RepresentativeFolder forwards to; Dispose clears it.
        /// </summary>
        public virtual ISubmission CurrentSubmission { get; set; }

       /// <summary>
       /// Returns the version for CurrentSubmission, or else the last version; it is null only when
       /// FolderVersions is empty.
       /// </summary>
       public IFolderObject RepresentativeFolder
        {
            get
            {   
                IFolderObject folder = GetCurrentFolder(CurrentSubmission);
                if (folder == null)
                {
                    folder = GetCurrentFolder(null);
                }
                return folder;
            }
        }

        /// <summary>
        /// False when there is no representative or the representative is not a FolderObject.
        /// </summary>
        public override bool OutDated  
        {
            get
            {
                var folder = RepresentativeFolder as FolderObject;
                return folder?.OutDated ?? false;
            }
            set
            {

            }
        }

        /// <summary>
        /// Exposes the live lifecycle table, so changes made through it affect every lifecycle
        /// query in this class.
        /// </summary>
        public Hashtable LifeCycleRelations
        {
            get { return _htLifeCycle; }
        }

        public override string Description
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return "";
                return RepresentativeFolder.Description;
            }
            set
            {

            }
        }
        public override string Name
        {
            get
            {
                if (FolderVersions.Count == 0)
                    return "";
                return RepresentativeFolder.Name;
            }
            set
            {

            }
        }
        /// <summary>
        /// Always 0, and assignments are ignored.
        /// </summary>
        public override long ID
        {
            get
            {
                return 0;
            }
            set
            {

            }
        }

        /// <summary>
        /// Event raised when the instance is disposed.
        /// </summary>
        public event EventHandler Disposed;

        #region IDisposable

        public override void Dispose()
        {
            // This method calls Dispose overload with bool parameter 
            // to perform actual operation.
            Dispose(true);

            // This method calls the GC.SuppressFinalize to suppress 
            // the finalizer for the object on which this method is called. 
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes each sub-folder, which the cast requires to be IDisposable, then drops both
        /// lists. Afterwards FolderVersions and SubFolders return null and members that read them
        /// fail, so the instance must not be reused. Disposed is raised on every call, including
        /// repeated ones, because it sits outside the disposed check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                // Release all held resources by calling their respective Dispose method.
                if (disposing)
                {
                    CurrentSubmission = null;

                    if (_subFolders != null)
                    {
                        foreach (IDisposable folder in _subFolders)
                        {
                            folder.Dispose();
                        }
                        _subFolders.Clear();
                        _subFolders = null;
                    }

                    #region FolderVersions
                    if (_folderVersions != null)
                    {
                        _folderVersions.Clear();
                        _folderVersions = null;
                    }
                    #endregion

                    _htLifeCycle.Clear();
                    _htRelated.Clear();
                }                

                // State that this method is called & performed operation.
                disposed = true;
            }

            // Call connected event handlers.
            if (Disposed != null)            
                Disposed(this, EventArgs.Empty);            
        }
        #endregion
    }
}
