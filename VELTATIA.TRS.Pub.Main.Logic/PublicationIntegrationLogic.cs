/*
 * Builds the data behind a publishing tree view: the applications a user may see, each
 * application's submissions with their regional and ICH template labels, and a summary tree of one
 * submission's metadata. GetApplicationLogic gathers applications either from the full application
 * tree, when the user holds the view-all privilege, or from the user's granted applications.
 * ExpandApplications then turns them into flat nodes with "app-" ids, which SingleExpand parses
 * back to load submissions. The application, granted application, granted submission and template
 * repository collaborators are injected as factories, each called on first use and cached in a
 * field. BindDataSummaryViewLogic and GetMetaDataRecursive walk a submission's node groups into
 * nested SubSummary nodes.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.ICH.Base.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Submission = VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration.Submission;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    public class PublicationIntegrationLogic
    {
        #region Private Fields

        private const string _appKeyPrefix = "app";

        /// <summary>
        /// Prepended to a submission id for its tree node id, so submission 42 becomes "sub42".
        /// </summary>
        private const string _subKeyPrefix = "sub";

        /// <summary>
        /// Appended to a submission id for the id of its regional label node, so submission 42
        /// gives "42regional" while _ichKeySuffix gives "42ich", keeping both child ids distinct.
        /// </summary>
        private const string _regionalKeySuffix = "regional";

        private const string _ichKeySuffix = "ich";

        #endregion Private Fields

        /// <summary>
        /// These caches stay null until the matching property is first read with its factory set;
        /// after that the same instance is returned on every read.
        /// </summary>
        private IEctdApplication _ectdApplication;
        private IGrantedEctdApplication grantedEctdApplication;
        private IGrantedSubmission _grantedSubmission;
        private IDBEctdTemplateRepository _dbEctdTemplateRepository;

        #region INJ
        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Core.Logic.EctdApplicationDependency> ApplicationLogic { get; set; }

        /// <summary>
        /// Reads through two lazies, so the first call creates the dependency and its application
        /// object; it is called again for each submission in SingleExpand and for each ICH root in
        /// BindDataSummaryViewLogic.
        /// </summary>
        public VELTATIA.TRS.Common.Package.Interface.ITrsApplication GetTrsApplication() => ApplicationLogic.Value.TrsApplication.Value;

        /// <summary>
        /// Matches substrings with ordinal, case-sensitive Contains, so "Regional,Ich" yields
        /// Regional | Ich, "regional" yields 0, and null or empty input yields 0.
        /// </summary>
        public Interface.Enums.ModuleBits convertToBitsEnum(string sModulebits)
        {
            Interface.Enums.ModuleBits modulebits = 0;
            if (string.IsNullOrEmpty(sModulebits))
                return modulebits;
            if (!string.IsNullOrEmpty(sModulebits) && sModulebits.Contains("Regional"))
                modulebits |= Interface.Enums.ModuleBits.Regional;
            if (!string.IsNullOrEmpty(sModulebits) && sModulebits.Contains("Ich"))
                modulebits |= Interface.Enums.ModuleBits.Ich;
            return modulebits;
        }

        /// <summary>
        /// The factory serves two purposes: it resolves the cached EctdApplication below, and it is
        /// called directly to create a fresh application for each tree row in GetApplicationLogic
        /// and to reach GetApplication and Open elsewhere.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationService { get; set; }

        /// <summary>
        /// IEctdApplication interface reference. This reference cannot be initialized through constructor because of
        /// circular dependency of IEctdApplicaiton and IEctdApplicationVariables interfaces.
        /// </summary>
        protected IEctdApplication EctdApplication
        {
            get
            {
                // The factory runs at most once while it returns a non-null value; with no factory
                // injected the property returns null.
                if (_ectdApplication == null && GetEctdApplicationService != null)
                {
                    _ectdApplication = GetEctdApplicationService();
                }
                return _ectdApplication;
            }
        }

        [Dependency]
        public Func<IGrantedEctdApplication> GetGrantedEctdApplication { get; set; }

        /// <summary>
        /// IGrantedEctdApplication interface reference, resolved on first use.
        /// </summary>
        protected IGrantedEctdApplication GrantedEctdApplication
        {
            get
            {
                if (grantedEctdApplication == null && GetGrantedEctdApplication != null)
                {
                    grantedEctdApplication = GetGrantedEctdApplication();
                }
                return grantedEctdApplication;
            }
        }

        [Dependency]
        public Func<IGrantedSubmission> GetGrantedSubmission { get; set; }

        private IGrantedSubmission GrantedSubmission
        {
            get
            {
                if (_grantedSubmission == null && GetGrantedSubmission != null)
                    _grantedSubmission = GetGrantedSubmission();
                return _grantedSubmission;
            }
        }

        [Dependency]
        public Func<IDBEctdTemplateRepository> GetDBEctdTemplateRepository { get; set; }

        /// <summary>
        /// Gets the repository for ECTD templates.
        /// </summary>
        private IDBEctdTemplateRepository DBEctdTemplateRepository
        {
            get
            {
                if (_dbEctdTemplateRepository == null && GetDBEctdTemplateRepository != null)
                    _dbEctdTemplateRepository = GetDBEctdTemplateRepository();
                return _dbEctdTemplateRepository;
            }
        }

        #endregion INJ

        #region GetApplicationsForRegion

        /// <summary>
        /// Gets all the ectd Applications for Publish
        /// </summary>
        /// <param name="region">The region.</param>
        /// <returns></returns>
        public async Task<Applications> GetApplicationLogic(string region, IServiceHelper serviceHelper, System.Threading.CancellationToken token)
        {
            serviceHelper.TemplateManager.RefreshCacheAsync();
            IList<IEctdApplication> ectdApplicationList = new List<IEctdApplication>();
            IUser currentUser = serviceHelper.LoginService.User;
            // Privileges are combined for "DEFAULT" with product 2 here, while SingleExpand uses
            // the current user's ProductId.
            IPrivileges userPrivilege = currentUser.GetCombinedPrivileges("DEFAULT", "", 2L);
            bool viewAllEctds = userPrivilege.GetPrivilege(AdminPrivileges.View_All_Ectds);

            // The literal text "null" stands for no region. The first distinct upper-cased region
            // name from the configured DTD infos replaces it, and if there is none, region stays
            // null and the tree query receives "".
            if (region == "null")
            {
                region = GetTrsApplication().RegionDtdInfos?.Select(t => t?.RegionName.ToUpper()).Distinct().FirstOrDefault();
            }

            // Users with View_All_Ectds get every application in the region tree; others get only
            // applications granted to them.
            if (viewAllEctds)
            {
                DataSet dsData = EctdApplication.GetEctdApplicationTree(true, region ?? "");
                DataRowCollection applicationRows = dsData.Tables[0].Rows;
                // An application key can appear in several tree rows, and only its first row is
                // used; that row fills a fresh application from the applicationkey,
                // applicationname and creationdate columns.
                foreach (DataRow row in applicationRows)
                {
                    // Cancellation returns an empty Applications and discards the applications
                    // gathered so far.
                    if (token.IsCancellationRequested)
                    {
                        return await Task.FromResult(new Applications());
                    }
                    if (ectdApplicationList.Any(a => a.ID == Convert.ToInt64(row["applicationkey"])))
                        continue;
                    IEctdApplication app = GetEctdApplicationService();
                    app.ID = Convert.ToInt64(row["applicationkey"]);
                    app.Name = Convert.ToString(row["applicationname"]);
                    app.DataModel.CreationDate = Convert.ToDateTime(row["creationdate"]);
                    ectdApplicationList.Add(app);
                }
            }
            else
            {
                // The injected instance is cast to the concrete GrantedEctdApplication to reach
                // the by-region lookup. Granted entries that repeat an application ID are skipped,
                // as in the branch above.
                GrantedEctdApplicationCollection grantedApplications = (GrantedEctdApplication as GrantedEctdApplication).GetGrantedApplicationsByRegions(currentUser, true, region) as GrantedEctdApplicationCollection;
                foreach (IGrantedEctdApplication gApp in grantedApplications)
                {
                    if (token.IsCancellationRequested)
                    {
                        return await Task.FromResult(new Applications());
                    }
                    if (ectdApplicationList.Any(a => a.ID == gApp.Application.ID))
                        continue;
                    ectdApplicationList.Add(gApp.Application);
                }
            }
            // Applications keep the order in which they were first met in the rows or grants.
            return await Task.FromResult(await ExpandApplications(ectdApplicationList));
        }

        /// <summary>
        /// Produces one childless node per application, in input order. An application "Alpha" with
        /// ID 7 gets Id "app-7" and Name "Alpha (creation date text)", and SingleExpand later
        /// strips "app-" to recover 7.
        /// </summary>
        public async Task<Applications> ExpandApplications(IList<IEctdApplication> applications)
        {
            Applications treeApplications = new Applications();
            List<Submission> subs = new List<Submission>();
            foreach (IEctdApplication app in applications)
            {
                treeApplications.ListApplication.Add(new Application { Name = string.Format("{0} ({1})", app.Name, app.DataModel.CreationDate.ToString()), Id = "app-" + app.ID.ToString(), Description = app.Description });
            }
            return await Task.FromResult(treeApplications);
        }
        /// <summary>
        /// "single" expands only the first node in the list, and "all" expands each non-null node
        /// in order. The input nodes themselves get their Children replaced and are added to the
        /// result, and any other type value returns an empty result.
        /// </summary>
        public async Task<Applications> ExpandApplicationsLogic(TreeApplication treeApplication, IServiceHelper serviceHelper, System.Threading.CancellationToken cancel)
        {
            Applications apps = new Applications();
            switch (treeApplication.type)
            {
                case "single":
                    Application application = treeApplication.ListApplication.ListApplication.FirstOrDefault();
                    if (application != null)
                    {
                        Application childr = await SingleExpand(application, serviceHelper);
                        application.Children = childr.Children;
                        apps.ListApplication.Add(application);
                    }
                    break;

                case "all":
                    foreach (Application ap in treeApplication.ListApplication.ListApplication)
                    {
                        // When cancelled, the nodes expanded so far are returned rather than an
                        // empty result.
                        if (cancel.IsCancellationRequested)
                        {
                            return await Task.FromResult(apps);
                        }
                        if (ap != null)
                        {
                            Application children = await SingleExpand(ap, serviceHelper);
                            ap.Children = children.Children;
                            apps.ListApplication.Add(ap);
                        }
                    }
                    break;
            }
            return await Task.FromResult(apps);
        }

        /// <summary>
        /// Returns a new Application whose only set member is Children; callers copy those children
        /// onto their own node. Each child is a submission node holding up to two metadata label
        /// nodes.
        /// </summary>
        public async Task<Application> SingleExpand(Application appl, IServiceHelper serviceHelper)
        {
            Application app = new Application();
            List<Submission> subs = new List<Submission>();
            IUser currentUser = serviceHelper.LoginService.User;
            IPrivileges userPrivilege = currentUser.GetCombinedPrivileges("DEFAULT", "", currentUser.ProductId);
            bool viewAllEctds = userPrivilege.GetPrivilege(AdminPrivileges.View_All_Ectds);
            long appid = 0;
            // "app-12" becomes "12" and then 12; text that does not parse leaves appid at 0, which
            // is then passed to GetApplication.
            Int64.TryParse(appl.Id.Replace("app-", "").Trim(), out appid);

            IEctdApplication application = GetEctdApplicationService().GetApplication(appid);
            SubmissionCollection subCollection = null;
            // Without view-all, submissions come from the granted-submission lookup, and the loop
            // below also drops each one whose own privileges lack View.
            if (viewAllEctds)
            {
                subCollection = application.GetSubmisisons(application.Name) as SubmissionCollection;
            }
            else
            {
                subCollection = (GrantedSubmission.GetSubmissionsWithCombinedPrivilge(currentUser, application)) as SubmissionCollection;
            }
            foreach (ISubmission sub in subCollection)
            {
                if (!viewAllEctds)
                {
                    if (!sub.Privileges.GetPrivilege(AccessPrivileges.View))
                        continue;
                }
                // A submission is left out when its version is listed as an outdated DTD for its
                // region, with region names matched case-insensitively. For example, a submission
                // with region "eu" and version "1.4" is skipped if an "EU" entry marks "1.4"
                // outdated.
                var regionDtdInfos = GetTrsApplication().RegionDtdInfos;

                // Retrieve a list of outdated DTD versions from the regionDtdInfos collection.
                var outdatedDtDs = regionDtdInfos
                    .Where(r => r.RegionName.Equals(sub.Region, StringComparison.OrdinalIgnoreCase))
                    .Where(t => t.IsOutdatedDTD)
                    .Select(v => v.RegionDTDVersion)
                    .ToList();

                if (outdatedDtDs.Contains(sub.Version))
                    continue;
                List<MetaDataName> metadata = new List<MetaDataName>();
                // The regional label node is added only when the template repository returns both
                // a type and a version; the ICH node below follows the same rule, so a submission
                // may have zero, one or two children.
                string region = GetRegionalIchString(sub.ID, "REGIONAL");
                if (region != null)
                {
                    MetaDataName regionalNode = new MetaDataName();
                    regionalNode.Name = region;
                    regionalNode.Id = sub.ID.ToString() + _regionalKeySuffix;
                    regionalNode.SubmissionId = sub.ID.ToString();
                    regionalNode.SubmissionName = sub.Name;
                    regionalNode.ApplicationId = appid.ToString();
                    regionalNode.ApplicationName = application.Name;
                    regionalNode.IsRegional = true;
                    metadata.Add(regionalNode);
                }

                string ich = GetRegionalIchString(sub.ID, "ICH");
                if (ich != null)
                {
                    MetaDataName ichNode = new MetaDataName();
                    ichNode.Name = ich;
                    ichNode.Id = sub.ID.ToString() + _ichKeySuffix;
                    ichNode.SubmissionId = sub.ID.ToString();
                    ichNode.SubmissionName = sub.Name;
                    ichNode.ApplicationId = appid.ToString();
                    ichNode.ApplicationName = application.Name;
                    ichNode.IsRegional = false;
                    metadata.Add(ichNode);
                }

                // A submission with ID 42 becomes Id "sub42", with children "42regional" and
                // "42ich" when present.
                subs.Add(new Submission
                {
                    Name = sub.Name,
                    Id = _subKeyPrefix + Convert.ToString(sub.ID),
                    ApplicationId = application.ID.ToString(),
                    Children = metadata,
                });
            }
            app.Children = subs;
            return await Task.FromResult(app);
        }

        /// <summary>
        /// Reads only the first row of template info for the submission and category, and returns
        /// the upper-cased type, a space and the version, so type "eu" and version "3.0" give "EU
        /// 3.0". It returns null when there is no table, no row, or either column is not a string,
        /// since a DBNull value turns into null through the as cast.
        /// </summary>
        public string GetRegionalIchString(long subId, string category)
        {
            string type = null;
            string version = null;

            DataRowCollection resultSet = DBEctdTemplateRepository.GetTemplateInfo(subId, category)?.Rows;

            if (resultSet?.Count > 0)
            {
                type = resultSet[0]["Type"] as string;
                version = resultSet[0]["Version"] as string;
            }

            if (type == null || version == null)
            {
                return null;
            }
            else
            {
                return type.ToUpper() + " " + version;
            }
        }

        #endregion GetApplicationsForRegion

        #region SubmissionSummaryViewLogic

        /// <summary>
        /// Builds the summary tree for the submission whose name equals selectedSubName exactly.
        /// The root always has Id "AppId" and an empty name. When a submission matches, the
        /// destination node is its first child; otherwise the root has no children.
        /// </summary>
        public async Task<SubSummary> BindDataSummaryViewLogic(long applicationId, string selectedSubName = null)
        {
            // This root is returned whether or not a submission matches; the fixed Id "AppId"
            // identifies the root to callers.
            SubSummary subSummary = new SubSummary();
            subSummary.Id = "AppId";
            subSummary.Name = string.Empty;
            ISubmission sub = null;
            IEctdApplication app = GetEctdApplicationService().Open(applicationId, false, false);
            SubmissionCollection submissionCollection = app.AllSubmissions as SubmissionCollection;
            if (submissionCollection != null)
            {
                // Matching uses exact, case-sensitive Equals and stops at the first hit. A null
                // name or a collection that is not a SubmissionCollection leaves sub null, so the
                // empty root is returned.
                if (selectedSubName != null)
                {
                    foreach (ISubmission subItem in app.AllSubmissions)
                    {
                        if (subItem.Name.Equals(selectedSubName))
                        {
                            sub = subItem;
                            break;
                        }
                    }
                }
            }
            if (sub == null)
            {
                return await Task.FromResult(subSummary);
            }
            SubSummary destLocNode = new SubSummary();
            // Every summary node gets a new GUID, so ids differ on each call and cannot identify
            // the same node across two builds.
            destLocNode.Id = Guid.NewGuid().ToString();
            destLocNode.Name = "Destination Location : [ " + sub.Destination + " ]";
            subSummary.Children.Add(destLocNode);
            // REGIONAL roots put their non-deleted METADATA children directly under the root, and
            // ICH roots add up to four headed sections. Roots of any other category add nothing.
            foreach (INodeGroup ngRoot in sub.RootNodeGroup.NodeGroups)
            {
                if (ngRoot.Template.Category == "REGIONAL")
                {
                    foreach (INodeGroup ng in ngRoot.NodeGroups)
                    {
                        if (ng.DataModel.IsDeleted == 1)
                        {
                            continue;
                        }
                        else if (ng.Template.Category == "METADATA")
                        {
                            GetMetaDataRecursive(ng, null, subSummary);
                        }
                    }
                }
                else if (ngRoot.Template.Category == "ICH")
                {
                    // The ICH template version selects the package whose summary logic supplies
                    // the template node ids for the four sections searched below.
                    ITemplateNodeId templateNodeId = ((IClientMefPackage)GetTrsApplication().FindIchMefPackage(ngRoot.Template.Version)).PubAppSummaryLogic.TemplateNodeId;
                    NodeGroupCollection nodeGroups = ngRoot.FindChildrenByTemplateNodeID(templateNodeId.IchM32S) as NodeGroupCollection;
                    // A heading is added only when matching node groups exist, and each group is
                    // then expanded beneath it. Headings appear in the order drug substances, drug
                    // products, indications, novel excipients.
                    if (nodeGroups.Count > 0)
                    {
                        SubSummary node = new SubSummary();
                        node.Name = "Drug Substances";
                        node.Id = Guid.NewGuid().ToString();
                        subSummary.Children.Add(node);
                        foreach (INodeGroup ng in nodeGroups)
                        {
                            GetMetaDataRecursive(ng, node, subSummary);
                        }
                    }

                    nodeGroups = ngRoot.FindChildrenByTemplateNodeID(templateNodeId.IchM32P) as NodeGroupCollection;
                    if (nodeGroups.Count > 0)
                    {
                        SubSummary node = new SubSummary();
                        node.Name = "Drug Products";
                        node.Id = Guid.NewGuid().ToString();
                        subSummary.Children.Add(node);
                        foreach (INodeGroup ng in nodeGroups)
                        {
                            GetMetaDataRecursive(ng, node, subSummary);
                        }
                    }

                    nodeGroups = ngRoot.FindChildrenByTemplateNodeID(templateNodeId.IchM535) as NodeGroupCollection;
                    if (nodeGroups.Count > 0)
                    {
                        SubSummary node = new SubSummary();
                        node.Name = "Indications";
                        node.Id = Guid.NewGuid().ToString();
                        subSummary.Children.Add(node);
                        foreach (INodeGroup ng in nodeGroups)
                        {
                            GetMetaDataRecursive(ng, node, subSummary);
                        }
                    }

                    nodeGroups = ngRoot.FindChildrenByTemplateNodeID(templateNodeId.IchM32A3) as NodeGroupCollection;
                    if (nodeGroups.Count > 0)
                    {
                        SubSummary node = new SubSummary();
                        node.Name = "Novel Excipients";
                        node.Id = Guid.NewGuid().ToString();
                        subSummary.Children.Add(node);
                        foreach (INodeGroup ng in nodeGroups)
                        {
                            GetMetaDataRecursive(ng, node, subSummary);
                        }
                    }
                }
            }
            return await Task.FromResult(subSummary);
        }

        /// <summary>
        /// Adds a node named by the template title, placed under parentNode or directly under
        /// application when parentNode is null, and then folds in the node group's properties. A
        /// property whose name equals the current node name, ignoring case, appends its value, so
        /// title "Substance" with Substance=Aspirin gives "Substance : Aspirin". Attributes are
        /// appended as " [name : value]", and any other property becomes a child node "name :
        /// value".
        /// </summary>
        public void GetMetaDataRecursive(INodeGroup nodeGroup, SubSummary parentNode, SubSummary application)
        {
            SubSummary node = new SubSummary();
            node.Name = nodeGroup.Template.Title;
            if (parentNode == null)
            {
                application.Children.Add(node);
                node.Id = Guid.NewGuid().ToString();
            }
            else
            {
                parentNode.Children.Add(node);
                node.Id = Guid.NewGuid().ToString();
            }
            foreach (IMetaData metaData in nodeGroup.Properties)
            {
                // The comparison is against the name as extended so far, so once a value or
                // attribute has been appended, a later property named like the title becomes a
                // child node instead.
                if (string.Compare(node.Name, metaData.Name, true) == 0)
                {
                    node.Name += string.Format(" : {0}", metaData.Value);
                }
                else if (metaData.IsAttribute())
                {
                    node.Name += string.Format(" [{0} : {1}]", metaData.Name, metaData.Value);
                }
                else
                {
                    SubSummary metaNode = new SubSummary();
                    metaNode.Id = Guid.NewGuid().ToString();
                    metaNode.Name = metaData.Name + " : " + metaData.Value;
                    node.Children.Add(metaNode);
                }
            }
            // Recursion continues into each child that is not deleted, is not of type "NODE
            // EXTENSION", and has category METADATA or NODEGROUP, so the summary's depth follows
            // the node-group tree.
            foreach (INodeGroup ng in nodeGroup.NodeGroups)
            {
                if (ng.DataModel.IsDeleted == 1)
                {
                    continue;
                }
                else if (ng.Template.Type != "NODE EXTENSION" && (ng.Template.Category == "METADATA" || ng.Template.Category == "NODEGROUP"))
                    GetMetaDataRecursive(ng, node, application);
            }
        }

        #endregion SubmissionSummaryViewLogic

    }
}
