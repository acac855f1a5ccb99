/*
 * Clones an ELNEREN entry from one submission into the matching folder of a target submission. An
 * entry is a study leaf plus a common ELNEREN record that holds categories and a node group of
 * document leaves. CopyTo and CopyToNodeExtension handle a single entry. ConsolidateTo and
 * ConsolidateToNodeExtension first walk the entry's lifecycle chain through ModifiedLeaf, merging
 * appended categories and recording visited leaves in a table shared between calls. Every path
 * resolves the target folder through the leaf and then asks CanCloneToTarget, which under
 * incremental cloning may delete an existing target ELNEREN. CreateElneren then builds a new leaf,
 * record and doc contents, or ConvertToNodeExtension builds a node group of reference leaves, with
 * a per-folder offset cached in offsetSortOrderDic shifting sort orders past the folder's current
 * maximum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using Unity;
using IElneren = VELTATIA.TRS.eCTD.Core.Interface.Clone.IElneren;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Clone.ILeaf;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Clone.IApplication;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;

namespace VELTATIA.TRS.eCTD.Core.Base.Clone
{
    /// <summary>
    /// Clone Prototype of ELNEREN
    /// </summary>
    public class Elneren : IElneren
    {
        #region Property

        /// <summary>
        /// Set by the constructor from the source submission's Settings. It is read for
        /// IncrementalClone, FileExistAction, PreserveLeafID, SourceSequence, TargetDocumentType,
        /// the logger and the user.
        /// </summary>
        public IConfigurationSettings ConfigurationSettings { get; set; }

        /// <summary>
        /// Backing cache for ServiceHelper. It stays null until the getter first runs with a
        /// factory present.
        /// </summary>
        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Lazily calls GetServiceHelper once and reuses the result. If no factory was injected, it
        /// returns null, and the Replace audit in CanCloneToTarget would then fail.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Factory filled by Unity because of [Dependency]. It is used only in CreateElneren to
        /// resolve the ELNEREN template used when cloning categories.
        /// </summary>
        [Dependency]
        public Func<IObjectGenerator> ObjectGeneratorService { get; set; }

        /// <summary>
        /// Invoked wherever a common ELNEREN is needed: to build the target record in
        /// CreateElneren, to load one from a leaf in CreateElneren(ILeaf), and to look up an
        /// existing target in CanCloneToTarget.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren> CreateCommonElneren { get; set; }

        /// <summary>
        /// Supplies the ILeaf wrapper that CreateElneren initializes around the new leaf object and
        /// returns inside the new Elneren.
        /// </summary>
        [Dependency]
        public Func<ILeaf> CloneLeafObject { get; set; }

        /// <summary>
        /// Supplies the NodeExtension that ConvertToNodeExtension binds to the target submission to
        /// create the node group.
        /// </summary>
        [Dependency]
        public Func<NodeExtension> NodeExtensionObject { get; set; }

        [Dependency]
        public Func<IElneren> AgentElnerenObject { get; set; }

        /// <summary>
        /// Read only for its TemplateNodeId, which selects the ELNEREN template in CreateElneren.
        /// </summary>
        [Dependency]
        public Func<IElnerenCategory> ElnerenCategoryObject { get; set; }

        /// <summary>
        /// Used by SetOldLeafId to create a Property when the new leaf has none.
        /// </summary>
        [Dependency]
        public Func<Common.Core.Logic.Property> GetPropertyCommon { get; set; }
        #endregion Property

        #region Data Member
        /// <summary>
        /// Source submission, derived from the leaf. FindLeaf reads its Application to load other
        /// sequences.
        /// </summary>
        protected ISubmission _submission = null;
        /// <summary>
        /// The common ELNEREN record being cloned. MergeAppendElnerenMetaData adds categories to
        /// it, and DocContents reads its node group.
        /// </summary>
        protected VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren _elneren = null;
        protected ILeaf _leaf = null;
        #endregion Data Member

        #region .ctor

        /// <summary>
        /// Leaf must be non-null and belong to a submission. Its Submission and that submission's
        /// Settings are cast to the clone interfaces, so the settings come from the source side,
        /// not the target.
        /// </summary>
        public Elneren(ILeaf leaf, VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren elneren)
        {
            _leaf = leaf;
            _submission = _leaf.Submission as ISubmission;
            _elneren = elneren;
            ConfigurationSettings = _submission.Settings as IConfigurationSettings;
        }

        #endregion .ctor

        #region IElneren Members

        /// <summary>
        /// Exposes the wrapped common record. CopyTo compares its submission's region with the
        /// target's.
        /// </summary>
        public virtual VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren Handle
        {
            get { return _elneren; }
        }

        /// <summary>
        /// Clones this ELNEREN into the target submission's matching folder. Returns null when there is
        /// no folder, the folder cannot hold leaves, the entry is a Delete during an incremental
        /// clone from a source sequence, or CanCloneToTarget refuses it (Skip, or Replace of a
        /// non-standalone target).
        /// </summary>
        public virtual IElneren CopyTo(ISubmission submission, bool incrementalClone, ISequenceNumber sourceSequenceNumber, ref Dictionary<long, double> offsetSortOrderDic)
        {
            // The leaf decides its own target folder. The offset dictionary is passed along, and
            // the same dictionary is reused below for the offset.
            IFolderObject targetFolderObj = GetFolder(submission, ref offsetSortOrderDic);
            if (targetFolderObj == null)
                return null;

            if (!targetFolderObj.CanHaveLeaf)
                return null;

            // With an incremental clone from a source sequence, a Delete has nothing to carry
            // over, so no clone is made and null is returned.
            if (incrementalClone && sourceSequenceNumber != null && Leaf.Handle.Operation == Operation.Delete)
            {
                return null;
            }

            // This runs before CanCloneToTarget, so the duplicate check in IsFileNameExists
            // compares the possibly rewritten href. The source leaf is changed even when the clone
            // is later refused.
            UpdateReferenceLeafHref(submission, targetFolderObj, Leaf.Handle);

            if (CanCloneToTarget(this, targetFolderObj, submission))
            {
                Operation op;
                // From a source sequence the clone starts as New rather than repeating the
                // source's operation. Without a source sequence, the operation (for example
                // Replace) is copied.
                if (incrementalClone && sourceSequenceNumber != null)
                {
                    op = Operation.New;
                }
                else
                {
                    op = Leaf.Handle.Operation;
                }
                // The offset is added in place to the source leaf's SortOrder. CreateElneren then
                // copies it, so the cloned entry sorts after what the folder held before. If the
                // folder's maximum was 12 and the source order is 3, the clone gets 15.
                if (ConfigurationSettings.IncrementalClone || (Handle.Submission.Region != submission.Handle.Region && Handle.Submission.RegionVersion != submission.Handle.RegionVersion))
                {
                    // The offset is applied only when the settings say incremental, or when both
                    // region and region version differ. A plain clone within one region keeps the
                    // source sort order unchanged.
                    Leaf.Handle.SortOrder += CalculateOffsetSortOrder(targetFolderObj, ref offsetSortOrderDic);
                }
                IElneren clonedElneren = CreateElneren(submission, targetFolderObj, op);
                return clonedElneren;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Walks the lifecycle chain of this ELNEREN through ModifiedLeaf and emits one New ELNEREN per
        /// surviving head. It returns a map from source ELNEREN to cloned ELNEREN, or null when nothing new
        /// is produced. consolidatedLeafs is shared across calls so that a leaf visited through
        /// another chain is not cloned twice.
        /// </summary>
        public virtual Hashtable ConsolidateTo(ISubmission submission, ref Hashtable consolidatedLeafs, ref Dictionary<long, double> offsetSortOrderDic)
        {
            // Same folder gate as CopyTo. Returning null here leaves consolidatedLeafs untouched.
            IFolderObject targetFolderObj = GetFolder(submission, ref offsetSortOrderDic);
            if (targetFolderObj == null)
                return null;

            if (!targetFolderObj.CanHaveLeaf)
                return null;

            if (consolidatedLeafs == null)
            {
                consolidatedLeafs = new Hashtable();
            }
            IElneren currentElneren = this;
            ILeafObject currentLeaf = currentElneren.Leaf.Handle;
            // origins gets at most one entry, this ELNEREN, and only when it is not a Delete.
            // mappings collects appended-to leaves whose table entry must later point at the
            // clone.
            ArrayList origins = new ArrayList();
            ArrayList mappings = new ArrayList();
            // A Delete head is not cloned. The chain below it is still walked, so its leaves are
            // recorded and other chains will skip them.
            if (Leaf.Handle.Operation != Operation.Delete)
            {
                // The leaf was already reached through another chain. Its doc contents are merged
                // into the ELNEREN recorded for it, when one exists, rather than being cloned again.
                if (consolidatedLeafs.ContainsKey(currentLeaf))
                {
                    var value = consolidatedLeafs[currentLeaf];
                    if (value != null)
                    {
                        ConsolidateDocContents(submission, value as IElneren);
                    }
                    return null;
                }
                consolidatedLeafs.Add(currentLeaf, currentElneren);
                origins.Add(currentElneren);
            }
            // op always holds the operation of the leaf that modified currentLeaf, so each step's
            // case decides how the older leaf is treated. Example: heads 3 Append, then 2 Replace,
            // then 1 New. Leaf 2 is met with op Append, so its categories are merged and it is
            // added to mappings. Leaf 1 is met with op Replace and is only recorded. op becomes
            // New, and the loop ends once leaf 1's ModifiedLeaf is null.
            Operation op = currentElneren.Leaf.Handle.Operation;
            currentLeaf = currentElneren.Leaf.Handle.ModifiedLeaf;
            while (currentLeaf != null)
            {
                // FindLeaf reloads the leaf from its own sequence and replaces currentLeaf with
                // that handle. If no leaf with that ID is found, it returns null and
                // CreateElneren(ILeaf) throws ArgumentNullException.
                ILeaf nextLeaf = FindLeaf(ref currentLeaf);
                currentElneren = CreateElneren(nextLeaf);
                // Append is excluded here because the Append case below must see whether the leaf
                // is new before adding it.
                if (op != Operation.Append && !consolidatedLeafs.ContainsKey(currentLeaf))
                {
                    consolidatedLeafs.Add(currentLeaf, currentElneren);
                }
                switch (op)
                {
                    case Operation.New:
                        currentLeaf = null;
                        break;
                    case Operation.Replace:
                        op = currentLeaf.Operation;
                        currentLeaf = currentLeaf.ModifiedLeaf;
                        break;
                    // An appended-to leaf is merged into this ELNEREN's categories only the first time
                    // it is met. It is remembered in mappings so that it can later point at the
                    // new clone. If it was seen before, the walk stops, so a shared base is merged
                    // only once.
                    case Operation.Append:
                        if (!consolidatedLeafs.ContainsKey(currentLeaf))
                        {
                            consolidatedLeafs.Add(currentLeaf, currentElneren);
                            mappings.Add(currentLeaf);
                            MergeAppendElnerenMetaData(currentElneren);
                            op = currentLeaf.Operation;
                            currentLeaf = currentLeaf.ModifiedLeaf;
                        }
                        else
                        {
                            currentLeaf = null;
                        }
                        break;
                    // A Delete in the chain is passed through. The walk continues with the deleted
                    // leaf's own operation and predecessor.
                    case Operation.Delete:
                        op = currentLeaf.Operation;
                        currentLeaf = currentLeaf.ModifiedLeaf;

                        break;
                    // Any other operation ends the walk.
                    default:
                        currentLeaf = null;
                        break;
                }
            }

            // Keys are source Elneren wrappers and values are their New clones. The table is
            // empty, not null, when origins is empty or every clone is refused.
            Hashtable newElnerenMappings = new Hashtable();
            foreach (IElneren elnerenInfo in origins)
            {
                // As in CopyTo, the href fix-up precedes the clone decision so the duplicate check
                // sees the final href.
                UpdateReferenceLeafHref(submission, targetFolderObj, elnerenInfo.Leaf.Handle);
                if (CanCloneToTarget(elnerenInfo, targetFolderObj, submission))
                {
                    elnerenInfo.Leaf.Handle.SortOrder += CalculateOffsetSortOrder(targetFolderObj, ref offsetSortOrderDic);
                    // The shifted SortOrder is passed explicitly, and CreateElneren also copies it
                    // onto the new leaf.
                    IElneren newElneren = elnerenInfo.CreateElneren(submission, targetFolderObj, Operation.New, elnerenInfo.Leaf.Handle.SortOrder);
                    newElnerenMappings[elnerenInfo] = newElneren;
                    foreach(var map in mappings)
                    {
                        // Every appended-to leaf from the walk now maps to the new clone. A later
                        // ConsolidateTo meeting one of them as its head merges its doc contents
                        // into this clone through ConsolidateDocContents.
                        consolidatedLeafs[map] = newElneren;
                    }
                }
            }
            return newElnerenMappings;
        }

        /// <summary>
        /// Same gating as CopyTo, but the ELNEREN is turned into a node extension in the target folder
        /// instead of a leaf. The incremental settings come from ConfigurationSettings rather than
        /// from parameters.
        /// </summary>
        public virtual bool CopyToNodeExtenstion(ISubmission submission, ref Dictionary<long, double> offsetSortOrderDic)
        {
            // Unlike CopyTo, the Delete gate below reads SourceSequence from the settings. The
            // offset is always added, with no region test.
            IFolderObject targetFolderObj = GetFolder(submission, ref offsetSortOrderDic);

            if (targetFolderObj == null)
                return false;

            if (!targetFolderObj.CanHaveLeaf)
                return false;

            if (ConfigurationSettings.IncrementalClone && 
                ConfigurationSettings.SourceSequence != null && 
                Leaf.Handle.Operation == Operation.Delete)
            {
                return false;
            }

            if (CanCloneToTarget(this, targetFolderObj, submission))
            {
                Leaf.Handle.SortOrder += CalculateOffsetSortOrder(targetFolderObj, ref offsetSortOrderDic);
                return ConvertToNodeExtension(submission, targetFolderObj);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors ConsolidateTo, but each surviving origin becomes a node extension. No mappings
        /// are kept, and no href fix-up is done. An already consolidated head returns false without
        /// merging doc contents. Otherwise the method returns true once the walk ends, whether or
        /// not CanCloneToTarget allowed any conversion.
        /// </summary>
        public virtual bool ConsolidateToNodeExtension(ISubmission submission, ref Hashtable consolidatedLeafs, ref Dictionary<long, double> offsetSortOrderDic)
        {
            IFolderObject targetFolderObj = GetFolder(submission, ref offsetSortOrderDic);
            if (targetFolderObj == null)
                return false;

            if (!targetFolderObj.CanHaveLeaf)
                return false;

            if (consolidatedLeafs == null)
            {
                consolidatedLeafs = new Hashtable();
            }
            IElneren currentElneren = this;
            ILeafObject currentLeaf = currentElneren.Leaf.Handle;
            ArrayList origins = new ArrayList();
            // As in ConsolidateTo, a Delete head is only walked, so its chain is recorded but
            // nothing is converted.
            if (Leaf.Handle.Operation != Operation.Delete)
            {
                if (consolidatedLeafs.ContainsKey(currentLeaf))
                {
                    return false;
                }
                consolidatedLeafs.Add(currentLeaf, currentElneren);
                origins.Add(currentElneren);
            }
            // op carries the modifying leaf's operation through the walk, with the same case rules
            // as ConsolidateTo.
            Operation op = currentElneren.Leaf.Handle.Operation;
            currentLeaf = currentElneren.Leaf.Handle.ModifiedLeaf;
            while (currentLeaf != null)
            {
                ILeaf nextLeaf = FindLeaf(ref currentLeaf);
                currentElneren = CreateElneren(nextLeaf);
                if (op != Operation.Append && !consolidatedLeafs.ContainsKey(currentLeaf))
                {
                    consolidatedLeafs.Add(currentLeaf, currentElneren);
                }
                switch (op)
                {
                    case Operation.New:
                        currentLeaf = null;
                        break;
                    case Operation.Replace:
                        op = currentLeaf.Operation;
                        currentLeaf = currentLeaf.ModifiedLeaf;
                        break;
                    case Operation.Append:
                        if (!consolidatedLeafs.ContainsKey(currentLeaf))
                        {
                            consolidatedLeafs.Add(currentLeaf, currentElneren);
                            MergeAppendElnerenMetaData(currentElneren);
                            op = currentLeaf.Operation;
                            currentLeaf = currentLeaf.ModifiedLeaf;
                        }
                        else
                        {
                            currentLeaf = null;
                        }
                        break;
                    case Operation.Delete:
                        op = currentLeaf.Operation;
                        currentLeaf = currentLeaf.ModifiedLeaf;

                        break;
                    default:
                        currentLeaf = null;
                        break;
                }
            }

            // At most one origin, this ELNEREN, is converted here, with the folder offset added to
            // its sort order first.
            foreach (IElneren elnerenInfo in origins)
            {
                if (CanCloneToTarget(elnerenInfo, targetFolderObj, submission))
                {
                    elnerenInfo.Leaf.Handle.SortOrder += CalculateOffsetSortOrder(targetFolderObj, ref offsetSortOrderDic);
                    elnerenInfo.ConvertToNodeExtension(submission, targetFolderObj);
                }
            }
            return true;
        }
        #endregion IElneren Members

        #region Helper

        /// <summary>
        /// To merge the metadata of elneren file in sources down the consolidation path.
        /// </summary>
        /// <param name="source"></param>
        private void MergeAppendElnerenMetaData(IElneren source)
        {
            // A null source is ignored.
            if (source == null)
            {
                return;
            }
            VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren elneren = source.Handle;
            // Categories are merged into this ELNEREN's own record, not into the source. A pair
            // with the same name and value is skipped, so repeated merges add nothing twice.
            foreach (ElnerenCategory value in elneren.ElnerenCategories)
            {
                if (!(_elneren.ElnerenCategories as ElnerenCategoryCollection).Contains(value.Name, value.Value))
                {
                    (_elneren.ElnerenCategories as ElnerenCategoryCollection).Add(value);
                }
            }
        }

        /// <summary>
        /// Only reference leaves are touched. IsReferenceFromSameFolder may already have turned the
        /// leaf into a plain leaf in the target folder, and in that case nothing more is done.
        /// </summary>
        private void UpdateReferenceLeafHref(ISubmission submission, IFolderObject folder, ILeafObject leafObject)
        {
            if (leafObject.LeafType == LeafType.Reference)
            {
                if (!IsReferenceFromSameFolder(submission, folder, leafObject))
                {
                    string leafPath = leafObject.HRef;
                    // Only an href with exactly one leading "../" is rewritten. For example,
                    // "../m5/x.pdf" becomes "m5/x.pdf". If the applications differ, it becomes
                    // "../../OtherApp/m5/x.pdf", where OtherApp is the source application's name.
                    // An href starting with "../../" is left alone.
                    if (leafPath.IndexOf("../") == 0)
                    {
                        leafPath = leafPath.Substring(3);
                        if (leafPath.IndexOf("../") < 0)
                        {
                            if (submission.Application.Name != leafObject.Submission.Application.Name)  //if not in the same application
                            {
                                string appName = leafObject.Submission.Application.Name;
                                const string ReferenceLeafPath = "{0}/{1}/{2}";
                                leafObject.HRef = string.Format(ReferenceLeafPath, "../..", appName, leafPath);
                            }

                            // Within one application the href is kept, and only the rendition key
                            // is taken from the referenced leaf.
                            leafObject.DmsRenditionKey = leafObject.ReferenceLeaf.DmsRenditionKey;
                        }
                    }
                }
            }
        }

        private ILeaf FindLeaf(ref ILeafObject leafObject)
        {
            IApplication application = _submission.Application as IApplication;
            // The source sequence number is formatted to four digits, for example 7 gives "0007",
            // to look up that submission in this ELNEREN's application.
            SequenceNumber sn = new SequenceNumber(leafObject.Submission.SequenceNumber.ToString("0000"));
            ISubmission submission = application.GetSubmission(sn);
            long leafId = leafObject.ID;
            foreach (ILeaf leaf in submission.Leaves)
            {
                if ((leaf.Handle as IIdObject).ID == leafId)
                {
                    // The by-ref argument is swapped for the loaded handle, so the caller
                    // continues the chain walk on the object from that submission.
                    leafObject = leaf.Handle;
                    return leaf;
                }
            }
            return null;
        }

        private bool IsReferenceFromSameFolder(ISubmission submission, IFolderObject folder, ILeafObject leaf)
        {
            // Any null argument or a non-reference leaf means there is no same-folder reference,
            // and nothing is changed.
            if (submission == null || folder == null || leaf == null)
            {
                return false;
            }

            if (leaf.LeafType != LeafType.Reference)
            {
                return false;
            }

            string hRef = leaf.HRef;
            ILeafObject referenceLeaf = leaf.ReferenceLeaf;

            // Only a relative href with a resolvable referenced leaf qualifies. The leaf is
            // converted only when it and its referenced leaf share a folder node key.
            if (hRef.IndexOf("../") == 0 && referenceLeaf != null) //this is a reference
            {
                if (leaf.FolderNodeKey == referenceLeaf.FolderNodeKey) //if the leaf node is in the same folder
                {
                    // The file name after the last '/' is placed under the target folder's
                    // LeafPath. For example, "../m1/a.pdf" with LeafPath "m2/b" gives
                    // "m2/b/a.pdf". The leaf then becomes a Default leaf with the referenced
                    // leaf's rendition and locator.
                    string leafName = hRef.Substring(hRef.LastIndexOf("/") + 1);
                    string with1 = folder.LeafPath + "/" + leafName;
                    leaf.HRef = with1;
                    leaf.LeafType = LeafType.Default;
                    leaf.DmsRenditionKey = referenceLeaf.DmsRenditionKey;
                    leaf.FileLocator = referenceLeaf.FileLocator;
                    leaf.ReferenceLeafNodeKey = 0; //clean ReferenceLeafNodeKey
                    return true;
                }
            }
            return false;
        }

        private IFolderObject GetFolder(ISubmission submission, ref Dictionary<long, double> offsetSortOrderDic)
        {
            // Folder resolution, and any use it makes of the offset dictionary, belongs to the
            // leaf.
            return Leaf.GetFolder(submission, ref offsetSortOrderDic);
        }


        /// <summary>
        /// The node name is the StudyID formatted to at most 64 characters. The group is placed
        /// with the source study leaf's sort order. The first subfolder of the new group's root
        /// folder receives the documents.
        /// </summary>
        public virtual bool ConvertToNodeExtension(ISubmission submission, IFolderObject folder)
        {
            string nodeTitle = _elneren.Title;
            string nodeName = new DmsDocumentHelper().FormatTitle(_elneren.StudyID, 64, false);

            NodeExtension nodeExtension = NodeExtensionObject();
            nodeExtension.Submission = submission;
            INodeGroup nodeGroup = nodeExtension.CreateNodeExtension(folder, true, nodeTitle, nodeName, null, Handle.StudyLeaf.SortOrder);
            // A failed group creation returns false before any document is processed.
            if (nodeGroup == null)
                return false;

            // This counter numbers only newly created reference leaves (0, 1, 2, ...). Moved
            // existing leaves do not advance it.
            int sortOrder = 0;
            IFolderObject bin = nodeGroup.RootFolder.SubFolders[0] as IFolderObject;

            foreach (DocContent doc in this.DocContents)
            {
                // Invalid doc contents, and doc contents whose leaf ID does not map to a leaf
                // object in the target submission (id 0), are skipped.
                if (!doc.Validate(submission))
                {
                    continue;
                }
                long refLeafId = submission.GetLeafObjectIdFromLeafId(doc.ReferenceLeafId);
                if (refLeafId == 0)
                {
                    continue;
                }

                ILeafObject leaf = folder.CreateLeafObject().GetLeafObject(refLeafId);

                // try to find reference leaf from submission folder
                ILeafObject existingLeaf = GetLeafFromFolder(folder, leaf.ID);
                // If the referenced leaf already sits in the target folder, it is moved into the
                // subfolder and saved rather than referenced twice.
                if (existingLeaf != null)
                {
                    // if leafnode property is changed, should update leafnode
                    existingLeaf.ParentFolder = bin;
                    (existingLeaf as IWCFObject<EctdLeafnode>).UpdateDb();
                    folder.RemoveLeaf(existingLeaf);
                    bin.InsertLeaf(existingLeaf);
                    continue;
                }

                // Otherwise a New reference leaf is created in the subfolder, copying name,
                // description, checksum and href. Its modified-file value is the source leaf's
                // LeafIdPath.
                leaf.ParentFolder = bin;

                ILeafObject refLeaf = leaf.CreateLeafObject();

                refLeaf.LeafType = LeafType.Reference;
                refLeaf.Name = leaf.Name;
                refLeaf.Description = leaf.Description;
                refLeaf.Operation = Operation.New;
                refLeaf.ParentFolder = bin;
                refLeaf.SortOrder = sortOrder++;
                refLeaf.Checksum = leaf.Checksum;
                refLeaf.LifeCycleOrigin = 0;
                refLeaf.ModifiedFile = leaf.LeafIdPath;
                refLeaf.HRef = leaf.HRef;
                // A reference to a reference points at the final target instead, so references
                // never chain.
                if (leaf.LeafType == LeafType.Reference)
                {
                    refLeaf.ReferenceLeafNodeKey = leaf.ReferenceLeafNodeKey;
                }
                else
                {
                    refLeaf.ReferenceLeafNodeKey = leaf.ID;
                }

                (refLeaf as IWCFObject<EctdLeafnode>).InsertDb();
            }
            return true;
        }

        private ILeafObject GetLeafFromFolder(IFolderObject folder, long leafId)
        {
            if (folder == null || leafId <= 0)
                return null;

            var leaf = folder.GetLeafNodes(true).OfType<ILeafObject>().FirstOrDefault(childLeaf => childLeaf.ID == leafId);

            return leaf;
        }

        #endregion Helper

        /// <summary>
        /// Create an instance of ELNEREN
        /// </summary>
        /// <param name="submission"></param>
        /// <param name="folder">Folder object of type IFolderObject.</param>
        /// <param name="operation">Operation with which the ELNEREN is cloned.</param>
        /// <param name="sortOrder">Set the sort order. Pass -1 to preserve the source ELNEREN's sort order. Otherwise it will be set to this value.</param>
        public virtual IElneren CreateElneren(ISubmission submission, IFolderObject folder, Operation operation, double sortOrder = -1)
        {
            // The common record is created in the target folder from _elneren. groupKey, the new
            // node group's key, is written to the leaf below. sid is not used afterwards.
            VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren toElneren = CreateCommonElneren();
            long groupKey = 0;
            long sid = 0;

            toElneren = toElneren.CreateElneren(folder, toElneren.ElnerenVersion, _elneren, out groupKey, out sid, sortOrder);

            // A fresh leaf object is created in the target folder and wrapped in a clone ILeaf.
            // The common record is tied to it as its study leaf.
            ILeafObject toLeafObject = folder.CreateLeafObject();
            ILeaf toLeaf = CloneLeafObject();
            toLeaf.InitializeData(submission, toLeafObject);

            toElneren.StudyLeaf = toLeafObject;

            // must do this last
            toLeafObject.Name = Leaf.Handle.Name;
            toLeafObject.Description = Leaf.Handle.Description;
            toLeafObject.Operation = operation;

            toLeafObject.HRef = Leaf.HRef;
            toLeafObject.ParentFolder = folder;
            // The leaf always takes the source leaf's current SortOrder. Callers add any folder
            // offset to that value before calling.
            toLeafObject.SortOrder = Leaf.Handle.SortOrder;
            toLeafObject.Checksum = Leaf.Handle.Checksum;
            if (ConfigurationSettings.PreserveLeafID)
            {
                toLeafObject.LeafID = Leaf.Handle.LeafID;
            }
            toLeafObject.FileLocator = Leaf.Handle.FileLocator;

            // Only non-New clones carry a lifecycle link. The predecessor submission is found by
            // parsing the modified leaf's submission Name as an integer sequence number in the
            // target application.
            if (toLeafObject.Operation != Operation.New)
            {
                toLeafObject.ModifiedFile = Leaf.Handle.ModifiedFile;
                int sequenceNumber = Convert.ToInt32(Leaf.Handle.ModifiedLeaf.Submission.Name);
                toLeafObject.ModifiedSubmission = submission.Application.Handle.GetSubmission(sequenceNumber);

                // With PreserveLeafID the predecessor is resolved by preserved leaf ID. Otherwise
                // the predecessor's new LeafID replaces the text after the first '#' in
                // ModifiedFile. For example, "index.xml#abc" with a predecessor LeafID of xyz
                // becomes "index.xml#xyz".
                var modifiedLeaf = ConfigurationSettings.PreserveLeafID ? toLeafObject.ModifiedLeafPreserveLeafID : toLeafObject.ModifiedLeaf;
                if (modifiedLeaf != null)
                {
                    toLeafObject.LifeCycleOrigin = modifiedLeaf.LifeCycleOrigin;
                    if (!ConfigurationSettings.PreserveLeafID)
                    {
                        var modifiedFile = toLeafObject.ModifiedFile;
                        if (!string.IsNullOrEmpty(modifiedFile))
                        {
                            var lastPoundIndex = modifiedFile.IndexOf('#');
                            if (lastPoundIndex != -1)
                            {
                                toLeafObject.ModifiedFile = modifiedFile.Substring(0, lastPoundIndex + 1) + modifiedLeaf.LeafID;
                            }
                        }
                    }
                }
            }
            toLeafObject.LeafType = Leaf.Handle.LeafType;
            toLeafObject.FileTag = Leaf.Handle.FileTag;
            toLeafObject.SiteId = Leaf.Handle.SiteId;
            toLeafObject.NodeGroupKey = groupKey;

            //If its StoreInDMS and FirstDoc is selected
            if (Leaf.Handle.FileLocator == FileLocator.StoredInDms)
            {
                Leaf.CloneFile(toLeaf, this.ConfigurationSettings.TargetDocumentType);
            }
            else
            {
                toLeafObject.DmsRendition = Leaf.Handle.DmsRendition;
            }


            // SetOldLeafId runs before InsertDb, so a newly created property's key is written into
            // the data model that is inserted.
            if (!ConfigurationSettings.PreserveLeafID)
            {
                SetOldLeafId(toLeafObject);
            }
            (toLeafObject as IWCFObject<EctdLeafnode>).InsertDb();

            this.ConfigurationSettings.Logger.Log(toLeafObject, "AuditTrail.Leaf.ElnerenCreated.1", toElneren.StudyID);
            this.ConfigurationSettings.Logger.Log(toLeafObject, "AuditTrail.Leaf.ElnerenCloned.1", toElneren.StudyID);

            folder.InsertLeaf(toLeafObject);

            // The ELNEREN template for the record's version is resolved. The first one matching
            // the category template node is used to clone _elneren's categories.
            IEctdTemplate templates = ObjectGeneratorService().ResolveEctdTemplate("ELNEREN", string.Empty, toElneren.ElnerenVersion);
            IEctdTemplate template = templates.GetEctdTemplates("ELNEREN", toElneren.ElnerenVersion, ElnerenCategoryObject().TemplateNodeId).FirstOrDefault();

            toElneren.CloneCategories(_elneren, template);

            // Each valid doc content is re-added by its leaf-object ID in the target submission,
            // using the lookup that matches PreserveLeafID.
            foreach (DocContent content in this.DocContents)
            {
                if (!content.Validate(submission))
                {
                    continue;
                }

                var refLeafId = ConfigurationSettings.PreserveLeafID ? submission.GetLeafObjectIdFromLeafIdPreserveLeafID(content.ReferenceLeafId) : submission.GetLeafObjectIdFromLeafId(content.ReferenceLeafId);
                toElneren.AddDocContent(refLeafId, content.Title, content.FileTag, content.SiteId, false);
            }
            // Comments are copied last. The result wraps the new leaf and record, so it can be
            // cloned again.
            Leaf.CopyCommentsTo(toLeafObject);
            return new Elneren(toLeaf, toElneren);
        }

        /// <summary>
        /// Always allows the clone when the clone is not incremental. Otherwise an ELNEREN leaf in the
        /// target folder with an equal href decides the outcome. Skip allows the clone only when no
        /// target ELNEREN exists for it. Append always allows it. Replace deletes the existing ELNEREN,
        /// meaning its node group, its leaf and an audit entry, when the leaf is standalone, and
        /// refuses with a warning when it is not. Any unknown action is allowed.
        /// </summary>
        private bool CanCloneToTarget(IElneren sourceElneren, IFolderObject targetFolder, ISubmission submission)
        {
            // The settings flag is used here, not the incrementalClone argument of CopyTo.
            bool incrementalClone = ConfigurationSettings.IncrementalClone;

            if (!incrementalClone)
            {
                return true;
            }

            string fileExistAction = ConfigurationSettings.FileExistAction;

            var commonElneren = CreateCommonElneren();

            var targetLeaf = IsFileNameExists(sourceElneren, targetFolder);
            // A matching leaf with no loadable ELNEREN counts as no target, so Skip still allows
            // the clone in that case.
            var targetElneren = (targetLeaf != null) ? commonElneren.GetElneren(targetLeaf) : null;

            switch(fileExistAction)
            {
                case "Skip":
                    return (targetElneren == null);
                case "Append":
                    return true;
                case "Replace":
                    if (targetElneren != null)
                    {
                        // A target leaf that is not standalone is kept, and this source is skipped
                        // with a warning naming its LeafID.
                        if (!Leaf.IsStandaloneLeaf(targetLeaf, submission))
                        {
                            this.ConfigurationSettings.Logger.CloneWarning(sourceElneren.Leaf.Handle, "Warning.Clone.Leaf.Skipped.1", sourceElneren.Leaf.Handle.LeafID);
                            return false;
                        }

                        // Doc contents are detached before the node group is deleted, because
                        // RemoveDocContentsFromElneren reads that group's root folder.
                        RemoveDocContentsFromElneren(targetElneren);
                        (targetElneren.NodeGroup as IWCFObject<EctdNodegroup>).DeleteDb();

                        // The leaf is removed from the folder, then deleted from the database,
                        // then audited. The audit reads targetLeaf.ID and targetElneren after the
                        // delete.
                        targetFolder.RemoveLeaf(targetLeaf);

                        (targetLeaf as IWCFObject<EctdLeafnode>).DeleteDb();
                        var userName = this.ConfigurationSettings?.User?.Name;
                        // Only ELNEREN and placeholder leaves get an audit entry. Any other leaf
                        // type matched by the flag test is deleted without one.
                        switch (targetLeaf.LeafType)
                        {
                            case LeafType.ELNEREN:
                                ServiceHelper.AuditTrailService.Audit(new Common.AuditTrail.Base.TrsHistory(userName, targetLeaf.ID, (long)Common.AuditTrail.Interface.Enums.SubjectType.LeafNode, "AuditTrail.Leaf.ElnerenDeleted.1", targetElneren.StudyID));
                                break;
                            case LeafType.ELNERENPlaceholder:
                                ServiceHelper.AuditTrailService.Audit(new Common.AuditTrail.Base.TrsHistory(userName, targetLeaf.ID, (long)Common.AuditTrail.Interface.Enums.SubjectType.LeafNode, "AuditTrail.PlaceholderLeaf.ElnerenDeleted.2", targetElneren.StudyID, targetElneren.StudyLeaf.ParentFolder.Name));
                                break;
                        }
                    }
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Replace ELNEREN checks if the source ELNEREN leaf node exists in the target folder.
        /// </summary>
        /// <param name="sourceElneren"></param>
        /// <param name="targetFolder"></param>
        /// <returns>Returns the existing ELNEREN leaf node if it exists, else returns null.</returns>
        private static ILeafObject IsFileNameExists(IElneren sourceElneren, IFolderObject targetFolder)
        {
            ILeafObject childLeaf = sourceElneren.Leaf.Handle;
            string sourcePath = childLeaf.HRef;
            // Any leaf whose type shares a bit with LeafType.ELNEREN is a candidate. The hrefs are
            // compared through StringHelper.Equals with all three options enabled, and the first
            // match wins.
            foreach (ILeafObject folderLeaf in targetFolder.GetLeafNodes())
            {
                if ((folderLeaf.LeafType & LeafType.ELNEREN) != 0)
                {
                    string targetPath = folderLeaf.HRef;
                    if (StringHelper.Equals(sourcePath, targetPath, true, true, true))
                        return folderLeaf;
                }
            }
            return null;
        }

        /// <summary>
        /// For each document in the ELNEREN's node group, the href of the non-reference leaf it
        /// references is rebuilt as the parent folder's LeafPath plus the file name, formatted to
        /// at most 64 characters. The change is saved, and the references to that leaf are updated.
        /// </summary>
        private void RemoveDocContentsFromElneren(VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren elneren)
        {
            DmsDocumentHelper helper = new DmsDocumentHelper();
            LeafObjectCollection deleted = new LeafObjectCollection();

            // The leaves are copied into a separate collection before the loop, so the node
            // group's contents can change during the updates without affecting the iteration.
            deleted.AddRange(elneren.NodeGroup.RootFolder.GetLeafNodes());

            foreach (ILeafObject leaf in deleted)
            {
                var refLeaf = leaf.ReferenceLeaf;

                if (refLeaf != null && refLeaf.LeafType != LeafType.Reference)
                {
                    string leafPath = refLeaf.HRef;
                    // Both separators are split on, so "m5\study.pdf" and "m5/study.pdf" both
                    // yield "study.pdf" before it is formatted.
                    var paths = leafPath.Split(new[] { '\\', '/' });
                    var title = string.Empty;
                    var lastIndex = paths.Length - 1;
                    if (lastIndex >= 0)
                        title = paths[lastIndex];
                    title = helper.FormatTitle(title, 64, true);

                    // target href
                    refLeaf.HRef = Path.Combine(refLeaf.ParentFolder.LeafPath, title).Replace('\\', '/');

                    (leaf.ReferenceLeaf as IWCFObject<EctdLeafnode>).UpdateDb();
                    if (null != refLeaf.FileObject && refLeaf.FileLocator == FileLocator.StoredInDms) (refLeaf.FileObject as IWCFObject<VelvovoDmsdocument>).UpdateDb();
                    // After the leaf itself, and its DMS document when one is present, is saved,
                    // leaves that reference it get their hrefs updated to the new path.
                    refLeaf.UpdateHrefOfReferenceLeafs();
                }
            }
        }

        #region add existing leaf to elneren

        /// <summary>
        /// Builds one DocContent per leaf in the record's node group root folder, bound to this
        /// Elneren. Without a root folder, the array is empty.
        /// </summary>
        protected virtual DocContent[] DocContents
        {
            get
            {
                ArrayList docs = new ArrayList();

                if (_elneren.NodeGroup.RootFolder != null)
                {
                    foreach (ILeafObject doc in _elneren.NodeGroup.RootFolder.GetLeafNodes())
                        docs.Add(new DocContent(this, doc));
                }
                return (DocContent[])docs.ToArray(typeof(DocContent));
            }
        }
        #endregion add existing leaf to elneren

        public virtual ILeaf Leaf
        {
            get
            {
                return _leaf;
            }
        }

        /// <summary>
        /// A Delete leaf gets a blank common ELNEREN, presumably because its data is no longer present.
        /// Any other leaf loads its ELNEREN from the leaf handle.
        /// </summary>
        public virtual IElneren CreateElneren(ILeaf leaf)
        {
            // This is reached from the chain walks with FindLeaf's result, so a leaf missing from
            // its sequence surfaces as this exception.
            if (leaf == null) throw new System.ArgumentNullException("leaf is null");

            // Create INC Elneren
            VELTATIA.TRS.Common.ELNEREN.Base.Logic.Elneren elneren = null;

            // The Operation of the ILeaf wrapper decides the case. The result always wraps the
            // given leaf, even when the common record is blank.
            if (leaf.Operation == Operation.Delete)
            {
                elneren = CreateCommonElneren() as VELTATIA.TRS.Common.ELNEREN.Base.Logic.Elneren;
            }
            else
            {
                VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren incrELNEREN = CreateCommonElneren();
                elneren = incrELNEREN.GetElneren(leaf.Handle) as VELTATIA.TRS.Common.ELNEREN.Base.Logic.Elneren;
            }

            return new Elneren(leaf, elneren);
        }

        public virtual bool IsEligibleToClone()
        {
            // Eligibility is decided entirely by the leaf.
            return _leaf.IsEligibleToClone();
        }

        //
        //Calulate offset sort order for clone 
        //
        public double CalculateOffsetSortOrder(IFolderObject targetFolderObj, ref Dictionary<long, double> offsetSortOrderDic)
        {
            // The first call for a folder ID stores that folder's current maximum, and later calls
            // reuse it even after clones have been inserted. For example, with a maximum of 12,
            // sources with orders 3 and 5 become 15 and 17.
            double offsetSortOrder = 0;

            if (!offsetSortOrderDic.ContainsKey(targetFolderObj.ID))
            {
                // 1) Add to Dictionary
                double maxSortOrder = GetMaxSortOrder(targetFolderObj);
                offsetSortOrderDic.Add(targetFolderObj.ID, maxSortOrder);
                offsetSortOrder = maxSortOrder;
            }
            else
            {
                // 2) Get From Dictionary
                double dicVal = offsetSortOrderDic[targetFolderObj.ID];
                offsetSortOrder = dicVal;
            }
            return offsetSortOrder;
        }

        public double GetMaxSortOrder(IFolderObject folder)
        {
            // Starts from 0, so an empty folder, or one with only negative orders, gives an offset
            // of 0.
            double sortOrder = 0;
            if (folder.NodeGroup.NodeGroups != null)
            {
                foreach (INodeGroup nGroup in folder.NodeGroup.NodeGroups)
                {
                    // Only node-extension groups under this folder's template node count. The
                    // folder's own leaves are then checked as well.
                    if (nGroup.ParentTemplateNodeID != folder.TemplateNodeID || !nGroup.IsNodeExtension)
                    {
                        continue;
                    }
                    if (nGroup.SortOrder > sortOrder)
                    {
                        sortOrder = nGroup.SortOrder;
                    }
                }
            }
            foreach (ILeafObject leaf in folder.Leaves)
            {
                if (leaf.SortOrder > sortOrder)
                {
                    sortOrder = leaf.SortOrder;
                }
            }
            return sortOrder;
        }

        public void SetOldLeafId(ILeafObject leafObject)
        {
            // Without a source LeafID, nothing is stored. The old ID is kept in the new leaf's
            // property bag under "OldLeafId".
            if (!string.IsNullOrEmpty(this.Leaf.Handle.LeafID))
            {
                bool isNewProperty = false;
                var property = leafObject.Property;
                if (property == null)
                {
                    isNewProperty = true;
                    // This calls the GetServiceHelper factory directly, not the cached
                    // ServiceHelper property.
                    property = GetPropertyCommon().Create(GetServiceHelper().LoginService.Service);
                    leafObject.Property = property;
                }
                property.SetValue("OldLeafId", this.Leaf.Handle.LeafID);
                property.Save();
                // A newly created property is linked through the data model's PropertyKey. If the
                // property has no ID, the previous key is kept.
                if (isNewProperty)
                {
                    (leafObject as IWCFObject<EctdLeafnode>).DataModel.PropertyKey = leafObject.Property?.ID ?? (leafObject as IWCFObject<EctdLeafnode>).DataModel.PropertyKey;
                }
            }
        }

        /// <summary>
        /// Adds this ELNEREN's valid doc contents to an ELNEREN that already exists in the target
        /// submission. It does nothing when that ELNEREN or its root folder is missing.
        /// </summary>
        public void ConsolidateDocContents(ISubmission targetSubmission, IElneren targetElneren)
        {
            // Both the target record and its root folder must exist, or the method returns without
            // changes.
            VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren hdl = targetElneren?.Handle;
            if (hdl == null) return;
            IFolderObject folder = hdl.NodeGroup?.RootFolder;
            if (folder == null) return;

            // Each valid doc content of this ELNEREN is appended to the target record, with its
            // reference leaf ID translated to the target submission's leaf-object ID.
            foreach (DocContent content in DocContents)
            {
                if (!content.Validate(targetSubmission))
                {
                    continue;
                }
                long leafId;
                // The lookup used here is the one CreateElneren picks for the same PreserveLeafID
                // value.
                if (ConfigurationSettings.PreserveLeafID)
                {
                    leafId = targetSubmission.GetLeafObjectIdFromLeafIdPreserveLeafID(content.ReferenceLeafId);
                }
                else
                {
                    leafId = targetSubmission.GetLeafObjectIdFromLeafId(content.ReferenceLeafId);
                }
                hdl.AddDocContent(leafId, content.Title, content.FileTag, content.SiteId, false);
            }
        }
    }
}
