/*
 * Manages saved filters over the eCTD submission tree. LoadTree turns the chosen regional and ICH
 * template XML into a CustomFilterNode tree and sets Checked on nodes whose template node id is
 * already stored for the filter. The client changes those flags, and SaveFilterNodes walks the
 * tree back to insert or delete one filter node row per template node id. The other public methods
 * list templates, list the filters the user may see, check filter names, and create, rename or
 * delete filters. Every public method except LoadTree logs and rethrows any exception.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Configuration;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Xml;
using log4net;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Helper;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.API.Core.Models;




namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class CustomFilter : BaseLogic
    {
        #region Private Fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IObjectGenerator _objectGenerator;

        #endregion
        #region Properties
        
        [global::Unity.Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }
        [global::Unity.Dependency]
        public Func<ICustomFilter> GetCustomFilter { get; set; }
        [global::Unity.Dependency]
        public Func<IFilterNode> GetFilterNode { get; set; }
        /// <summary>
        /// Separate from GetFilterNode: this factory supplies the blank entity that
        /// SaveFilterNodeInDb fills in and inserts, while GetFilterNode is used for queries and
        /// bulk deletes.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IFilterNode> CreateFilterNode { get; set; }
        [global::Unity.Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                // The factory is invoked once to test for null and again to get the instance kept
                // in _objectGenerator, so it is only called again on later reads while no instance
                // is cached.
                if (_objectGenerator == null && CreateObjectGenerator.Invoke() != null)
                {
                    _objectGenerator = CreateObjectGenerator.Invoke() as IObjectGenerator;
                }
                return _objectGenerator;
            }
        }
        #endregion

        #region Public Methods

        public async Task<IEnumerable<EctdTemplateModel>> GetAllEctdTemplates()
        {
            try
            {
                ITemplateManager templateManager = GetServiceHelper().TemplateManager;
                var ectdTemplateModelList = new List<EctdTemplateModel>();
                foreach (var ectdTemplate in templateManager.GetAllEctdTemplates())
                {
                    ectdTemplateModelList.Add(IEctdTemplate2EctdTemplateModel(ectdTemplate));
                }
                return await Task.FromResult(ectdTemplateModelList);
            }
            catch (Exception ex)
            {
                Log.Error("GetAllEctdTemplates throws error: ", ex);
                throw;
            }
        }

        public async Task<List<CustomFilterModel>> LoadFilters(bool showPublic)
        {
            try
            {
                var customFilterModelList = new List<CustomFilterModel>();
                /* loads the filters for currently logged in user */
                var svcHelper = GetServiceHelper();
                // Privileges are combined for the "DEFAULT" context with an empty second argument
                // and the current product, the same call LoadPrivilege makes.
                var privileges = svcHelper.LoginService.User.GetCombinedPrivileges("DEFAULT", "", LoggedinUser.ProductId);
                var hasPrivilege = privileges.GetPrivilege(AdminPrivileges.ApplicationAdmin);
                var filters = GetCustomFilter().GetCustomFilters(svcHelper.LoginService.User.ID);
                if (filters != null)
                {
                    foreach (ICustomFilter customFilter in filters)
                    {
                        // A filter owned by the user is always listed. Any other filter is listed
                        // only when it is public, the caller asked for public filters and the user
                        // holds ApplicationAdmin. Example: a public filter owned by someone else
                        // is left out when showPublic is false, even for an administrator.
                        if (customFilter.UserKey == svcHelper.LoginService.User.ID)
                        {
                            customFilterModelList.Add(ICustomFilter2CustomFilterModel(customFilter, LoggedinUser.ID));
                        }
                        else
                        {
                            if (customFilter.IsPublic && showPublic && hasPrivilege)
                            {
                                customFilterModelList.Add(ICustomFilter2CustomFilterModel(customFilter, LoggedinUser.ID));
                            }
                        }
                    }
                }
                return await Task.FromResult(customFilterModelList);
            }
            catch (Exception ex)
            {
                Log.Error("LoadFilters throws error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Name comparison ignores case by lowering both sides, and only filters returned for the
        /// logged-in user are searched. A selectedFilterId of 0 means a new filter, so any match
        /// counts. Otherwise a match with that same id is ignored, so keeping a filter's own name
        /// passes. Example with stored filter 5 named "Quality": ("quality", 0) gives true,
        /// ("quality", 5) gives false, ("quality", 7) gives true.
        /// </summary>
        public async Task<bool> CheckFilterAlreadyExist(string filterName, long selectedFilterId)
        {
            try
            {
                var filters = GetCustomFilter().GetCustomFilters(LoggedinUser.ID) as CustomFilterCollection;
                if (filters != null)
                {
                    foreach (ICustomFilter customFilter in filters)
                    {
                        if (customFilter.Name.ToLower() == filterName.ToLower())
                        {
                            if (selectedFilterId == 0)
                            {
                                return await Task.FromResult(true);
                            }
                            else if (selectedFilterId != customFilter.ID)
                            {
                                return await Task.FromResult(true);
                            }
                        }
                    }
                }
                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Log.Error("CheckFilterAlreadyExist throws error: ", ex);
                throw;
            }
        }

        public async Task<CustomFilterNode> LoadTree(long regionalId, long ichId, long filterId)
        {
            // Both template ids are needed to build anything, so a zero in either gives an empty
            // root with no Children.
            if (regionalId == 0 || ichId == 0)
            {
                return await Task.FromResult(new CustomFilterNode());
            }

            var templates = GetServiceHelper().TemplateManager.GetAllEctdTemplates();
            var filterNodesList = new FilterNodeCollection();
            // With filterId 0 the collection stays empty, so no node comes back checked.
            if (filterId != 0)
            {
                filterNodesList = GetFilterNode().GetFilterNodes(filterId) as FilterNodeCollection;
            }
            // An id not among the templates gives an empty string, which LoadXml rejects with an
            // XmlException.
            var regionalTemplate = GetRegionalTemplate(regionalId, templates);
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(regionalTemplate);
            var bodyNode = xmlDoc.SelectSingleNode("//body");
            var tree = new CustomFilterNode();
            if (ichId != 0)
            {
                // The regional body is added first and the ICH body second, both as top-level
                // children of the same root. Template holders in the ICH document must be filled
                // by MergeTemplateHolders before its body is read, or their content would not
                // appear in the tree.
                PopulateTree(bodyNode, filterNodesList, tree, templates, regionalId);
                var ichTemplate = GetIchTemplate(ichId, templates);
                xmlDoc.LoadXml(ichTemplate);
                MergeTemplateHolders(xmlDoc, templates, ichId, regionalId);
                bodyNode = xmlDoc.SelectSingleNode("//body");
                PopulateTree(bodyNode, filterNodesList, tree, templates, regionalId);
            }
            return await Task.FromResult(tree);
        }

        /// <summary>
        /// Reads only element children of the given body as top-level nodes; each needs title and
        /// templatenodeid attributes. Their descendants are built by RecCreateTree.
        /// </summary>
        private void PopulateTree(XmlNode parentNode, FilterNodeCollection filterNodesList,
                                    CustomFilterNode tree, IEnumerable<IEctdTemplate> templates, long regionalId)
        {
            foreach (XmlNode child in parentNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    var trsNode = new CustomFilterNode();
                    trsNode.Title = child.Attributes["title"].Value;
                    var templateNodeId = child.Attributes["templatenodeid"].Value;
                    trsNode.TemplateNodeId = templateNodeId;
                    if (filterNodesList != null && filterNodesList.ContainsID(templateNodeId))
                    {
                        trsNode.Checked = true;
                    }
                    if (tree.Children == null)
                    {
                        tree.Children = new List<CustomFilterNode>();
                    }
                    tree.Children.Add(trsNode);
                    RecCreateTree(child, trsNode, filterNodesList, templates, regionalId);
                }
            }
        }

        /// <summary>
        /// Adds every child of xmlNode under treeNode depth-first, copying title and templatenodeid
        /// and setting Checked when the stored filter nodes contain that id. The galenic-form node
        /// is handled as a special case.
        /// </summary>
        private void RecCreateTree(XmlNode xmlNode, CustomFilterNode treeNode, FilterNodeCollection filterNodesList, IEnumerable<IEctdTemplate> templates, long regionalId)
        {
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                var templateNodeId = childNode.Attributes["templatenodeid"].Value;
                var trsNode = new CustomFilterNode();
                trsNode.Title = childNode.Attributes["title"].Value;
                trsNode.TemplateNodeId = templateNodeId;
                if (filterNodesList != null && filterNodesList.ContainsID(templateNodeId))
                {
                    trsNode.Checked = true;
                }
                // An empty galenic-form node is added and filled from a sub-template by
                // CreateGalenicFormTree. A galenic-form node that already has children is not
                // added itself: its children are attached straight to treeNode. Example: regional
                // <a><ch-m1-galenic-form><b/></ch-m1-galenic-form></a> gives a with child b.
                if (templateNodeId == "ch-m1-galenic-form")
                {
                    if (childNode.ChildNodes.Count < 1)
                    {
                        if (treeNode.Children == null)
                        {
                            treeNode.Children = new List<CustomFilterNode>();
                        }
                        treeNode.Children.Add(trsNode);
                        CreateGalenicFormTree(trsNode, templateNodeId, filterNodesList, templates, regionalId);
                    }
                    else
                    {
                        RecCreateTree(childNode, treeNode, filterNodesList, templates, regionalId);
                    }
                }
                else
                {
                    if (treeNode.Children == null)
                    {
                        treeNode.Children = new List<CustomFilterNode>();
                    }
                    treeNode.Children.Add(trsNode);
                    RecCreateTree(childNode, trsNode, filterNodesList, templates, regionalId);
                }


            }
        }
        /// <summary>
        /// Finds the regional template by id, then takes the first template whose
        /// ParentTemplateNodeID equals the node's id and whose Parent has the same Type and Version
        /// as that regional template. That template's body is then added beneath treeNode. If the
        /// regional template or a match is missing, the node stays a leaf.
        /// </summary>
        private void CreateGalenicFormTree(CustomFilterNode treeNode, string templateNodeId, FilterNodeCollection filterNodesList, IEnumerable<IEctdTemplate> templates, long regionalId)
        {
            IEctdTemplate ectdTemplate = null;
            IEctdTemplate regionalTemplate = templates.FirstOrDefault((IEctdTemplate t) => t.ID == regionalId);
            if (regionalTemplate==null)
            {
                return;
            }
            else
            {
                foreach (var temp in templates)
                {
                    if (temp.ParentTemplateNodeID == templateNodeId && temp.Parent!=null && 
                        temp.Parent.Type==regionalTemplate.Type && temp.Parent.Version==regionalTemplate.Version)
                    {
                        ectdTemplate = temp;

                        break;
                    }
                }
            }
          
            if (ectdTemplate != null)
            { 
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(ectdTemplate.TemplateXml);
                var bodyNode = xmlDoc.SelectSingleNode("//body");
                RecCreateTree(bodyNode, treeNode, filterNodesList, templates, regionalId);
            }
        }

        /// <summary>
        /// Fills every templateholder element of the ICH document with a copy of the content of the
        /// ICH template body whose first child has the same templatenodeid. It works in two stages:
        /// first collect the candidate content, then fill holders until no unfilled one is left.
        /// </summary>
        private void MergeTemplateHolders(XmlDocument ichDoc, IEnumerable<IEctdTemplate> templates, long ichId, long regionalId)
        {
            var templateNodesToInsert = new Hashtable();
            var ichTemplateDoc = new XmlDocument();

            // Which template Type counts as the ICH source depends on configuration keyed by the
            // regional template's Type and Version, with "ICH" passed as the last argument. "ICH"
            // is also kept when the regional id is not found.
            var ichTemplateRef = "ICH";
            var regionTemplate = templates.FirstOrDefault((IEctdTemplate t) => t.ID == regionalId);
            if (regionTemplate != null)
            {
                ichTemplateRef = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", regionTemplate.Type, regionTemplate.Version, "ICH");
            }

            foreach (var item in templates)
            {
                var ichTemplate = templates.FirstOrDefault((IEctdTemplate t) => t.ID == ichId);
                // Only templates of the configured Type and the same Version as the selected ICH
                // template qualify. Each contributes the first child of its body, keyed by that
                // child's templatenodeid; for a repeated key the first template in the list wins.
                if (ichTemplate != null && item.Type == ichTemplateRef && item.Version == ichTemplate.Version)
                {
                    ichTemplateDoc.LoadXml(item.TemplateXml);
                    var ichTemplateBody = ichTemplateDoc.SelectSingleNode("//body");
                    if (ichTemplateBody != null)
                    {
                        var templateNodeId = ichTemplateBody.FirstChild.Attributes["templatenodeid"].Value;
                        if (!templateNodesToInsert.ContainsKey(templateNodeId))
                        {
                            templateNodesToInsert.Add(templateNodeId, ichTemplateBody.FirstChild);
                        }
                    }
                }
            }

            var changesMade = true;

            // Imported content can itself contain templateholder elements, so the document is
            // searched again after each pass. The loop ends after a pass in which every holder
            // already had the processed attribute.
            while (changesMade)
            {
                changesMade = false;

                foreach (XmlNode templateHolderNode in ichDoc.SelectNodes("//*[@nodetype='templateholder']"))
                {
                    if (templateHolderNode.Attributes["processed"] != null)
                    {
                        continue;
                    }
                    // Each holder is marked processed before it is filled, and also when no
                    // content has its id. This is what keeps a holder from being counted again on
                    // the next pass.
                    changesMade = true;
                    var templateNodeId = templateHolderNode.Attributes["templatenodeid"].Value;
                    var templateNodeToInsert = templateNodesToInsert[templateNodeId] as XmlNode;
                    var processedAttr = templateHolderNode.OwnerDocument.CreateAttribute("processed");
                    processedAttr.Value = "true";
                    templateHolderNode.Attributes.Append(processedAttr);
                    if (templateNodeToInsert != null)
                    {
                        // Children are imported with deep copies into the ICH document; the holder
                        // element itself stays and becomes their parent in the tree.
                        foreach (XmlNode childNode in templateNodeToInsert.ChildNodes)
                        {
                            templateHolderNode.AppendChild(ichDoc.ImportNode(childNode, true));
                        }
                    }
                }
            }
        }

        private string GetIchTemplate(long ichId, IEnumerable<IEctdTemplate> templates)
        {
            var ichtemplate = templates.FirstOrDefault((IEctdTemplate e) => e.ID == ichId);
            if (ichtemplate != null)
            {
                return ichtemplate.TemplateXml;
            }
            return string.Empty;
        }

        private string GetRegionalTemplate(long templateId, IEnumerable<IEctdTemplate> templates)
        {
            var regionalTemplate = templates.FirstOrDefault((IEctdTemplate e) => e.ID == templateId);
            if (regionalTemplate != null)
            {
                return regionalTemplate.TemplateXml;
            }
            return string.Empty;
        }
        #endregion

        #region Model mappings
        private EctdTemplateModel IEctdTemplate2EctdTemplateModel(IEctdTemplate ectdTemplate)
        {
            var ectdTemplateModel = new EctdTemplateModel
            {
                Category = ectdTemplate.Category,
                Id = ectdTemplate.ID,
                Type = ectdTemplate.Type,
                Version = ectdTemplate.Version,
                Name = ectdTemplate.Name
            };
            return ectdTemplateModel;
        }

        /// <summary>
        /// IsCurrentUserCanAccess is true only when the filter's owner is the given user, so public
        /// filters of other users come back read-only for the caller.
        /// </summary>
        private CustomFilterModel ICustomFilter2CustomFilterModel(ICustomFilter customFilter, long currentUserId)
        {
            var customFilterModel = new CustomFilterModel
            {
                CustomFilterKey = customFilter.ID,
                CustomFilterName = customFilter.Name,
                IchTemplateKey = customFilter.ICHKey,
                IsCurrentUserCanAccess = (customFilter.UserKey == currentUserId),
                UserKey = customFilter.UserKey,
                IsPublic = customFilter.IsPublic,
                RegionalTemplateKey = customFilter.RegionalKey
            };
            return customFilterModel;
        }
        #endregion

        public async Task<bool> LoadPrivilege()
        {
            try
            {
                var svcHelper = GetServiceHelper();
                var privileges = svcHelper.LoginService.User.GetCombinedPrivileges("DEFAULT", "", LoggedinUser.ProductId);
                // Without a privileges object the user is treated as not an ApplicationAdmin,
                // rather than failing.
                if (privileges == null)
                {
                    return await Task.FromResult(false);
                }
                return await Task.FromResult(privileges.GetPrivilege(AdminPrivileges.ApplicationAdmin));
            }
            catch (Exception ex)
            {
                Log.Error("LoadPrivilege throws error: ", ex);
                throw;
            }
        }
        public async Task<bool> DeleteCustomFilter(long filterId)
        {
            try
            {
                // Only a concrete CustomFilter from the lookup counts; anything else, including
                // null, gives false with nothing deleted. The filter's nodes are deleted before
                // the filter row.
                var customFilter = GetCustomFilter().GetCustomFilter(filterId) as VELTATIA.TRS.Common.Region.Core.Base.Logic.CustomFilter;
                if (customFilter != null)
                {
                    GetFilterNode().DeleteAll(customFilter.ID);
                    customFilter.DeleteDb();
                    return await Task.FromResult(true);
                }
                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteCustomFilter throws error: ", ex);
                throw;
            }
        }

        public async Task<CustomFilterModel> SaveFilter(CustomFilterModel model)
        {
            try
            {
                var filter = GetCustomFilter();
                // The owner is always the logged-in user, whatever UserKey the model holds. The
                // returned model is built from the entity after InsertDb, so its key is the ID the
                // entity holds then.
                filter.UserKey = LoggedinUser.ID;
                filter.ICHKey = model.IchTemplateKey;
                filter.RegionalKey = model.RegionalTemplateKey;
                filter.Name = model.CustomFilterName;
                filter.IsPublic = model.IsPublic;
                filter.InsertDb();
                return await Task.FromResult(ICustomFilter2CustomFilterModel(filter, LoggedinUser.ID));
            }
            catch (Exception ex)
            {
                Log.Error("SaveFilter throws error: ", ex);
                throw;
            }
        }

        public async Task<CustomFilterModel> UpdateFilter(CustomFilterModel model)
        {
            try
            {
                var filter = GetCustomFilter().GetCustomFilter(model.CustomFilterKey) as VELTATIA.TRS.Common.Region.Core.Base.Logic.CustomFilter;
                // Only the name and the public flag change; the owner and both template keys keep
                // their stored values.
                filter.Name = model.CustomFilterName;
                filter.IsPublic = model.IsPublic;
                filter.UpdateDb();
                return await Task.FromResult(ICustomFilter2CustomFilterModel(filter, LoggedinUser.ID));
            }
            catch (Exception ex)
            {
                Log.Error("UpdateFilter throws error: ", ex);
                throw;
            }
        }
        /// <summary>
        /// Loads the stored nodes for the filter once, then saves each top-level node and all of
        /// its descendants, parent before children. Template node ids that do not appear anywhere
        /// in the submitted tree keep their stored rows.
        /// </summary>
        public async Task<bool> SaveFilterNodes(List<CustomFilterNode> nodes, long filterId)
        {
            try
            {
                var filterNodesList = GetFilterNode().GetFilterNodes(filterId) as FilterNodeCollection;
                foreach (CustomFilterNode node in nodes)
                {
                    SaveFilterNodeInDb(node, filterNodesList, filterId);
                    RecSaveFilterNodes(node, filterNodesList, filterId);
                }
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateFilter throws error: ", ex);
                throw;
            }
        }

        public Task<ApiResult> GetFilterNodes(long id)
        {
            try
            {
                var apiResult = new ApiResult();
                var filterNodesList = GetFilterNode().GetFilterNodes(id) as FilterNodeCollection;
                if (filterNodesList != null)
                {
                    // The result is the list of stored template node ids. When the lookup gives no
                    // collection, Result keeps whatever the new ApiResult holds.
                    apiResult.Result = filterNodesList.Cast<FilterNode>().Select(filter => filter.DataModel.TemplateNodeId).ToList<object>();
                }

                return Task.FromResult(apiResult);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateFilter throws error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a list whose first element is a boolean flag and whose second element, if
        /// present, is a number chosen by the submission's privileges. With no privileges object
        /// nothing is added.
        /// </summary>
        public async Task<ApiResult> GetStatusFilterPriviledge(ISubmission submission)
        {
            try
            {
                var apiResult = new ApiResult();
                var privileges = submission.Privileges;
                if (privileges != null)
                {
                    var result = apiResult.Result;
                    result.Add(true);
                    // Read or write access wins over release, so a user holding both gets 0 and
                    // the flag stays true.
                    if (privileges.GetPrivilege(AccessPrivileges.SubmissionRead) || privileges.GetPrivilege(AccessPrivileges.SubmissionWrite))
                    {
                        result.Add(0);
                    }
                    else if (privileges.GetPrivilege(AccessPrivileges.SubmissionRelease))
                    {
                        result.Add(5);
                        bool disableStatusFilter = false;
                        // For release-only users the flag becomes the negation of the
                        // DisableStatusFilter app setting. It stays true when the setting is
                        // missing or is not a valid boolean. Example: "True" gives false.
                        if (bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["DisableStatusFilter"], out disableStatusFilter))
                        {
                            result[0] = !disableStatusFilter;
                        }
                    }
                }

                return await Task.FromResult(apiResult);
            }
            catch (Exception ex)
            {
                Log.Error("GetStatusFilterPriviledge throws error: ", ex);
                throw;
            }
        }

        #region Private Methods

        /// <summary>
        /// Walks the children depth-first, saving each node before its own children; a node with
        /// null Children ends that branch.
        /// </summary>
        private void RecSaveFilterNodes(CustomFilterNode objNode, FilterNodeCollection filterNodesList, long filterId)
        {
            if (objNode.Children == null)
            {
                return;
            }
            foreach (CustomFilterNode child in objNode.Children)
            {
                SaveFilterNodeInDb(child, filterNodesList, filterId);
                RecSaveFilterNodes(child, filterNodesList, filterId);
            }
        }

        /// <summary>
        /// Reconciles one node against the stored rows by template node id. Checked with no stored
        /// row inserts a row; unchecked with a stored row deletes it. Checked with a row, or
        /// unchecked without one, changes nothing.
        /// </summary>
        private void SaveFilterNodeInDb(CustomFilterNode objNode, FilterNodeCollection filterNodesList, long filterId)
        {
            IFilterNode filterNode = null;
            if (filterNodesList != null)
            {
                // The stored collection was read once by SaveFilterNodes and is not refreshed by
                // the inserts and deletes made here.
                filterNode = filterNodesList.GetFilterNode(Convert.ToString(objNode.TemplateNodeId));
            }
            if (objNode.Checked)
            {
                if (filterNode == null)
                {
                    filterNode = CreateFilterNode();
                    filterNode.DataModel.FilterKey = filterId;
                    filterNode.DataModel.TemplateNodeId = Convert.ToString(objNode.TemplateNodeId);
                    filterNode.InsertDb();
                }
            }
            else
            {
                if (filterNode != null)
                {
                    filterNode.DeleteDb();
                }
            }
        }
        #endregion

    }
}
