/*
 * Turns the metadata of eCTD submissions into a tree of SummaryNodeModel items for display, either
 * for one submission or cumulatively across several. Both public methods look up region or ICH
 * packages through the lazily resolved TrsApplication. Each package's SummaryViewLogic produces an
 * ISummaryNode tree, and BuildTree copies that tree into models. Regional and ICH root node groups
 * go through separate helpers because each kind is served by its own package type and version.
 * Results are built synchronously and wrapped in completed tasks.
 */
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.eCTD.Core.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Comparers;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using System.Collections;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class Summary : IDisposable
    {
        // Instances 
        IEctdApplication _ectdApplication;
        ITrsApplication _trsApplication;

        [Dependency]
        public Func<IEctdApplication> GetEctdApplication { get; set; }
        /// <summary>
        /// Resolved from the injected factory on first read and cached; stays null while no factory
        /// is injected.
        /// </summary>
        public IEctdApplication EctdApplication
        {
            get
            {
                if (_ectdApplication == null && GetEctdApplication != null)
                {
                    _ectdApplication = GetEctdApplication();
                }
                return _ectdApplication;
            }
        }

        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }
        /// <summary>
        /// Resolved lazily like EctdApplication, and every package lookup here goes through it;
        /// after Dispose it returns null because both the cached value and the factory are cleared.
        /// </summary>
        public ITrsApplication TrsApplication
        {
            get
            {
                if (_trsApplication == null && GetTrsApplication != null)
                {
                    _trsApplication = GetTrsApplication();
                }
                return _trsApplication;
            }
        }

        /// <summary>
        /// The application comes from the caller, not from EctdApplication. An empty sequence comes
        /// back when the application has no submissions or GetSubmission returns null.
        /// </summary>
        public async Task<IEnumerable<SummaryNodeModel>> GetSubmissionMetaDataSummary(IEctdApplication application, string submissionNumber)
        {
            IList<SummaryNodeModel> treeRootNodes = new List<SummaryNodeModel>();

            if (application?.Submissions != null)
            {
                // Convert.ToInt32 throws FormatException for text such as "abc" and maps null to
                // 0; "0003" is passed on as 3.
                ISubmission submission = application.GetSubmission(Convert.ToInt32(submissionNumber));
                if (submission != null)
                {
                    SummaryNodeModel treeNode = new SummaryNodeModel();
                    // The submission object itself is changed, so the normalised value stays on
                    // it: null becomes empty and "a/b" becomes "a\b".
                    if (submission.Destination == null)
                        submission.Destination = string.Empty;
                    else if (submission.Destination.Contains("/"))
                        submission.Destination = submission.Destination.Replace("/", "\\");
                    treeNode.Text = "Destination Location : [ " + submission.Destination + " ]";
                    treeRootNodes.Add(treeNode);
                    // Regional groups come before ICH groups, each in template title sort order;
                    // groups of any other category are left out.
                    var sortedList = submission.RootNodeGroup.SortedByTemplateTitleSortOrder.Where(t => t.Template.Category == "REGIONAL").ToList();
                    sortedList.AddRange(submission.RootNodeGroup.SortedByTemplateTitleSortOrder.Where(t => t.Template.Category == "ICH").ToArray());
                    foreach (INodeGroup ngRoot in sortedList)
                    {
                        if (ngRoot.Template.Category == "REGIONAL")
                            PopulateRegionalMetaData(ref treeRootNodes, ngRoot);
                        else if (ngRoot.Template.Category == "ICH")
                            PopulateIchMetaData(ref treeRootNodes, ngRoot);
                    }
                }
            }

            // Task.FromResult wraps a finished result; nothing here runs asynchronously.
            return await Task.FromResult(treeRootNodes);
        }

        /// <summary>
        /// The tree follows the group order of the first collected submission, while the whole
        /// collection is handed to each package. When info.Submissions is empty, nothing is added.
        /// </summary>
        public async Task<IEnumerable<SummaryNodeModel>> GetCumulativeMetaDataSummary(
            IEctdApplication application,
            SummaryInfoModel info)
        {
            SubmissionCollection submissions = new SubmissionCollection();
            foreach (string sequenceNumber in info.Submissions)
            {
                submissions.Add(application.GetSubmission(Convert.ToInt32(sequenceNumber)));
            }
            IList<SummaryNodeModel> treeRootNodes = new List<SummaryNodeModel>();
            if (submissions.Count > 0)
            {
                ISummaryNode nSummaryRegional = new SummaryNode();
                ISummaryNode nSummaryIch = new SummaryNode();
                foreach (INodeGroup ngFirstSubmission in submissions[0].RootNodeGroup.SortedByTemplateTitleSortOrder)
                {
                    if (ngFirstSubmission.Template.Category == "REGIONAL")
                    {
                        nSummaryRegional = DisplayRegionalMetaData(submissions, ngFirstSubmission, info.NewSubmissionNumber, info.NewRegionVersion);
                    }
                    else if (ngFirstSubmission.Template.Category == "ICH")
                    {
                        nSummaryIch = DisplayIchMetaData(submissions, ngFirstSubmission, info.NewIchVersion, info.InheritIchMetaData);
                    }
                    if (nSummaryRegional != null)
                    {
                        BuildTree(ref treeRootNodes, nSummaryRegional, null);
                    }
                    if (nSummaryIch != null)
                    {
                        BuildTree(ref treeRootNodes, nSummaryIch, null);
                    }
                    // Both are reset after each group, so a summary built for one group is not
                    // added again while later groups are walked.
                    nSummaryRegional = null;
                    nSummaryIch = null;
                }
            }
            return await Task.FromResult(treeRootNodes);
        }


        #region Populate Meta Data
        private void PopulateRegionalMetaData(
            ref IList<SummaryNodeModel> listRoots,
            INodeGroup ngRoot)
        {
            // Nothing is added when no package matches the region type and version, or when the
            // match is not a region client package.
            var mefPackage = TrsApplication.FindRegionMefPackage(ngRoot.OwnerSubmission.RegionType, ngRoot.OwnerSubmission.RegionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
            if (mefPackage != null)
            {
                // Region MetaData   
                ISummaryNode nSummary = mefPackage.SummaryViewLogic.PopulateMetadata(ngRoot);
                BuildTree(ref listRoots, nSummary, null);
            }
        }

        private void PopulateIchMetaData(
            ref IList<SummaryNodeModel> listRoots,
            INodeGroup ngRoot)
        {
            var mefPackage = TrsApplication.FindIchMefPackage(ngRoot.OwnerSubmission.IchVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
            if (mefPackage != null)
            {
                // ICH MetaData                
                ISummaryNode nSummary = mefPackage.SummaryViewLogic.PopulateMetadata(ngRoot);
                BuildTree(ref listRoots, nSummary, null);
            }
        }

        private ISummaryNode DisplayRegionalMetaData(
            SubmissionCollection submissions,
            INodeGroup ngRoot,
            string newSubmissionNumber,
            string newRegionVersion
            )
        {
            // The new version replaces the submission's own only when the comparer ranks the
            // submission's version below it. An empty newRegionVersion keeps the submission's
            // version.
            string regionVersion = ngRoot.OwnerSubmission.RegionVersion;
            if (!string.IsNullOrEmpty(newRegionVersion))
            {
                var regionComparer = new RegionVersionComparer();
                regionVersion = regionComparer.Compare(ngRoot.OwnerSubmission.RegionVersion, newRegionVersion) < 0 ? newRegionVersion : ngRoot.OwnerSubmission.RegionVersion;
            }
            var mefPackage = TrsApplication.FindRegionMefPackage(ngRoot.OwnerSubmission.RegionType, regionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
            if (mefPackage != null)
            {
                // Set on the same SummaryViewLogic instance just before the cumulative call, and
                // left there afterwards.
                mefPackage.SummaryViewLogic.NewSequenceNumber = newSubmissionNumber;
                return mefPackage.SummaryViewLogic.DisplayCummulativeMetaData(submissions);
            }
            return null;
        }

        private ISummaryNode DisplayIchMetaData(
            SubmissionCollection submissions,
            INodeGroup ngRoot,
            string ichVersion,
            bool inheritIchMetadata
            )
        {
            var ichComparer = new VersionNumberHelper();
            var compareResult = ichComparer.Compare(ngRoot.OwnerSubmission.IchVersion, ichVersion);
            // The version is compared even when ichVersion is empty. ichVersion is used only when
            // Compare ranks the submission's ICH version below it.
            var ichVersionNumber = compareResult < 0 ? ichVersion : ngRoot.OwnerSubmission.IchVersion;
            ISummaryNode nSummary = null;

            // Without inheritance no ICH summary is produced, and the caller adds nothing for this
            // group.
            if (!inheritIchMetadata)
            {
                return null;
            }
            var mefPackage = TrsApplication.FindIchMefPackage(ichVersionNumber) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;

            if (mefPackage != null)
            {
                nSummary = mefPackage.SummaryViewLogic.DisplayCummulativeMetaData(submissions);
            }
            return nSummary;
        }


        /// <summary>
        /// Copies an ISummaryNode tree depth-first. With no parent model, a node is added to
        /// listRoots only when its Parent is set. Under a parent model, nodes with null or empty
        /// text are skipped. A skipped node leaves the local node null, so its children are visited
        /// with a null parent, go through the top-level check and can appear in listRoots.
        /// </summary>
        private void BuildTree(ref IList<SummaryNodeModel> listRoots, ISummaryNode rootNode, SummaryNodeModel parentTreeNode)
        {
            SummaryNodeModel node = null;
            Func<string, SummaryNodeModel> addNode = (text) =>
            {
                // Multi-line text is put on one line, e.g. "a" + NewLine + "b" becomes "a \tb".
                string value = text?.Replace(Environment.NewLine, " \t");
                node = new SummaryNodeModel() { Text = value };
                return node;
            };

            if (parentTreeNode == null)
            {
                if (rootNode.Parent != null)
                {
                    node = addNode(rootNode.Text);
                    listRoots.Add(node);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(rootNode.Text))
                {
                    node = addNode(rootNode.Text);
                    // A Children list is created only when its first child is added, so leaves
                    // keep a null list.
                    if (parentTreeNode.Children == null)
                    {
                        parentTreeNode.Children = new List<SummaryNodeModel>();
                    }
                    parentTreeNode.Children.Add(node);
                }
            }

            foreach (var childNode in rootNode.Nodes)
            {
                BuildTree(ref listRoots, childNode, node);
            }
        }

        #endregion
        public void Dispose() 
        {
            // The eCTD application is disposed only if it was resolved; the TRS application is
            // only dropped, not disposed.
            _ectdApplication?.Dispose();
            GetEctdApplication = null;
            _trsApplication = null;
            GetTrsApplication = null;
        }
    }
}
