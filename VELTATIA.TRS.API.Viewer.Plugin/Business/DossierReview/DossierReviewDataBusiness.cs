/*
 * Reads a dossier's review workflow data for the current user: history entries, dossier and
 * submission status, and the status of each tree node. Each call resolves new collaborators from
 * the DI container, so no per-call data is kept between calls. Only the review mode, read once in
 * the constructor, is shared. GetWorkflowForNodes gives each node a workflow key, joins the quoted
 * keys into one comma-separated list, and picks an inherited or a direct status lookup according
 * to that mode. GetWorkflowForPrimaryLeaf runs GetWorkflowForNodes in primary-status mode once for
 * each BodStudy group submission, passing the node list from one run to the next.
 */
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Path = System.IO.Path;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.DossierReview
{
    public class DossierReviewDataBusiness : ViewerBaseBusiness
    {
        /// <summary>
        /// Parsed once from the "DossierReviewMode" app setting; only Cascading is tested, and
        /// every other value takes the direct lookup branch in GetWorkflowForNodes.
        /// </summary>
        private readonly DossierReviewMode _reviewMode;
        private readonly ApiLoginService _apiLoginService;
        private readonly ApiUserService _apiUserService;
        private const string DATE_TIME_FORMAT = "dd-MMM-yyyy HH:mm:ss tt";

        public DossierReviewDataBusiness()
        {
            _apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>();
            _apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>();
            // Enum.Parse throws when the setting value isn't a DossierReviewMode member name, so
            // construction fails instead of falling back to a default mode.
            _reviewMode = (DossierReviewMode)(Enum.Parse(typeof(DossierReviewMode), ViewerAppSettings.Configuration?.AppSettings.Settings?["DossierReviewMode"].Value));
        }
        /// <summary>
        /// Chains three resolutions: ACL access, then granted-object business over it, then the
        /// eCTD manager registered under the name regionName.ToUpper() + "EctdManager". Every
        /// caller here passes "", so the name resolved is "EctdManager".
        /// </summary>
        private IEctdManagerBusiness GetEctdManagerBusiness(string regionName = "")
        {
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            var _grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + "EctdManager", new List<object> { _grantedObjectBusiness, CurrentUser });
        }

        protected virtual IDossierManagerBusiness CreateDossierManager()
        {
            return DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>(new List<object> { GetDossierDBAccess(), CurrentUser });
        }

        /// <summary>
        /// The flag is passed as the only constructor argument of the resolved data access;
        /// CreateDossierManager uses the default false.
        /// </summary>
        protected virtual IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { true });
            }

            return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
        }

        /// <summary>
        /// Returns null, not an empty list, when no history exists. Otherwise returns entries
        /// newest first. The work runs synchronously and Task.FromResult only wraps the result.
        /// </summary>
        public async Task<List<WorkflowHistoryModel>> GetWorkflowHistory(long dossierKey, long workflowId, bool onlyCurrentSequence)
        {
            var retVal = new List<WorkflowHistoryModel>();
            List<WorkflowHistory> dossierWFHistory = null;
            // The sequences the current user has been granted access to; they filter the history
            // only when onlyCurrentSequence is false.
            var submissions = CreateDossierManager().GetGrantedAccessSubmissions(dossierKey, CurrentUser);
            var subSequence = submissions.Select(x => x.SequenceNumber).ToList();
            if (onlyCurrentSequence)
            {
                dossierWFHistory = GetEctdManagerBusiness("").GetWorkflowHistory(workflowId);
            }
            else
            {
                dossierWFHistory = GetEctdManagerBusiness("").GetWorkflowHistoryWithReviewSequence(workflowId, subSequence);
            }
            if (dossierWFHistory == null || dossierWFHistory.Count == 0)
            {
                return null;
            }

            if (!onlyCurrentSequence)
            {
                // Keeps only entries whose ReviewSequence is one of the granted sequences, so
                // sequences the user can't access never appear even if the manager returns them.
                dossierWFHistory = dossierWFHistory.Where(x => subSequence.Contains(x.ReviewSequence)).ToList();
            }
            foreach (WorkflowHistory workflowHistory in dossierWFHistory)
            {
                WorkflowStatusEnum _fromStatus = workflowHistory.Status;
                retVal.Add(new WorkflowHistoryModel() { MessageLabel = MessageLabelForWorkflowHistory(workflowHistory), ReviewSequence = workflowHistory.ReviewSequence, Comment = workflowHistory.Comment, Status = _fromStatus.ToString(), UpdatedDate = workflowHistory.UpdatedDate });
            }
            retVal = retVal.OrderByDescending(x => x.UpdatedDate).ToList();
            return await Task.FromResult(retVal);
        }

        public async Task<WorkflowStatusForDossier> GetWorkflowStatusForDossier(long dossierKey)
        {
            return await Task.FromResult(GetEctdManagerBusiness("").GetWorkflowStatusForDossier(dossierKey));
        }

        public async Task<WorkflowStatusForDossier> GetWorkflowStatusForSubmission(long dossierKey, string submissionKey)
        {
            return await Task.FromResult(GetEctdManagerBusiness("").GetWorkflowStatusForSubmission(dossierKey, submissionKey));
        }

        /// <summary>
        /// Builds the label "UserName, date". UpdatedDate is converted from local time into the
        /// time zone of the logged-in API user and then formatted with that user's own date-time
        /// format.
        /// </summary>
        private string MessageLabelForWorkflowHistory(WorkflowHistory workflowHistory)
        {
            var currentUser = _apiLoginService.User;
            string userDateTimeFormat = _apiUserService.GetUserDateTimeFormat(currentUser);
            string currentTimeZone = _apiUserService.GetCurrentTimeZoneUser(currentUser);
            string messageDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(workflowHistory.UpdatedDate, currentTimeZone).ToString(userDateTimeFormat);
            return string.Format("{0}, {1}", workflowHistory.UserName, messageDate);
        }

        /// <summary>
        /// Assigns WorkflowTitle, WorkflowKey and WorkflowType to each node, then returns the node
        /// list filled in with workflow status by the eCTD manager. With isPrimaryStatus set, only
        /// nodes with a grouped submission in ectdApplication are looked up.
        /// </summary>
        public List<LeafNode> GetWorkflowForNodes(List<LeafNode> nodes, long dossierKey, WorkflowType workflowType, string submissionReview,
            LeafNode currentNode = null, bool isPrimaryStatus = false, string dossierType = "", EctdApplication ectdApplication = null)
        {
            string workflowNodesKey = string.Empty;
            StringBuilder sbWorkflowNodesKey = new StringBuilder();
            foreach (LeafNode node in nodes)
            {
                // In primary-status mode, nodes not already typed AdditionalDocument keep their
                // existing title and key. They stay in the list and are still passed to the
                // lookups below.
                if (isPrimaryStatus && node.WorkflowType != WorkflowType.AdditionalDocument)
                {
                    continue;
                }
                // Titles chain downward: a child of a node titled "Module 1" with FullTitle
                // "Cover" gets "Module 1/Cover", with markup stripped from both parts.
                if (currentNode != null)
                {
                    string currentNodeFullTitle = GetNameWithoutFontTag(currentNode.WorkflowTitle);
                    string nodeFullTitle = GetNameWithoutFontTag(node.FullTitle);
                    node.WorkflowTitle = currentNodeFullTitle + "/" + nodeFullTitle;
                }
                else
                {
                    node.WorkflowTitle = GetNameWithoutFontTag(node.FullTitle);
                }

                // Template and custom nodes are keyed by submission, parent template id and file
                // name. For example, Submission "0003", parent "m1-2" and XlinkHref
                // "m1/eu/cover.pdf" give "0003#m1-2/cover.pdf".
                if (new[] { NodeType.ModuleRoot.ToString(), NodeType.ModuleHeadingFolder.ToString(),
                    NodeType.CustomFolder.ToString(), NodeType.CustomLeaf.ToString(), NodeType.CustomPDF.ToString() }.Contains(node.NodeType))
                {
                    // The parent part uses the node's own ParentTemplateNodeId, then the current
                    // node's WorkflowKey, then an empty string.
                    string parentTemplateNodeId = !string.IsNullOrEmpty(node.ParentTemplateNodeId) ? node.ParentTemplateNodeId :
                        currentNode != null && !string.IsNullOrEmpty(currentNode.WorkflowKey) ? currentNode.WorkflowKey : string.Empty;

                    // BodStudy nodes key on PrimarySequenceNumber instead of Submission. Nodes
                    // with the "delete" extension key on LeafId instead of a file name.
                    if (node.Groupedsubmissiontype == GroupedSubmissionType.BodStudy.ToString())
                    {
                        node.WorkflowKey = string.Format("{0}#{1}/{2}", node.PrimarySequenceNumber, parentTemplateNodeId, Path.GetFileName(node.XlinkHref));
                    }
                    else if (node.Extension == "delete")
                    {
                        node.WorkflowKey = string.Format("{0}#{1}/{2}", node.Submission, parentTemplateNodeId, node.LeafId);
                    }
                    else
                    {
                        node.WorkflowKey = string.Format("{0}#{1}/{2}", node.Submission, parentTemplateNodeId, Path.GetFileName(node.XlinkHref));
                    }
                    node.WorkflowType = WorkflowType.AdditionalDocument;
                    sbWorkflowNodesKey.AppendFormat("{0},", QuoteWorkflowKey(node.WorkflowKey));
                }
                else
                {
                    // The stored key is the path with "&sol;" turned back into "/". The key sent
                    // to the lookup also has the "submissionReview#" prefix, but that prefix isn't
                    // stored on the node.
                    node.WorkflowKey = node.FullPath.Replace("&sol;", "/");
                    node.WorkflowType = workflowType;
                    sbWorkflowNodesKey.AppendFormat("{0},", QuoteWorkflowKey(submissionReview + "#" + node.WorkflowKey));
                }
            }

            // Removes the trailing comma; if no node was keyed, the list is empty.
            workflowNodesKey = sbWorkflowNodesKey.ToString().Trim(',');
            if (_reviewMode == DossierReviewMode.Cascading)
            {
                nodes = GetEctdManagerBusiness("").GetWorkflowStatusInheritNodes(nodes, dossierKey, workflowNodesKey, submissionReview, isPrimaryStatus);
            }
            else
            {
                if (isPrimaryStatus)
                {
                    // Nodes belonging to this dossier itself are reset to NA before the grouped
                    // nodes are looked up.
                    nodes = nodes.Select(c =>
                    {
                        if (c.PrimaryDossierKey == dossierKey)
                            c.WorkflowStatus = WorkflowStatusEnum.NA;

                        return c;
                    }).ToList();
                    // Each node is paired with its list position so results can be written back in
                    // place. A null ectdApplication or an empty Submissions map selects nothing,
                    // which leaves only the NA reset.
                    var indexedSubmissionsWithGroupedKeys = nodes
                        .Select((node, index) => new { node, index })
                        .Where(x =>
                            ectdApplication?.Submissions != null &&
                            !String.IsNullOrWhiteSpace(x.node.Submission) &&
                            ectdApplication.Submissions.ContainsKey(x.node.Submission) &&
                            ectdApplication.Submissions[x.node.Submission] != null &&
                            ectdApplication.Submissions[x.node.Submission].GroupedSubmissionType != GroupedSubmissionType.None)
                        .ToList();

                    if (indexedSubmissionsWithGroupedKeys.Any())
                    {
                        var relevantSubmissions = indexedSubmissionsWithGroupedKeys.Select(x => x.node).ToList();
                        var relevantWorkflowNodesKeys = String.Join(",", relevantSubmissions
                                                                .Where(n => !String.IsNullOrWhiteSpace(n.WorkflowKey))
                                                                .Select(n => QuoteWorkflowKey(n.WorkflowKey)));

                        // Sends a key list built only from the selected nodes, not the
                        // workflowNodesKey built above.
                        var statusOfNodes = GetEctdManagerBusiness("").GetWorkflowStatusForNodes(relevantSubmissions, dossierKey, relevantWorkflowNodesKeys, submissionReview, isPrimaryStatus, dossierType);

                        // Results are mapped back by position, so the manager has to return one
                        // node for each input, in the same order.
                        for (var i = 0; i < indexedSubmissionsWithGroupedKeys.Count; i++)
                        {
                            nodes[indexedSubmissionsWithGroupedKeys[i].index] = statusOfNodes[i];
                        }
                    }
                }
                else
                {
                    nodes = GetEctdManagerBusiness("").GetWorkflowStatusForNodes(nodes, dossierKey, workflowNodesKey, submissionReview, isPrimaryStatus, dossierType);
                }
            }

            return nodes;
        }

        /// <summary>
        /// Reassigns nodes after each qualifying BodStudy submission, so each later pass sees the
        /// titles, keys and statuses set by earlier passes. The primary submission's dossier key
        /// and sequence number serve as the dossier and review sequence.
        /// </summary>
        public List<LeafNode> GetWorkflowForPrimaryLeaf(List<LeafNode> nodes, EctdApplication eCTDApp, string submissionReview, LeafNode currentNode)
        {
            foreach (var item in eCTDApp.Submissions)
            {
                if (item.Value is IGroupSubmission grpSubData && item.Value.GroupedSubmissionType == GroupedSubmissionType.BodStudy)
                {
                    var primarySubmission = grpSubData.PrimarySubmission;
                    if (primarySubmission != null)
                    {
                        nodes = GetWorkflowForNodes(nodes, primarySubmission.DossierKey, WorkflowType.PrimaryDocument, primarySubmission.SequenceNumber, currentNode, true, primarySubmission.DossierType, eCTDApp);
                    }
                }

            }

            return nodes;
        }

        /// <summary>
        /// Wraps the key in single quotes and doubles any quote inside it, so "a'b" becomes
        /// "'a''b'". A null key becomes "''".
        /// </summary>
        private static string QuoteWorkflowKey(string key)
        {
            return "'" + (key ?? string.Empty).Replace("'", "''") + "'";
        }

        private string GetNameWithoutFontTag(string name)
        {
            try
            {
                // Removes each <...> tag, each newline and each run of two or more spaces in full,
                // so "a  b" becomes "ab". A null name makes Regex.Replace throw, and the catch
                // then returns the null unchanged.
                return Regex.Replace(name, @"(<.*?>| +(?= ) |\n)", string.Empty);
            }
            catch
            {
                return name;
            }

        }

    }
}
