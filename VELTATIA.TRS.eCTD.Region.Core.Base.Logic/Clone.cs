/*
 * Abstract base for copying the leaves of one eCTD submission into another, either one-to-one or
 * consolidated from several sequences, and for carrying their links and references across
 * afterwards. CloneLeaves, or ConsolidateLeaves for each further source, first renumbers
 * node-extension sort orders and wraps each source LeafObject in an injected ILeaf. It then copies
 * or consolidates every eligible, non-excluded leaf, recording each source/target pair in
 * CopyLinkInfos and, where the target reports ReferenceValid, in ReferenceInvalids. CopyLinksTo
 * then asks CopyLinkInfos for target keys, and CorrectReferenceLeaves replays ReferenceInvalids.
 * ConfigurationSettings must be set before any of these run.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.Logging.Interface;
    using VELTATIA.TRS.Common.Logging.LogEntry;

    using VELTATIA.TRS.eCTD.Core.Interface;
    using VELTATIA.TRS.eCTD.Core.Interface.Clone;
    using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;

    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Clone.ILeaf;
    using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;
    using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Clone.IApplication;
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings;

    /// <summary>
    /// For Clone Module handling.
    /// </summary>
    public abstract class Clone : IClone
    {
        /// <summary>
        /// Filled by the Unity container through property injection. GetRegionalCloneLeaves calls
        /// it once for each source LeafObject to get a fresh ILeaf wrapper.
        /// </summary>
        [global::Unity.Dependency]
        public Func<ILeaf> CloneLeafObject { get; set; }

        [global::Unity.Dependency]
        public Func<IEctdApplication, string, IConfigurationSettings, IApplication> CreateApplicationFunc { get; set; }

        [global::Unity.Dependency]
        public Func<IApplication, Common.Core.Interface.ISubmission, ISubmission> CreateSubmissionFunc { get; set; }

        [global::Unity.Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }

        /// <summary>
        /// Factory for the service helper, which ServiceHelper invokes lazily instead of at
        /// injection time.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Invokes GetServiceHelper on first access and caches the result. It returns null if the
        /// factory is missing, and if the factory returned null it is invoked again on the next
        /// access.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper.Invoke();
                }

                return _serviceHelper;
            }
        }

        /// <summary>
        /// Collects source-to-target leaf and submission pairs during CloneLeaves. CopyLinksTo
        /// reads target leaf keys back from it.
        /// </summary>
        public ICopyLinkInfos CopyLinkInfos { get; set; }

        public IConfigurationSettings ConfigurationSettings { get; set; }

        /// <summary>
        /// Recreated at the start of CloneLeaves and keyed by source ILeaf with the target ILeaf as
        /// value. ConsolidateLeaves adds to it without creating it, so CloneLeaves must run first.
        /// CorrectReferenceLeaves consumes it.
        /// </summary>
        public Hashtable ReferenceInvalids { get; set; }

        /// <summary>
        /// Consolidation state handed by ref to ILeaf.ConsolidateTo. After CloneLeaves it is null
        /// unless the callee created it, and ConsolidateLeaves reads it and stores it back, so the
        /// state flows from one source to the next.
        /// </summary>
        public Hashtable ConsolidatedLeafs { get; set; }

        /// <summary>
        /// Copy all links into destination submission.
        /// </summary>
        /// <param name="sourceSubmission"></param>
        /// <param name="destSubmission"></param>
        public void CopyLinksTo(Common.Core.Interface.ISubmission sourceSubmission, Common.Core.Interface.ISubmission destSubmission, ITrsLogger logger)
        {
            // Both collections are cast explicitly, so a Leaves value of any other type throws
            // InvalidCastException instead of being skipped.
            LeafObjectCollection sourceLeaves = (LeafObjectCollection)sourceSubmission.Leaves;
            LeafObjectCollection destLeaves = (LeafObjectCollection)destSubmission.Leaves;

            foreach (ILeafObject sourceLeaf in sourceLeaves)
            {
                // ELNEREN leaves are skipped, so their links are never copied by this method.
                if (sourceLeaf.IsElneren)
                {
                    continue;
                }

                long newKey;

                // Asks CopyLinkInfos for the key of the leaf this source was copied to.
                newKey = CopyLinkInfos.GetTargetLeafKey(sourceLeaf);

                // Some links reference an old version that has been deleted, so there is no need to copy the link to the new version.
                if (newKey == long.MaxValue)
                {
                    continue;
                }

                // The key can still be absent from the destination collection, and in that case
                // this leaf's links are dropped without a log entry.
                ILeafObject destLeaf = destLeaves.GetLeaf(newKey);

                if (destLeaf == null)
                {
                    continue;
                }

                sourceLeaf.CopyLinksTo(destLeaf, CopyLinkInfos, logger);
            }
        }

        /// <summary>
        /// Extension hook with an empty body. ConsolidateMetaData calls it for each source, so a
        /// derived class has to override it for any metadata to be copied.
        /// </summary>
        public virtual void CloneMetaData(ISubmission sourceSubmission, ISubmission destSubmission, IConfigurationSettings configurationSettings)
        {
            // Does nothing in general cases.
        }

        public virtual void CloneAdditionals(ISubmission sourceSubmission, ISubmission destSubmission, IConfigurationSettings configurationSettings)
        {
            // Does nothing in general cases.
        }

        /// <summary>
        /// IncludeModule1 is checked for every source, so when it is false no source is passed on.
        /// An empty array does nothing.
        /// </summary>
        public virtual void ConsolidateMetaData(ISubmission[] sourceSubmissions, ISubmission destSubmission)
        {
            foreach (ISubmission sourceSubmission in sourceSubmissions)
            {
                // Check the module 1 option
                if (ConfigurationSettings.IncludeModule1)
                {
                    CloneMetaData(sourceSubmission, destSubmission, ConfigurationSettings);
                }
            }
        }

        /// <summary>
        /// Returns an empty array when the submission, its handle or its leaves are null or empty,
        /// so callers can loop over the result without checks.
        /// </summary>
        protected virtual ILeaf[] GetRegionalCloneLeaves(ISubmission submission)
        {
            ArrayList leaves = new ArrayList();

            if (submission != null && submission.Handle != null && submission.Handle.Leaves != null && submission.Handle.Leaves.Count > 0)
            {
                // Retreive all the leaves from submission and created regional submissions.
                ILeafObject[] regLeaves = submission.Handle.Leaves.Cast<ILeafObject>().ToArray();
                // Only instances of the concrete LeafObject type are wrapped. Other ILeafObject
                // implementations in the collection are dropped.
                var xmlLeaves = regLeaves.OfType<LeafObject>();

                foreach (ILeafObject regLeaf in xmlLeaves)
                {
                    // InitializeData binds the fresh wrapper to both the clone submission and the
                    // underlying leaf.
                    ILeaf leaf = CloneLeafObject();
                    leaf.InitializeData(submission, regLeaf);
                    leaves.Add(leaf);
                }
            }

            return leaves.Cast<ILeaf>().ToArray();
        }

        /// <summary>
        /// For each ich node extension that has leaves, finds its nearest ordinary ancestor folder.
        /// Everything under that root is flattened in display order and renumbered 1, 2, 3 and so
        /// on.
        /// </summary>
        protected virtual void RebuildSortOrderForNodeExtensions(ISubmission submission)
        {
            #region Keep the sort order of node extension nodes in cloned submissions
            // When the NodeExtension setting is on, sort orders are left untouched.
            if (ConfigurationSettings.NodeExtension) return;

            ArrayList affectedRootFolders = new ArrayList();

            foreach (IFolderObject FO in submission.Handle.NodeExtensions)
            {
                if (FO.Module != Modules.ich) continue;
                if (FO.Leaves.Count == 0) continue;

                // Null means the chain of node-extension parents never reached an ordinary folder.
                // The ID list makes a root that holds several node extensions renumber only once.
                IFolderObject rootFolder = GetNodeExtensionRootParentFolder(FO);
                // Check whether the root parent has alredy been process once
                if (rootFolder == null || affectedRootFolders.Contains(rootFolder.ID)) continue;

                LeafObjectCollection sortedLeaves = GetSortedLeaves(rootFolder);

                ReassignLeavesSortOrder(sortedLeaves);
                affectedRootFolders.Add(rootFolder.ID);
            }
            #endregion
        }

        /// <summary>
        /// Overwrites each leaf's SortOrder with its 1-based position, so orders 1, 3, 3.5 become
        /// 1, 2, 3. A null or empty collection does nothing.
        /// </summary>
        private void ReassignLeavesSortOrder(LeafObjectCollection leaves)
        {
            if (leaves == null || leaves.Count == 0) return;
            for (int i = 0; i < leaves.Count; i++)
            {
                ILeafObject leaf = (ILeafObject)leaves[i];
                leaf.SortOrder = (i + 1);
            }
        }

        /// <summary>
        /// Builds the display order under root. Direct leaf nodes and node-extension subfolders
        /// that have a NodeGroup share one SortedList keyed by sort order, and each folder is then
        /// replaced in place by its own recursively sorted leaves. Subfolders of other types are
        /// ignored.
        /// </summary>
        private LeafObjectCollection GetSortedLeaves(IFolderObject root)
        {
            LeafObjectCollection leaves = new LeafObjectCollection();

            if (root == null) return leaves;

            // The non-generic SortedList orders the boxed double keys numerically and throws on a
            // duplicate key, which is why clashes are handled below.
            SortedList sortedList = new SortedList();
            foreach (ILeafObject leaf in root.GetLeafNodes(true))
            {
                double sortOrder = leaf.SortOrder;
                if (sortedList.ContainsKey(sortOrder))
                {
                    // A clashing key moves after the current maximum. With existing keys 1, 2 and
                    // 5, a leaf also at 1 gets key 6, so it goes to the end rather than next to
                    // its peer.
                    double maxSortOrder = sortedList.GetKeyList().Cast<double>().Max(t => t);
                    sortOrder = maxSortOrder + 1;
                }
                sortedList.Add(sortOrder, leaf);
            }

            foreach (IFolderObject folder in root.SubFolders)
            {
                if (folder.FolderType != FolderType.NodeExtension) continue;
                INodeGroup ng = folder.NodeGroup;
                if (ng == null)
                {
                    continue;
                }

                double sortOrder = ng.SortOrder;
                if (sortedList.ContainsKey(sortOrder))
                {
                    // Leaves are added before folders, so a node group at 2 beside leaves at 1 and
                    // 2 gets key 3 and follows both leaves.
                    double maxSortOrder = sortedList.GetKeyList().Cast<double>().Max(t => t);
                    sortOrder = maxSortOrder + 1;
                }

                sortedList.Add(sortOrder, folder);
            }

            // Values come out in ascending key order, so leaves and expanded folder contents
            // interleave by sort order.
            foreach (object item in sortedList.Values)
            {
                if (item is ILeafObject)
                    leaves.Add(item as ILeafObject);
                else
                    leaves.AddRange(GetSortedLeaves(item as IFolderObject) as LeafObjectCollection);
            }

            return leaves;
        }

        /// <summary>
        /// Walks up through consecutive node-extension parents and returns the first ancestor of
        /// another type. Returns null if the input is not a node extension or no such ancestor
        /// exists.
        /// </summary>
        private IFolderObject GetNodeExtensionRootParentFolder(IFolderObject ne)
        {
            if (ne == null || ne.FolderType != FolderType.NodeExtension) return null;
            IFolderObject folder = ne.ParentFolder;
            while (folder != null && folder.FolderType == FolderType.NodeExtension)
            {
                folder = folder.ParentFolder;
            }
            return folder;
        }

        /// <summary>
        /// Copy all leaves into destination submisison from rendition list.
        /// </summary>
        /// <param name="sourceSubmission"></param>
        /// <param name="destSubmission"></param>
        public virtual void CloneLeaves(ISubmission sourceSubmission, ISubmission destSubmission)
        {
            // Intiate the collection
            ReferenceInvalids = new Hashtable();
            // ConsolidatedLeafs is reset here but overwritten at the end by the local table. That
            // table stays null unless ConsolidateTo creates it.
            ConsolidatedLeafs = new Hashtable();

            // Check for consolidate mode
            bool consolidate = ConfigurationSettings.IsNeedToConsolidateSequences;
            Hashtable consolidatedLeafs = null;

            #region Rebuild sort order for Node Folders and correct sort order
            // Renumbering runs on the source before any leaf is wrapped or copied.
            RebuildSortOrderForNodeExtensions(sourceSubmission);
            #endregion

            // Offset of the target sort order. Should be updated when copying any node.
            Dictionary<long, double> offsetSortOrderDic = new Dictionary<long, double>();

            ILeaf[] cloneLeaves = GetRegionalCloneLeaves(sourceSubmission);

            foreach (ILeaf cloneLeaf in cloneLeaves)
            {
                try
                {
                    // The wrapper decides eligibility itself. Ineligible leaves are neither copied
                    // nor recorded.
                    if (cloneLeaf.IsEligibleToClone())
                    {
                        // Skip the exclusive leaves
                        if (ConfigurationSettings.ExclusiveLeaves.Contains(cloneLeaf.Handle.ID))
                        {
                            continue;
                        }

                        if (consolidate)
                        {
                            // One leaf can yield several source/target pairs. The table and the
                            // sort-order offsets go by ref, so each later leaf receives whatever
                            // the earlier calls left in them.
                            Hashtable consolidatedLeaves = cloneLeaf.ConsolidateTo(destSubmission, ref consolidatedLeafs, ref offsetSortOrderDic);

                            if (consolidatedLeaves != null)
                            {
                                foreach (DictionaryEntry de in consolidatedLeaves)
                                {
                                    ILeaf source = de.Key as ILeaf;
                                    ILeaf target = de.Value as ILeaf;

                                    if (target != null)
                                    {
                                        // Add leafs into link copier
                                        CopyLinkInfos.AddLeaf(source.Handle, target.Handle);

                                        if (target.ReferenceValid)
                                        {
                                            // Hashtable.Add throws on a key that is already
                                            // present. The catch below logs that as a failed clone
                                            // of this leaf.
                                            ReferenceInvalids.Add(source, target);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Clone the leaf
                            ILeaf destLeaf = cloneLeaf.CopyTo(destSubmission, ref offsetSortOrderDic);

                            // A null result means nothing was copied, so no link or reference pair
                            // is recorded.
                            if (destLeaf != null)
                            {
                                // Add leafs into link copier
                                CopyLinkInfos.AddLeaf(cloneLeaf.Handle, destLeaf.Handle);

                                if (destLeaf.ReferenceValid)
                                {
                                    ReferenceInvalids.Add(cloneLeaf, destLeaf);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one leaf is logged against that leaf with its name, and the
                    // loop carries on with the next leaf.
                    this.ConfigurationSettings.Logger.CloneError(cloneLeaf.Handle, ex, "Error.Clone.Leaf.Failed.1", new object[] { cloneLeaf.Handle.Name });
                }
            }

            ConsolidatedLeafs = consolidatedLeafs;
            // Add submisisons into link copier
            CopyLinkInfos.AddSubmission(sourceSubmission.Handle, destSubmission.Handle);
        }

        /// <summary>
        /// Consolidate the incoming submission into one base submission.
        /// </summary>
        public virtual void ConsolidateLeaves(ISubmission sourceSubmission, ISubmission destSubmission, ICopyLinkInfos copyLinkInfos, ref Dictionary<long, double> offsetSortOrderDic)
        {
            // Picks up the table left by CloneLeaves or by the previous ConsolidateLeaves call, so
            // several sources merge into the same state.
            Hashtable consolidatedLeafs = ConsolidatedLeafs;

            #region Rebuild sort order for Node Folders and correct sort order
            RebuildSortOrderForNodeExtensions(sourceSubmission);
            #endregion

            // The caller's dictionary is replaced, not reused. Offsets start empty for each
            // source, and the caller receives this new dictionary on return.
            offsetSortOrderDic = new Dictionary<long, double>();

            // Get all the leafs from the current submission	
            ILeaf[] cloneLeaves = GetRegionalCloneLeaves(sourceSubmission);

            // Copy one leaf at a time.
            foreach (ILeaf newLeaf in cloneLeaves)
            {
                try
                {
                    // Check for eligible to clone or not.
                    if (newLeaf.IsEligibleToClone())
                    {
                        // Skip the exclusive leaves
                        if (ConfigurationSettings.ExclusiveLeaves.Contains(newLeaf.Handle.ID))
                        {
                            continue;
                        }

                        // Unlike CloneLeaves, this consolidates every leaf regardless of
                        // IsNeedToConsolidateSequences.
                        Hashtable oldLeaves = newLeaf.ConsolidateTo(destSubmission, ref consolidatedLeafs, ref offsetSortOrderDic);

                        if (oldLeaves != null)
                        {
                            foreach (DictionaryEntry de in oldLeaves)
                            {
                                ILeaf oldLeaf = de.Key as ILeaf;
                                ILeaf oldTarget = de.Value as ILeaf;

                                if (oldTarget != null)
                                {
                                    // Pairs go into the copyLinkInfos argument, not the
                                    // CopyLinkInfos property, so the caller decides which link
                                    // copier collects them.
                                    copyLinkInfos.AddLeaf(oldLeaf.Handle, oldTarget.Handle);

                                    if (oldTarget.ReferenceValid)
                                    {
                                        ReferenceInvalids.Add(oldLeaf, oldTarget);
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    this.ConfigurationSettings.Logger.CloneError(newLeaf.Handle, ex, "Error.Clone.Leaf.Failed.1", new object[] { newLeaf.Handle.Name });
                }
            }

            ConsolidatedLeafs = consolidatedLeafs;
            copyLinkInfos.AddSubmission(sourceSubmission.Handle, destSubmission.Handle);
        }

        /// <summary>
        /// This only replays ReferenceInvalids, so it must run after the cloning calls. It does
        /// nothing when that table is null or empty.
        /// </summary>
        public virtual void CorrectReferenceLeaves()
        {
            // Need to update newly modified reference invalid leaf objects.
            // If not, further updates of the clone objects will replace the reference and lose the clone information.

            if (ReferenceInvalids == null || ReferenceInvalids.Count == 0) return;

            foreach (DictionaryEntry de in ReferenceInvalids)
            {
                ILeaf invalidLeaf = de.Key as ILeaf;
                ILeaf oldLeaf = de.Value as ILeaf;
                if (invalidLeaf == null || oldLeaf == null) continue;
                // Each key receives its value as reference, and the value is then saved. Entries
                // whose key or value is not an ILeaf are skipped.
                invalidLeaf.SetReference(oldLeaf);
                oldLeaf.Save();
            }
        }

        /// <summary>
        /// Creates the submission.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="coreSubmission">The core submission.</param>
        /// <returns></returns>
        public virtual ISubmission CreateSubmission(IApplication application, Common.Core.Interface.ISubmission coreSubmission)
        {
            // Returns null without calling the factory when either argument is null.
            if (application == null || coreSubmission == null)
            {
                return null;
            }

            ISubmission submission = CreateSubmissionFunc(application, coreSubmission);

            return submission;
        }

        /// <summary>
        /// Get Submissions for consolidate based on the input string passed
        /// </summary>
        /// <param name="previousSubmissions"></param>
        /// <param name="sourceSequenceNumber">source sequence number</param>
        /// <returns></returns>
        protected virtual ISubmission[] GetSubmisisonsForConsolidate(ISubmission[] previousSubmissions, int sourceSequenceNumber, bool orderByDescending = false)
        {
            // Starts from all previous submissions. This is also the fallback when parsing fails.
            ISubmission[] submisisons = previousSubmissions;
            string[] seqNumbers;
            try
            {
                // The option is a semicolon-separated list of sequence numbers. A null option or a
                // null Job throws, and the catch handles it.
                seqNumbers = ConfigurationSettings.Job.Options.SourceSequenceNumbersAsString.Split(';');
                if (seqNumbers.Length == 0)
                {
                    Log.Error("The SourceSequenceNumbersAsString was not found or does not contain any values.");
                }

                // A single entry means no filtering. With two or more entries, "0002;0005"
                // converts to 2 and 5, and only submissions with those sequence numbers are kept.
                if (seqNumbers.Length > 1)
                {
                    // 3.0 Filter only needed submissions from previous submissions to process.
                    // If only one submission needs to be processed ignore the filter logic as it will be simillar to isNeedconsolidate logic
                    // Convert to an int array of sequence for filter
                    int[] seqNumbersAsInt = Array.ConvertAll(seqNumbers, sn => Convert.ToInt32(sn));
                    submisisons = previousSubmissions
                                    // Filter submisison sequences found in the available seqNumbers array.
                                    .Where(s => seqNumbersAsInt.Contains(s.Sequence.ToInt32())).ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any conversion error restores the unfiltered list and is only logged. For
                // example, "2;5;" has an empty last entry that fails to convert.
                Log.Error("GetSubmisisonsForConsolidate throws an exception: ", ex);
                submisisons = previousSubmissions;
            }

            // Ordering applies on every path and is ascending by default, so sequences 3, 1, 2
            // come back as 1, 2, 3.
            if (orderByDescending)
            {
                submisisons = submisisons.OrderByDescending(s => s.Sequence.ToInt32()).ToArray();
            }
            else
            {
                submisisons = submisisons.OrderBy(s => s.Sequence.ToInt32()).ToArray();
            }

            return submisisons;
        }

        /// <summary>
        /// Clears the injected factories, the cached service helper and ReferenceInvalids.
        /// CopyLinkInfos, ConfigurationSettings and ConsolidatedLeafs keep their values.
        /// </summary>
        public virtual void Dispose()
        {
            this.CloneLeafObject = null;
            this.CreateApplicationFunc = null;
            this.CreateSubmissionFunc = null;
            this.CreateNodeGroup = null;
            this._serviceHelper = null;
            this.GetServiceHelper = null;
            this.ReferenceInvalids = null;
        }

        #region Private Members

        /// <summary>
        /// Static log4net logger used for the sequence-filter errors.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(Clone));

        #endregion
    }
}
