/*
 * Serves API requests about the related sequences of an eCTD submission: listing them, adding and
 * removing them, and checking the submission mode. Each async method first loads the application
 * through ApplicationBus and picks the submission by ID. When the submission is absent, it returns
 * an empty or coded result. Apart from CalcRelatedSequences, each then finds the region package
 * for the submission's region and version. It resolves a child Unity container named after that
 * package's type from PluginContainer and hands the region-specific work to the
 * IRelatedSequenceLogic resolved there. Exceptions are logged and rethrown, and the injected
 * factories and PluginContainer must be set before any call.
 */
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Unity.Resolution;
using VELTATIA.TRS.eCTD.Main.Logic;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Class represents API core logic for handling relation sequences
    /// </summary>
    public class RelatedSequence : IDisposable
    {
        #region Fields

        /// <summary>
        /// One logger shared by all instances and named after this class; each catch block writes
        /// the method name and the exception here before rethrowing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Dependency properties

        /// <summary>
        /// Gets or sets the delegate for resolving dependencies of Application type.
        /// </summary>
        /// <value>
        /// The application bus.
        /// </value>
        [global::Unity.Dependency]
        public Func<Application> ApplicationBus { get; set; }

        /// <summary>
        /// Gets or sets the delegate for resolving dependencies of ApplicationExplorer type.
        /// </summary>
        /// <value>
        /// The ApplicationExplorer.
        /// </value>
        [global::Unity.Dependency]
        public Func<ApplicationExplorer> Explorer { get; set; }

        /// <summary>
        /// Factory for the TRS application, invoked on each use to find the region package of a
        /// submission and, in IsSubmissionModeEnabled, the regional DTD information.
        /// </summary>
        [global::Unity.Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }
        /// <summary>
        ///   Gets or sets plugin's container of Unity
        /// </summary>
        /// <value>
        ///   The plugin's container of Unity
        /// </value>
        public global::Unity.IUnityContainer PluginContainer { get; set; }

        #endregion

        /// <summary>
        /// Drops the references to the injected factories and the plugin container so this object
        /// no longer keeps them reachable; the container itself is only released, not disposed, and
        /// later calls to the other methods would invoke a null delegate.
        /// </summary>
        public void Dispose()
        {
            ApplicationBus = null;
            GetTrsApplication = null;
            Explorer = null;
            PluginContainer = null;
        }

        /// <summary>
        /// Calculate the related sequence.
        /// </summary>
        /// <param name="appId">The application Id.</param>
        /// <param name="subId">The submission Id</param>
        /// <param name="selectedSequenceOnly">true if only select current selected sequence</param>
        /// <returns>Collection of the sequence.</returns>
        public async Task<IEnumerable<string>> CalcRelatedSequences(long appId, long subId, bool selectedSequenceOnly)
        {
            // Collects sequence numbers from each top-level branch of the lifecycle tree;
            // duplicates are removed only at the end.
            var relatedSequences = new List<string>();
            try
            {
                // The arguments after appId are the same in every method of this class; a null
                // application is treated like a missing submission on the next line.
                var application = await ApplicationBus().GetApplication(appId, true, null, false, false, false);
                var currentSubmission = application?.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.ID == subId);
                if (currentSubmission == null)
                {
                    return await Task.FromResult(relatedSequences);
                }

                // Builds the lifecycle tree for the submission, passing selectedSequenceOnly
                // through unchanged.
                var hierarchyRootNode = Explorer().GetRootLifeCycle(application, subId, true, false, selectedSequenceOnly);

                // Declared as null first so the lambda can call itself recursively through this
                // variable, because C# does not let a lambda use a variable inside that variable's
                // own initializer.
                Func<EctdTreeNode, List<string>> calcRelatedSequencesFunc = null;
                calcRelatedSequencesFunc = node =>
                {
                    var relatedSequences = new List<string>();
                    // A node whose Tag is not a lifecycle folder returns at once, so none of its
                    // children are visited either.
                    if (!(node.Tag is ILifeCycleFolder folder))
                    {
                        return relatedSequences;
                    }

                    // Asks the folder which sequences are related to the current submission's
                    // sequence number; each returned value is cast to int.
                    var currentRelatedSequenceSequences = folder.GetRelatedSequences(currentSubmission.SequenceNumber);
                    if (currentRelatedSequenceSequences != null && currentRelatedSequenceSequences.Count > 0)
                    {
                        // Pads to four digits, so 7 becomes "0007" and 12 becomes "0012", matching
                        // eCTD sequence numbering and making the final string sort follow numeric
                        // order for values up to 9999.
                        var relatedSequenceNumbers = from number in currentRelatedSequenceSequences.Cast<int>()
                                                     select number.ToString("0000");
                        relatedSequences.AddRange(relatedSequenceNumbers);
                    }

                    // Depth-first walk: a folder's own sequences are appended before those of its
                    // descendants, though the final sort replaces this order.
                    foreach (EctdTreeNode childNode in node.Nodes)
                    {
                        var currentRelatedSequences = calcRelatedSequencesFunc(childNode);
                        if (currentRelatedSequences.Any()) relatedSequences.AddRange(currentRelatedSequences);
                    }

                    return relatedSequences;
                };

                // The root node itself is not inspected; only its children and their subtrees feed
                // the result.
                foreach (EctdTreeNode node in hierarchyRootNode.Nodes)
                {
                    var currentRelatedSequences = calcRelatedSequencesFunc(node);
                    if (currentRelatedSequences.Any()) relatedSequences.AddRange(currentRelatedSequences);
                }
            }
            catch (Exception ex)
            {
                // throw; rethrows the same exception with its original stack trace after logging.
                Log.Error("CalcRelatedSequences throws exception", ex);
                throw;
            }

            // Removes duplicates found in several folders and sorts the padded strings, e.g.
            // "0012", "0003", "0012" gives "0003", "0012".
            return await Task.FromResult(relatedSequences.Distinct().OrderBy(t => t));
        }

        /// <summary>
        /// Get the related sequences.
        /// </summary>
        /// <param name="appId">The application Id.</param>
        /// <param name="subId">The submission Id</param>
        /// <returns>Collection of the sequence.</returns>
        public async Task<IDictionary<string, bool>> GetRelatedSequences(long appId, long subId)
        {
            // Keys are display texts, either a sequence number or "number - description"; true
            // marks a sequence already stored as a related-sequence node group, false one that is
            // only offered as a candidate.
            var relatedSequences = new Dictionary<string, bool>();
            try
            {
                var application = await ApplicationBus().GetApplication(appId, true, null, false, false, false);
                var currentSubmission = application?.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.ID == subId);
                if (currentSubmission == null)
                {
                    return await Task.FromResult(relatedSequences);
                }

                // Region-specific services come from a child container registered under the full
                // type name of the region package found for the submission's region and version.
                var clientPackage = GetTrsApplication().FindRegionMefPackage(currentSubmission.Region, currentSubmission.RegionVersion) as IClientMefPackage;               
                var currentContainer = PluginContainer.Resolve<IUnityContainer>(clientPackage.GetType().FullName);
                var relatedSequenceLogic = currentContainer.Resolve<IRelatedSequenceLogic>();
                var templateNodeId = currentContainer.Resolve<ITemplateNodeId>();
                var metadataVariable = currentContainer.Resolve<IMetadataVariable>();

                // First pass reads the sequences already attached as sub-groups of the regional
                // node group; without that group the pass is skipped and only candidates are
                // listed.
                INodeGroup nodeGroup = currentSubmission.RegionalNodeGroup;
                if (nodeGroup != null)
                {
                    var allsubgroup = from subgroup in nodeGroup.NodeGroups.Cast<INodeGroup>() select subgroup;
                    foreach (var group in allsubgroup)
                    {
                        string parentTemplate;
                        string metadataName;
                        // The region logic supplies the name that marks a related-sequence group;
                        // sub-groups whose ParentTemplateNodeID differs from metadataName are
                        // ignored.
                        relatedSequenceLogic.GetParentTemplateNodeIdAndMetadataName(out parentTemplate, out metadataName);
                        if (group.ParentTemplateNodeID == metadataName)
                        {
                            // The stored related-sequence value is read from the group's metadata
                            // under the key given by the region's IMetadataVariable.
                            var sequenceNumber = ((MetaDataCollection)group.Properties).GetMetaDataValue(metadataVariable.RelatedSequence);
                            var sequenceDescription = relatedSequenceLogic.GetSubmissionDescription(sequenceNumber, currentSubmission);
                            if (sequenceDescription.Length > 0)
                            {
                                // For example, value "0003" with description "Initial" becomes the
                                // key "0003 - Initial".
                                sequenceNumber = string.Format("{0} - {1}", sequenceNumber, sequenceDescription);
                            }

                            if (!string.IsNullOrEmpty(sequenceNumber))
                            {
                                // Dictionary.Add throws on a duplicate key, so two groups
                                // producing the same text end in the catch below.
                                relatedSequences.Add(sequenceNumber, true);
                            }

                        }
                    }
                }

                // A missing configuration or missing setting yields null, which the filter below
                // treats like false.
                var hideCurrentSequenceInRelatedSequence = ((IClientMefPackage)clientPackage).Configuration?.AppSettings.Settings["HideCurrentSequenceInRelatedSequence"]?.Value;

                foreach (ISubmission submission in application.Submissions)
                {
                    // Every other submission is a candidate; the current one is listed only when
                    // the setting is absent or false and the region requires related sequences.
                    // E.g. a setting of "true" hides it; no setting with a region that requires
                    // related sequences shows it. bool.Parse accepts "true" or "false" in any
                    // letter case and throws on other text.
                    if (submission.ID != currentSubmission.ID
                        || ((string.IsNullOrEmpty(hideCurrentSequenceInRelatedSequence) || !bool.Parse(hideCurrentSequenceInRelatedSequence)) && relatedSequenceLogic.IsRegionHasRequiredRelatedSequence()))
                    {
                        // Formatted as in CalcRelatedSequences, so 3 becomes "0003"; a candidate
                        // merges with a first-pass key only when the full text, description
                        // included, is identical.
                        var sequenceNumber = submission.SequenceNumber.ToString("0000");
                        var sequenceDescription = relatedSequenceLogic.GetSubmissionDescription(submission);
                        if (sequenceDescription.Length > 0)
                        {
                            sequenceNumber = string.Format("{0} - {1}", sequenceNumber, sequenceDescription);
                        }

                        // Keeps an entry already marked true from being overwritten or added twice
                        // by the candidate list.
                        if (!relatedSequences.ContainsKey(sequenceNumber))
                        {
                            relatedSequences.Add(sequenceNumber, false);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error("GetRelatedSequences throws exception", ex);
                throw;
            }

            return await Task.FromResult(relatedSequences);
        }

        /// <summary>
        /// Adds a new related sequence.
        /// </summary>
        /// <param name="appId">The application id.</param>
        /// <param name="subId">The submission Id</param>
        /// <param name="sequences">The collection of sequences to add.</param>
        /// <returns>Error code. Empty for succeeded.</returns>
        public async Task<string> AddNew(long appId, long subId, IEnumerable<string> sequences)
        {
            try
            {
                // An empty list succeeds without loading the application; a null list makes Any
                // throw, which is logged and rethrown.
                if (!sequences.Any())
                {
                    return await Task.FromResult(string.Empty);
                }

                var application = await ApplicationBus().GetApplication(appId, true, null, false, false, false);
                var currentSubmission = application?.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.ID == subId);
                if (currentSubmission == null)
                {
                    // Returned to the API caller as an error code instead of an exception.
                    return await Task.FromResult("Submission.NotFound.2");
                }

                var clientPackage = GetTrsApplication().FindRegionMefPackage(currentSubmission.Region, currentSubmission.RegionVersion) as IClientMefPackage;               
                var currentContainer = PluginContainer.Resolve<IUnityContainer>(clientPackage.GetType().FullName);
                var relatedSequenceLogic = currentContainer.Resolve<IRelatedSequenceLogic>();

                foreach (var sequence in sequences)
                {
                    // The region logic looks the sequence up through a descriptive object whose
                    // Name is the raw sequence text.
                    var descriptiveObject = new DescriptiveObject { Name = sequence };
                    var hasRelatedSequence = false;
                    // Finds the node group a related sequence belongs under and reports whether
                    // this sequence is already there, so an existing one is skipped rather than
                    // added again.
                    var parentNodeGroup = relatedSequenceLogic.GetParentNodeGroup(descriptiveObject, currentSubmission.RegionalNodeGroup, out hasRelatedSequence);
                    if (!hasRelatedSequence)
                    {
                        relatedSequenceLogic.AddRelatedSequenceNodeGroup(sequence, parentNodeGroup, currentSubmission);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("AddNew throws exception", ex);
                throw;
            }

            return await Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Remove the related sequences.
        /// </summary>
        /// <param name="appId">The application id.</param>
        /// <param name="subId">The submission Id</param>
        /// <param name="sequences">The collection of sequences to remove.</param>
        /// <returns>Error code. Empty for succeeded.</returns>
        public async Task<string> Remove(long appId, long subId, IEnumerable<string> sequences)
        {
            try
            {
                if (!sequences.Any())
                {
                    return await Task.FromResult(string.Empty);
                }

                var application = await ApplicationBus().GetApplication(appId, true, null, false, false, false);
                var currentSubmission = application?.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.ID == subId);

                if (currentSubmission == null)
                {
                    return await Task.FromResult("Submission.NotFound.2");
                }

                var clientPackage = GetTrsApplication().FindRegionMefPackage(currentSubmission.Region, currentSubmission.RegionVersion) as IClientMefPackage;               
                var currentContainer = PluginContainer.Resolve<IUnityContainer>(clientPackage.GetType().FullName);
                var relatedSequenceLogic = currentContainer.Resolve<IRelatedSequenceLogic>();

                foreach (var sequence in sequences)
                {
                    // Each sequence text is removed through the region logic in input order; no
                    // outcome is checked, so unless an exception occurs the result is empty text.
                    relatedSequenceLogic.RemoveRelatedSequenceNodeGroup(sequence, currentSubmission);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Remove throws exception", ex);
                throw;
            }

            return await Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Returns messages as name-value items: one error or information item when the check
        /// cannot proceed, otherwise the items the region logic produces when comparing the current
        /// submission with its first related submission.
        /// </summary>
        public async Task<IEnumerable<INameValueItem>> CheckSubmissionMode(long appId, long subId)
        {
            var result = new List<INameValueItem>();
                        
            try
            {
                var application = await ApplicationBus().GetApplication(appId, true, null, false, false, false);
                var currentSubmission = application?.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.ID == subId);
                if (currentSubmission == null)
                {
                    // The value carries both IDs separated by a semicolon, e.g. "12;34" for appId
                    // 12 and subId 34.
                    result.Add(new NameValueItem("Submission.NotFound.2", $"{appId};{subId}"));
                    return await Task.FromResult(result);
                }

                var clientPackage = GetTrsApplication().FindRegionMefPackage(currentSubmission.Region, currentSubmission.RegionVersion) as IClientMefPackage;               
                var currentContainer = PluginContainer.Resolve<IUnityContainer>(clientPackage.GetType().FullName);
                var relatedSequenceLogic = currentContainer.Resolve<IRelatedSequenceLogic>();

                var firstRelatedSubmission = relatedSequenceLogic.GetFirstRelatedSubmission(currentSubmission);

                if (firstRelatedSubmission == null)
                {
                    // Without a first related submission there is nothing to compare against, so
                    // one information item with an empty value is returned.
                    result.Add(new NameValueItem("Information.RelatedSequence.FirstRelatedSequence.NotFound", ""));
                    return await Task.FromResult(result);
                }

                return await relatedSequenceLogic.CheckSubmissionMode(currentSubmission, firstRelatedSubmission);
            }
            catch (Exception ex)
            {
                Log.Error("CheckSubmissionMode throws exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the answer from the first related submission when there is one; otherwise isFdrd
        /// gives false, and else the regional metadata for subTypeCode decides. A missing
        /// submission also gives false.
        /// </summary>
        public async Task<bool> IsSubmissionModeEnabled(long appId, long subId, string subTypeCode, bool isFdrd)
        {
            bool result = false;

            try
            {
                var application = await ApplicationBus().GetApplication(appId, true, null, false, false, false);
                var currentSubmission = application?.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.ID == subId);

                if (currentSubmission != null)
                {
                    var clientPackage = GetTrsApplication().FindRegionMefPackage(currentSubmission.Region, currentSubmission.RegionVersion) as IClientMefPackage;

                    var currentContainer = PluginContainer.Resolve<IUnityContainer>(clientPackage.GetType().FullName);
                    var relatedSequenceLogic = currentContainer.Resolve<IRelatedSequenceLogic>();

                    var firstRelatedSubmission = relatedSequenceLogic.GetFirstRelatedSubmission(currentSubmission);
                    if(firstRelatedSubmission != null)
                    {
                        return relatedSequenceLogic.IsSubmissionModeEnabled(firstRelatedSubmission);
                    }
                    else
                    {
                        if (isFdrd)
                        {
                            return false;
                        }
                        else
                        {
                            // The region version must match exactly, while the region name is
                            // compared ignoring case.
                            var dtdinfo = GetTrsApplication().RegionDtdInfos.FirstOrDefault(r => r.RegionDTDVersion == currentSubmission.RegionVersion 
                                      && String.Compare(r.RegionName, currentSubmission.Region, StringComparison.InvariantCultureIgnoreCase) == 0);
                            // This container is looked up by the DTD information's full name, not
                            // by the region package type used elsewhere in this class.
                            var metadataObj = PluginContainer.Resolve<IUnityContainer>(dtdinfo.FullName).Resolve<IMetaData>();
                            var metadata = metadataObj.GetMetaDataFile(currentSubmission.Region, currentSubmission.RegionVersion);
                            // Reads the "submission-type" descriptive metadata filtered to
                            // subTypeCode; only the first match decides, and no match leaves the
                            // result false.
                            var submissionModes = metadataObj.GetDescriptiveMetaData("submission-type", metadata, false, new[] { subTypeCode });
                            if (submissionModes.Count > 0)
                            {
                                result = (submissionModes[0] as EnabledDescriptiveObject).IsEnabled;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("IsSubmissionModeEnabled throws exception", ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Asks the region logic whether sequenceNumber may be added as a related sequence of the
        /// submission; a missing submission gives false.
        /// </summary>
        public async Task<bool> CheckAddNewRelatedSequence(long appId, long subId, int sequenceNumber)
        {
            bool result = false;

            try
            {
                var application = await ApplicationBus().GetApplication(appId, true, null, false, false, false);
                var currentSubmission = application?.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.ID == subId);

                if (currentSubmission != null)
                {
                    var clientPackage = GetTrsApplication().FindRegionMefPackage(currentSubmission.Region, currentSubmission.RegionVersion) as IClientMefPackage;

                    var currentContainer = PluginContainer.Resolve<IUnityContainer>(clientPackage.GetType().FullName);
                    var relatedSequenceLogic = currentContainer.Resolve<IRelatedSequenceLogic>();

                    result = relatedSequenceLogic.CheckAddNewRelatedSequence(currentSubmission, sequenceNumber);
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckAddNewRelatedSequence throws exception", ex);
                throw;
            }

            return result;
        }
    }
}
