/*
 * Runs lifecycle actions on an eCTD tree for a selected node and submission, with its
 * collaborators supplied by Unity property injection. Generic lifecycle work goes to an assigned
 * LifeCycleCommand and to EctdFrameworkCommon, which is built once, on first use, from an injected
 * factory. DoLifeCycleAppendForElneren loads an application, finds a leaf and its lifecycle
 * folder, and returns false when the leaf's study ID is already taken. Otherwise it creates a new
 * ELNEREN and an appended leaf that points at the original, stores the leaf, writes two audit
 * entries and inserts it into the tree. Dispose clears the framework factory so no new instance
 * can be built afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Unity;
using IClientMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;
using LogManager = log4net.LogManager;
using LifeCycleFolder = VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class LifecycleLeafLogic : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cache for FrameworkCommonLogic; it stays null until the getter first finds a factory.
        /// </summary>
        private EctdFrameworkCommon _frameworkCommon;
        [Dependency]
        protected Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        public EctdFrameworkCommon FrameworkCommonLogic
        {
            get
            {
                // Built at most once. If no factory is present at the first read, the property
                // returns null and tries again on the next read.
                if (_frameworkCommon == null)
                {
                    if (GetFrameworkCommon != null)
                    {
                        _frameworkCommon = GetFrameworkCommon();
                    }
                }
                return _frameworkCommon;
            }
        }

        /// <summary>
        /// Unity fills these Dependency properties after construction. Lazy members resolve once on
        /// first Value access, and Func members resolve on each call.
        /// </summary>
        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }
        [Dependency]
        public Func<IServiceHelper> GetServiceHelperFunc{ get; set; }
        [Dependency]
        public Lazy<Application> GetApplicationFunc { get; set; }
        [Dependency]
        public Func<IElnerenCategory> GetElnerenCategory{ get; set; }
        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Configuration.Interface.IConfig> ConfigService { get; set; }
        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }
        [Dependency]
        public Lazy<ApplicationExplorer> GetApplicationExplorer { get; set; }
        /// <summary>
        /// The caller sets SelectedNode, SelectedSubmission and Command before calling DoLifecycle,
        /// CreateNodeExtension or IsLifeCycleValidWithMultipleLeafs, which read them.
        /// </summary>
        public EctdTreeNode SelectedNode { get; set; }
        public ISubmission SelectedSubmission { get; set; }
        public LifeCycleCommand Command { get; set; }
        public string CommandText { get; set; }
        public LifecycleLeafLogic()
        {
        }

        /// <summary>
        /// Delegates to the assigned command; with no command it returns an empty list rather than
        /// null.
        /// </summary>
        public List<EctdTreeNode> DoLifecycle()
        {
            if (Command != null)
            {
                return Command.DoLifecycle();
            }
            else
            {
                return new List<EctdTreeNode>();
            }
        }

        /// <summary>
        /// Extensions are created only when the selected node has no parent folder object and the
        /// selected submission's sequence number is at least that of the leaf's own submission. For
        /// example, selecting sequence 3 for a leaf from sequence 1 creates them, while a leaf from
        /// sequence 5 is skipped and the method returns false. The result is true only if the
        /// framework hands back a folder.
        /// </summary>
        public bool CreateNodeExtension()
        {
            IFolderObject folderObject = null;
            if (SelectedNode?.ParentNode?.FolderObject== null)
            {
                if (SelectedSubmission.SequenceNumber >= SelectedNode.LeafObject.Submission.SequenceNumber)
                {
                    FrameworkCommonLogic.CreateNodeExtensions(SelectedSubmission, SelectedNode, true, out folderObject);
                }
            }
            return folderObject != null;
        }

        /// <summary>
        /// Checks the given operation against the current selection by passing it straight to the
        /// framework.
        /// </summary>
        public OperationErrorMessage IsLifeCycleValidWithMultipleLeafs(VELTATIA.TRS.Common.Data.Interface.Enums.Operation operation)
        {
            return FrameworkCommonLogic.IsLifeCycleValidWithMultipleLeafs(SelectedSubmission, SelectedNode, operation);
        }

        /// <summary>
        /// Appends a new ELNEREN-backed leaf to the lifecycle of the leaf with key leafNodeKey. It
        /// returns false with nothing stored when the study ID is already taken, and true once the
        /// leaf is stored, audited and inserted. Exceptions are logged and rethrown.
        /// </summary>
        public async Task<bool> DoLifeCycleAppendForElneren(long applicationKey,long submissionKey, long leafNodeKey)
        {
            bool result = false;
            try
            {
                var trsApplicationLogic = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc();
                var applicationLogic = await GetApplicationFunc.Value.GetApplication(applicationKey);
                // Null when the key matches no submission in the application.
                ISubmission submission = (from x in applicationLogic.Submissions.Cast<ISubmission>() where x.ID == submissionKey select x).FirstOrDefault();
                ILifeCycleFolder lifecycleFolder = null;
                ILeafObject leaf = null;
                IFolderObject folder = null;
                // Resolved first because its IsDuplicateSTFsAllowed setting decides, further down,
                // which scope the study ID check uses.
                FrameworkCommon frameworkCommonLogic = ELNERENFrameworkCommonLogic(submission.ElnerenVersion);
                
                // An empty ELNEREN version falls back to the first DTD not marked outdated, the same
                // rule ELNERENFrameworkCommonLogic applies.
                var elnerenDtdVersion = submission.ElnerenVersion;
                if (string.IsNullOrEmpty(elnerenDtdVersion))
                {
                    elnerenDtdVersion = trsApplicationLogic.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
                }
                IElnerenFuncDtd elnerenFuncDtd = null;
                if (submission != null)
                {
                    // The MEF package for the resolved version supplies the function DTD used for
                    // the template and for creating the ELNEREN; the same package supplies the
                    // leaf-creating DTD further down.
                    elnerenFuncDtd = (trsApplicationLogic.FindElnerenMefPackage(elnerenDtdVersion) as IClientMefPackage).CommonElnerenFuncDtd;
                }
                IEctdTemplate commonElnerenTemplate = null;
                if (elnerenFuncDtd != null)
                {
                    // Template for the injected category's node ID; it is used only when
                    // categories are copied.
                    commonElnerenTemplate = elnerenFuncDtd.GetElnerenTemplate(GetElnerenCategory().TemplateNodeId);
                }
                leaf = applicationLogic.GetLeaf(leafNodeKey);
                EctdTreeNode node = null;
                if (leaf != null)
                {
                    // The tree node for the leaf; its parent node carries both the folder object
                    // and the LifeCycleFolder tag.
                    node= GetApplicationExplorer.Value.GetEctdNode(applicationKey, submissionKey, leaf.ID);
                    if (leaf != null)
                    {
                        folder = node.ParentNode.FolderObject;
                    }
                    if (node != null)
                    {
                        lifecycleFolder = node.ParentNode.Tag as LifeCycleFolder;

                        // A leaf that either lifecycle-folder check flags is set to null here.
                        if (lifecycleFolder.HasDeleteInLifeCycle(leaf) || lifecycleFolder.HasLifeCycleReplaceOrDelete(submission,leaf,false))
                        {
                            leaf = null;
                        }
                    }
                    else
                    {
                        folder = (node.ParentNode.Tag as LifeCycleFolder).FolderVersions.Cast<IFolderObject>().First();
                        string templateNodeId = folder.TemplateNodeID;

                        lifecycleFolder = GetApplicationExplorer.Value.GetLCFolderbyTemplate(node, templateNodeId);
                    }
                }
                lifecycleFolder.GetLifeCycleLeafs(leaf.LifeCycleOrigin);
                var clientElnerenDtd = (trsApplicationLogic.FindElnerenMefPackage(elnerenDtdVersion) as IClientMefPackage).EctdElnerenDtd ;
                var elnerenLogic = clientElnerenDtd.ElnerenLogic();
                // The source ELNEREN attached to the existing leaf; its title, study ID and
                // categories seed the new one.
                var leafElneren = elnerenLogic.GetElneren(leaf);
                // When duplicate STFs are allowed, the study ID only has to be unique within the
                // target folder; otherwise it must be unique across that folder's submission. For
                // example, study X already present in another folder of the same submission blocks
                // the append only in the second case.
                if (frameworkCommonLogic.IsDuplicateSTFsAllowed())
                {
                    if (elnerenLogic.StudyIDExists(folder, leafElneren.StudyID))
                    {
                        return false;
                    }
                }
                else if (elnerenLogic.StudyIDExists(folder.Submission, leafElneren.StudyID))
                {
                    return false;
                }
                IElneren elneren = null;
                if (elnerenFuncDtd != null)
                {
                    // The new ELNEREN is created under the same folder as the source leaf.
                    elneren = elnerenFuncDtd.CreateElneren(folder);
                }
                elneren.Title = leafElneren.Title;
                elneren.StudyID = leafElneren.StudyID;
                // Categories are copied from the source ELNEREN only when this setting reads "true"
                // under StringHelper.Equals.
                var configInfo =  ConfigService.Value.GetConfig("ELNERENContents","Carry Contents For ELNEREN");
                if (configInfo != null && StringHelper.Equals(configInfo.StringValue, "true", true, true, true))
                {
                    elneren.CloneCategories(leafElneren, commonElnerenTemplate);
                }
                ILeafObject appendLeaf = clientElnerenDtd.CreateLeafObjectWithParam(LeafType.Appended);
                if (leaf.Name == leafElneren.DefaultTitle)
                {
                    appendLeaf.Name = appendLeaf.Description = leafElneren.DefaultTitle;
                }
                else
                {
                    appendLeaf.Name = appendLeaf.Description = leaf.Name;
                }
                // The Append operation, ModifiedFile set to the source leaf's ID path and the
                // shared LifeCycleOrigin tie the new leaf into the source leaf's lifecycle.
                appendLeaf.Operation = VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Append;
                appendLeaf.ModifiedFile = leaf.LeafIdPath;
                appendLeaf.LifeCycleOrigin = leaf.LifeCycleOrigin;
                appendLeaf.ParentFolder = folder;
                // Puts the new leaf after every existing leaf in the folder: if the highest sort
                // order is 7, it gets 8.
                appendLeaf.SortOrder = ((LeafObjectCollection)folder.GetLeafNodes()).MaxSortOrder + 1;
                // Groups the leaf under the ELNEREN just created.
                appendLeaf.NodeGroupKey = elneren.ID;
                // The href is prepared first and then copied from xlinkHref. InsertDb runs before
                // the audits, which record appendLeaf.ID.
                appendLeaf.PrepareHref(string.Empty, false);
                appendLeaf.HRef = appendLeaf.xlinkHref;
                appendLeaf.InsertDb();
                // Two audit entries are written against the new leaf: one for the ELNEREN creation
                // with its study ID, and one for the append with the leaf's name and leaf ID.
                serviceHelperLogic.AuditTrailService.Audit(new TrsHistory(appendLeaf.ID,
                            4,
                            "AuditTrail.Leaf.ElnerenCreated.1",
                            new string[] {
                                                            leafElneren.StudyID
                            }));
                //Add another audit trail
                serviceHelperLogic.AuditTrailService.Audit(new TrsHistory(appendLeaf.ID,
                       4,
                       "AuditTrail.LifeCycle.Append.3",
                       new string[] {
                                                appendLeaf.Name,
                                                appendLeaf.LeafID,
                                                "N/A"} //The file name may contain submission object names, N/A to indicated that there is no new document added.
                            ));
                LifeCycleFolder lifeCycelFolder = null;
                // The tree node for the source leaf is fetched again, and node is overwritten with
                // it, for the insertion below.
                var selectedNode = node = GetApplicationExplorer.Value.GetEctdNode(applicationKey, submissionKey, leaf.ID);
                var treeNode = selectedNode;
                // A leaf node uses its parent's LifeCycleFolder tag, and any other node uses its
                // own tag. If no LifeCycleFolder results, the leaf goes straight into the folder
                // object.
                if (selectedNode.IsLeaf)
                {
                    lifeCycelFolder = treeNode.ParentNode.Tag as LifeCycleFolder;
                }
                else
                {
                    lifeCycelFolder = selectedNode.Tag as LifeCycleFolder;
                }
                if (lifeCycelFolder != null)
                {
                    lifeCycelFolder.InsertLeaf(appendLeaf);
                }
                else
                {
                    folder.InsertLeaf(appendLeaf);
                }
                // The explorer is notified last, after the leaf is stored and inserted.
                GetApplicationExplorer.Value.OnElnerenCreated(appendLeaf, elneren.StudyID, submission, applicationLogic);
                result = true;
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so callers see the original exception instead of a false
                // result.
                Log.Error("DoLifeCycleAppendForElneren throw exception",ex);
                throw;
            }
            // The result is already known here; Task.FromResult only wraps it for the await.
            return await Task.FromResult(result) ;
        }

        /// <summary>
        /// Resolves the ELNEREN framework logic for a DTD version, using the first non-outdated DTD
        /// when the version is empty. Returns null when no package matches or it is not of the
        /// expected types.
        /// </summary>
        protected FrameworkCommon ELNERENFrameworkCommonLogic(string elnerenDtdVersion)
        {
            if (string.IsNullOrEmpty(elnerenDtdVersion))
            {
                elnerenDtdVersion = TrsApplication.Value.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
            }
            return ((TrsApplication.Value.FindElnerenMefPackage(elnerenDtdVersion) as IClientMefPackage)?.EctdElnerenDtd
                 as VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.ClientElnerenDtd)
                 ?.ElnerenFrameworkCommonLogic;
        }

        /// <summary>
        /// Only drops the factory. An EctdFrameworkCommon that was already built stays cached and
        /// is still returned by FrameworkCommonLogic.
        /// </summary>
        public void Dispose()
        {
            GetFrameworkCommon = null;
        }
    }
}
