using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using log4net;
using Unity;
using CommonElneren = VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Clone.ILeaf;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    /// <summary>
    /// Base for cloning or consolidating ELNEREN leaves between submissions. Subclasses can override
    /// the virtual steps. The ConsolidatedLeafs map is instance state shared between calls.
    /// </summary>
    public abstract class Clone : IClone, IDisposable
    {
        #region Dependency Injection

        [Dependency]
        public Func<CommonElneren> CommonElnerenObject { get; set; }

        [Dependency]
        public Func<ILeaf, CommonElneren, IElneren> CloneElnerenObject { get; set; }

        [Dependency]
        public Func<ILeaf> CloneLeafObject { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Logger named after the declaring type, found by reflection so the name follows this
        /// class.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Properties
        public IConfigurationSettings ConfigurationSettings { get; set; }
        #endregion

        public Hashtable ConsolidatedLeafs { get; set; }

        protected IElneren[] GetStfs(ISubmission submission)
        {
            IElneren[] stfs;
            // A null submission, handle or leaf list, or an empty leaf list, gives null rather
            // than an empty array. Callers check for null before AddRange.
            if (submission == null || submission.Handle == null || submission.Handle.Leaves == null ||
                submission.Handle.Leaves.Count == 0)
                stfs = null;
            else
            {
                // get a collection of Original STFs.
                var items = new ArrayList();
                // get a collection of the Locator STFs for Original STFs.
                var items01 = new ArrayList();
                // Any exception here is only logged at debug level, and the STFs built before it
                // are still returned. A failure partway gives a shorter list, not an error.
                try
                {
                    // get cache of all leaves.
                    var leaves = submission.Handle.Leaves.Cast<ILeafObject>().ToArray();
                    // filter the Original STFs out.
                    var leaves01 =
                        leaves.Where(t => t.LeafType == LeafType.Elneren || t.LeafType == LeafType.ExtendedElneren).ToArray();
                    // iterate the ELNEREN leaves.
                    foreach (var leaf in leaves01)
                    {
                        // create IElneren object. 
                        // Important to always call to constructor with submission and current leaf parameters
                        var itemLeaf = CloneLeafObject();
                        // InitializeData must get the submission and the leaf before Handle is
                        // read below.
                        itemLeaf.InitializeData(submission, leaf);
                        // add the original items into the cache.
                        items.Add(itemLeaf);
                    }

                    // iterate the original elneren collection, instantiate the locator STFs for the Origianl STFs and save the relationship into cache.(this is Pack.5.1.6.2.Elneren-1.Medium)
                    foreach (var item in items.Cast<ILeaf>().ToArray())
                    {
                        // Create locator elneren which links to the original elneren.
                        CommonElneren tmp = CommonElnerenObject().GetElneren(item.Handle);
                        // Leaves without a matching ELNEREN are dropped here rather than raising an
                        // error.
                        if (tmp != null)
                        {
                            // get the clone object for locator ELNEREN
                            items01.Add(CloneElnerenObject(item, tmp));
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Debug(string.Format("Failed to get Lifecycle Delete of ELNEREN in Submission: {0} with details {1}",
                        submission.ID, e.Message));
                }

                // Only leaves for which GetElneren found a matching ELNEREN are returned, so this array
                // can hold fewer entries than there are ELNEREN leaves.
                stfs = items01.Cast<IElneren>().ToArray();
            }

            return stfs;
        }

        protected IElneren[] GetLifecycleDeleteOfStfs(ISubmission submission)
        {
            List<ILeaf> leaves;
            ArrayList items;
            IElneren[] result;
            if (submission == null || submission.Handle == null || submission.Handle.Leaves == null ||
                submission.Handle.Leaves.Count == 0)
                result = null;
            else
            {
                leaves = new List<ILeaf>();
                items = new ArrayList();
                // Same rule as GetStfs: a failure is logged at debug level and whatever was
                // gathered before it is returned.
                try
                {
                    // get cache of leaves whose operation is delete.
                    var tmpLeaves = submission.Handle.Leaves.Cast<ILeafObject>().Where(t =>
                        t.Operation == Operation.Delete &&
                        t.ModifiedLeaf != null &&
                        (t.ModifiedLeaf.LeafType == LeafType.Elneren ||
                         t.ModifiedLeaf.LeafType == LeafType.ExtendedElneren));
                    // iterate the deleted ELNEREN leaves.
                    foreach (var leaf in tmpLeaves)
                    {
                        // create IElneren object. 
                        // Important to always call to constructor with submission and current leaf parameters
                        var itemLeaf = CloneLeafObject();
                        itemLeaf.InitializeData(submission, leaf);
                        // add the original items into the cache.
                        leaves.Add(itemLeaf);
                    }

                    // iterate the original elneren collection, instantiate the locator STFs for the Origianl STFs and save the relationship into cache.(this is Pack.5.1.6.2.Elneren-1.Medium)
                    foreach (var item in leaves)
                    {
                        CommonElneren tmp = CommonElnerenObject().GetElneren(item.Handle);
                        if (tmp != null)
                            // get the clone object for locator ELNEREN
                            items.Add(CloneElnerenObject(item, tmp));
                    }
                }
                catch (Exception e)
                {
                    _log.Debug(string.Format("Failed to get Lifecycle Delete of ELNEREN in Submission: {0} with details {1}",
                        submission.ID, e.Message));
                }

                result = items.Cast<IElneren>().ToArray();
            }

            return result;
        }

        public virtual void CloneElneren(ISubmission sourceSubmission, ISubmission destSubmission,
            ICopyLinkInfos copyLinkInfos, IConfigurationSettings configurationSettings,
            ref Dictionary<long, double> offsetSortOrderDic)
        {
            if (!configurationSettings.IncludeElneren) return;

            var mergeApproach = configurationSettings.IsNeedToConsolidateSequences;
            // Starts as null for each CloneElneren call and is passed by ref through every
            // ConsolidateTo call, so each ELNEREN sees what the ones before it in this pass have
            // merged.
            Hashtable consolidatedLeafs = null;
            ArrayList items = new ArrayList();

            // get the lifecycle delete STFs.
            if (mergeApproach)
            {
                var LifecycleDeleteItems = GetLifecycleDeleteOfStfs(sourceSubmission);
                if (LifecycleDeleteItems != null)
                {
                    items.AddRange(LifecycleDeleteItems);
                }
            }

            // get the normal STFs out.
            IElneren[] stfs = GetStfs(sourceSubmission);
            if (stfs != null)
            {
                items.AddRange(stfs);
            }

            // iterate the collection - IElneren[]
            foreach (IElneren item in items)
            {
                try
                {
                    if (item.IsEligibleToClone())
                    {
                        // Leaves whose study leaf ID is in ExclusiveLeaves are skipped silently.
                        // An item without a study leaf is never excluded.
                        if (item.Handle.StudyLeaf != null &&
                            configurationSettings.ExclusiveLeaves.Contains(item.Handle.StudyLeaf.ID))
                            continue;

                        if (mergeApproach)
                        {
                            if (!configurationSettings.ConvertELNERENToNodeExtension)
                            {
                                var aggregatedLeaves = item.ConsolidateTo(destSubmission, ref consolidatedLeafs,
                                    ref offsetSortOrderDic);
                                if (aggregatedLeaves != null)
                                {
                                    // Each entry pairs a source ELNEREN (key) with its merged target
                                    // ELNEREN (value). A null value means that source was not linked,
                                    // so no link info is recorded for it.
                                    foreach (DictionaryEntry pair in aggregatedLeaves)
                                    {
                                        var v = pair.Key as IElneren;
                                        var curLeaf = pair.Value as IElneren;
                                        if (curLeaf != null)
                                            copyLinkInfos.AddLeaf(v.Handle.StudyLeaf, curLeaf.Handle.StudyLeaf);
                                    }
                                }
                                // Just log the failure and move on.
                                else if (destSubmission.Handle.RegionType.ToLower() == "eaeu")
                                {
                                    ConfigurationSettings.Logger.CloneError(item.Handle.StudyLeaf, "Error.Clone.Elneren.Failed.2", new object[] {item.Handle.StudyID});
                                }
                            }
                            else
                            {
                                // The node-extension path reports only success or failure, so no
                                // old-to-new link info is recorded here.
                                if (!item.ConsolidateToNodeExtension(destSubmission, ref consolidatedLeafs,
                                    ref offsetSortOrderDic)
                                    && destSubmission.Handle.RegionType.ToLower() == "eaeu")
                                {
                                    ConfigurationSettings.Logger.CloneError(item.Handle.StudyLeaf, "Error.Clone.Elneren.Failed.2", new object[] {item.Handle.StudyID});
                                }
                            }
                        }
                        else
                        {
                            if (!configurationSettings.ConvertELNERENToNodeExtension)
                            {
                                // IncrementalClone and SourceSequence are passed through so the
                                // copy can depend on them. A null result means no link is added.
                                var curLeaf = item.CopyTo(destSubmission, configurationSettings.IncrementalClone,
                                    configurationSettings.SourceSequence, ref offsetSortOrderDic);
                                if (curLeaf != null)
                                    copyLinkInfos.AddLeaf(item.Handle.StudyLeaf, curLeaf.Handle.StudyLeaf);
                                // Just log the failure and move on.
                                else if (destSubmission.Handle.RegionType.ToLower() == "eaeu")
                                {
                                    ConfigurationSettings.Logger.CloneError(item.Handle.StudyLeaf, "Error.Clone.Elneren.Failed.2", new object[] {item.Handle.StudyID});
                                }
                            }
                            else
                            {
                                if (!item.CopyToNodeExtenstion(destSubmission, ref offsetSortOrderDic)
                                    && destSubmission.Handle.RegionType.ToLower() == "eaeu")
                                {
                                    ConfigurationSettings.Logger.CloneError(item.Handle.StudyLeaf, "Error.Clone.Elneren.Failed.2", new object[] {item.Handle.StudyID});
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    var message = ConfigurationSettings.Logger.HandleMessageException("CloneElneren", e);
                    object[] values = {item.Handle.StudyID, message};
                    ConfigurationSettings.Logger.CloneError(item.Handle.StudyLeaf, "Error.Clone.Elneren.Failed.2",
                        values);
                }
            }

            // Publishes the map built in this pass so that a later ConsolidateElneren call on the same
            // instance starts from it rather than from null.
            ConsolidatedLeafs = consolidatedLeafs;
        }

        public virtual void ConsolidateElneren(ISubmission sourceSubmission, ISubmission destSubmission,
            ICopyLinkInfos copyLinkInfos, IConfigurationSettings configurationSettings,
            ref Dictionary<long, double> offsetSortOrderDic)
        {
            if (!configurationSettings.IncludeElneren) return;

            // Starts from the map left by the last CloneElneren or ConsolidateElneren call, so STFs
            // already merged from earlier sequences are matched instead of merged again. Before
            // any such call it is null and ConsolidateTo receives it by ref.
            Hashtable consolidatedLeafs = ConsolidatedLeafs;

            // for more details , refer to PACK.
            // 5.1.6.2.Elneren-1.Medium: For each parent location, the sponsor may have added an ELNEREN tot the most recent module-1 in the original sequence or in the source sequence of the consolidation, which are beneath the parent location. 
            // note that this must not occur for parent locations above the sub-type level. The global merge ELNEREN may not be merged.
            // note that the source sequence here may be sequence 0000.

            // get cache of leaves whose operation is delete.
            ArrayList items = new ArrayList();
            // Unlike CloneElneren, consolidation always includes the deleted STFs, whatever
            // IsNeedToConsolidateSequences says.
            var LifecycleDeleteItems = GetLifecycleDeleteOfStfs(sourceSubmission);
            if (LifecycleDeleteItems != null)
            {
                items.AddRange(LifecycleDeleteItems);
            }

            // get the normal STFs out.
            IElneren[] stfs = GetStfs(sourceSubmission);
            if (stfs != null)
            {
                items.AddRange(stfs);
            }

            // iterate the elneren collection.
            foreach (IElneren item in items)
            {
                try
                {
                    // With ConvertELNERENToNodeExtension set, eligible items take the else branch to
                    // node-extension consolidation. ExclusiveLeaves is checked on that branch too.
                    if (item.IsEligibleToClone() &&
                        !configurationSettings.ConvertELNERENToNodeExtension) // Pack.5.1.6.2.Elneren-1.Medium
                    {
                        if (item.Handle.StudyLeaf != null &&
                            configurationSettings.ExclusiveLeaves.Contains(item.Handle.StudyLeaf.ID))
                            continue;
                        // consolidate the linked leaves. (pair the ELNEREN with other linked files.)
                        var aggregatedLeaves = item.ConsolidateTo(destSubmission, ref consolidatedLeafs,
                            ref offsetSortOrderDic);
                        if (aggregatedLeaves != null)
                        {
                            foreach (DictionaryEntry pair in aggregatedLeaves)
                            {
                                var v = pair.Key as IElneren;
                                var curLeaf = pair.Value as IElneren;
                                if (curLeaf != null)
                                    copyLinkInfos.AddLeaf(v.Handle.StudyLeaf, curLeaf.Handle.StudyLeaf);
                            }
                        }
                    }
                    else if (item.IsEligibleToClone() &&
                             !(item.Handle.StudyLeaf != null &&
                               configurationSettings.ExclusiveLeaves.Contains(item.Handle.StudyLeaf.ID)))
                        item.ConsolidateToNodeExtension(destSubmission, ref consolidatedLeafs, ref offsetSortOrderDic);
                }
                catch (Exception e)
                {
                    var message = ConfigurationSettings.Logger.HandleMessageException("CloneElneren", e);
                    object[] values = {item.Handle.StudyID, message};
                    ConfigurationSettings.Logger.CloneError(item.Handle.StudyLeaf, "Error.Clone.Elneren.Failed.2",
                        values);
                }
            }

            ConsolidatedLeafs = consolidatedLeafs;
        }

        protected virtual ISubmission[] GetSubmisisonsForConsolidate(ISubmission[] previousSubmissions, int sourceSequenceNumber, bool orderByDescending = false)
        {
            var submissions = previousSubmissions;
            string[] seqNumbers;
            try
            {
                // SourceSequenceNumbersAsString holds sequence numbers separated by ';', for
                // example "0001;0003".
                seqNumbers = ConfigurationSettings.Job.Options.SourceSequenceNumbersAsString.Split(';');
                if (seqNumbers.Length == 0)
                {
                    _log.Error("The SourceSequenceNumbersAsString was not found or does not contain any values.");
                }

                // Only when more than one Source sequence number is defined, then we execute the below
                if (seqNumbers.Length > 1)
                {
                    // Filter previousSubmissions so that only the sequences defined SourceSequenceNumbersAsString and valid stats are consolidated.
                    int[] seqNumbersAsInt = Array.ConvertAll(seqNumbers, sn => Convert.ToInt32(sn));
                    submissions = previousSubmissions.Where(s => seqNumbersAsInt.Contains(s.Sequence.ToInt32())).ToArray();
                }
            }
            catch (Exception e)
            {
                _log.Error("GetSubmisisonsForConsolidate throws an exception: ", e);
                // On any error, including a missing option string, every previous submission is
                // used, so the result is never narrower than it should be because of a failure.
                submissions = previousSubmissions;
            }


            // Ordering is numeric, so "0010" sorts after "0009". The default is ascending, oldest
            // first.
            if (orderByDescending)
            {
                submissions = submissions.OrderByDescending(s => s.Sequence.ToInt32()).ToArray();
            }
            else
            {
                submissions = submissions.OrderBy(s => s.Sequence.ToInt32()).ToArray();
            }

            return submissions;
        }

        /// <summary>
        /// Only drops the injected factories. Objects they already built are not touched, and using
        /// the instance after this will fail on the null delegates.
        /// </summary>
        public virtual void Dispose()
        {
            CommonElnerenObject = null;
            CloneElnerenObject = null;
            CloneLeafObject = null;
        }
    }
}
