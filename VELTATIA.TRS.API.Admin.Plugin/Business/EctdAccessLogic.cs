/*
 * Builds the lookup lists and privilege trees for an eCTD access admin screen, and saves privilege
 * changes for a user or group. The tree methods share one pattern: resolve the security object,
 * load its granted-object privilege data once, then call SetNodeModel for each region, application
 * or submission node so the node gets its privilege summary and a GrantedObjectModel. SetNodeModel
 * chooses the object type from the object's runtime type and asks GetPrivileges for the matching
 * privileges, either combined or taken directly from the dataset rows. UpdateAccessPrivileges
 * builds granted entities from the client's models and saves them, optionally with a second save
 * for every submission of each application. After a successful save it reloads the privilege data
 * and recomputes each returned node. All service access goes through the lazily created
 * EctdAccessPanelLogic.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.ISM.Admin.Interface.Enums;
using VELTATIA.TRS.ISM.Admin.Logic.Panels;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public class EctdAccessLogic : BaseAdminLogic
    {
        /// <summary>
        /// Logger named after the declaring type, found by reflection on the current method.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Backing field for the lazily created panel logic; it stays null until the injected
        /// factory returns an instance.
        /// </summary>
        private EctdAccessPanelLogic? _ectdAccessPanelLogic;
        /// <summary>
        /// Factory injected by Unity through property injection; the EctdAccessPanelLogic property
        /// reads it to create the panel logic.
        /// </summary>
        [Dependency]
        public Func<EctdAccessPanelLogic>? GetEctdAccessPanelLogic { get; set; }

        /// <summary>
        /// Creates the panel logic on first use and caches it. If the factory was never injected
        /// this returns null, and every public method dereferences it with '!', so injection must
        /// happen before any call. A null result from the factory is not cached, so the next read
        /// calls the factory again.
        /// </summary>
        protected EctdAccessPanelLogic? EctdAccessPanelLogic
        {
            get
            {
                // Both checks are needed: the first keeps the cached instance, the second avoids
                // calling a factory that was never set.
                if (_ectdAccessPanelLogic == null && GetEctdAccessPanelLogic != null)
                {
                    _ectdAccessPanelLogic = GetEctdAccessPanelLogic();  
                }
                return _ectdAccessPanelLogic;
            }
        }

        /// <summary>
        /// Factories for the granted-entity kinds that UpdateAccessPrivileges saves; each call
        /// gives a fresh object to fill in.
        /// </summary>
        [Dependency]
        public Func<GrantedEctdApplication>? CreateGrantedEctdApplication { get; set; }

        /// <summary>
        /// Used both for fresh application objects in the tree and as the entry point for
        /// application lookups, submission lists and Open.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication>? CreateEctdApplication { get; set; }

        [Dependency]
        public Func<GrantedSubmission>? CreateGrantedSubmission { get; set; }

        [Dependency]
        public Func<GrantedObject>? CreateGrantedObject { get; set; }

        /// <summary>
        /// Returns status ID/name pairs for a filter list. Every status whose name contains "New"
        /// is removed, and the first system status containing "New" is put back at the front,
        /// followed by an "All" entry keyed -1. Example: [Draft, New (system), New Custom, Filed]
        /// becomes [All(-1), New, Draft, Filed]. The non-system "New Custom" is dropped.
        /// </summary>
        public async Task<IList<KeyValuePair<long, string>>> GetCustomStatuses(string statusType = "Submission Status")
        {
            var statuses = EctdAccessPanelLogic!.GetCustomStatusService!.Invoke()!.GetCustomStatusCollection(statusType).Cast<ICustomStatus>();
            // Culture-sensitive, case-sensitive substring match; only statuses flagged IsSystem
            // qualify here.
            var newSubmissionStatus = statuses?.FirstOrDefault(f => f.Name.IndexOf("New") >= 0 && f.IsSystem);
            // If no system "New" status exists, Prepend adds null, and the following not-null
            // filter removes it again.
            return await Task.FromResult(statuses?
                        .Where(w => w.Name.IndexOf("New") == -1)
#pragma warning disable CA1307 // Specify StringComparison for clarity
                        .Prepend(newSubmissionStatus)
#pragma warning restore CA1307 // Specify StringComparison for clarity
                        .Where(w => w is not null)
                        .Select(s => new KeyValuePair<long, string>(s!.ID, s.Name))
                        .Prepend(new KeyValuePair<long, string>(-1, "All"))
                        .ToList()!);
        }

        /// <summary>
        /// Region pairs for a filter list, with "All" keyed -1 first and the service's Unknown
        /// region always last. Unknown is appended separately here, and GetRegionalTreeNodes also
        /// adds it as a separate node.
        /// </summary>
        public async Task<IList<KeyValuePair<long, string>>> GetRegions(bool sortedName = true)
        {
            var regionalObjectService = EctdAccessPanelLogic!.GetRegionalObjectService!.Invoke();
            var regions = regionalObjectService?.GetRegionalList(sortedName);
            var unknownRegion = regionalObjectService!.Unknown;
            return await Task.FromResult(regions?
                                .Select(s => new KeyValuePair<long, string>(s.ID, s.Name))
                                .Prepend(new KeyValuePair<long, string>(-1, "All"))
                                .Append(new KeyValuePair<long, string>(unknownRegion.ID, unknownRegion.Name))
                                .ToList()!);
        }

        /// <summary>
        /// Fixed privilege filter list. "All" uses key -3, followed by the ItemPrivilege values in
        /// display order. The entry keyed 5 takes its label from ItemPrivilege's ToString for that
        /// value, so it shows the enum name if one is defined, or "5" otherwise.
        /// </summary>
        public async Task<IList<KeyValuePair<long, string>>> GetPrivileges()
        {
            return await Task.FromResult(new List<KeyValuePair<long, string>>
            {
                new KeyValuePair<long, string>((long)-3, "All"),
                new KeyValuePair<long, string>((long)ItemPrivilege.Inherit, ItemPrivilege.Inherit.ToString()),
                new KeyValuePair<long, string>((long)ItemPrivilege.None, ItemPrivilege.None.ToString()),
                new KeyValuePair<long, string>((long)ItemPrivilege.Allow, ItemPrivilege.Allow.ToString()),
                new KeyValuePair<long, string>(5, ((ItemPrivilege)5).ToString()),
                new KeyValuePair<long, string>((long)ItemPrivilege.Deny, ItemPrivilege.Deny.ToString())
            });
        }

        /// <summary>
        /// Builds the top-level tree: a root node for the "All" region with one child per region
        /// sorted by name, and the Unknown region as the last child. The privilege dataset is
        /// fetched once, for both regional and eFiling object types, and reused for every node.
        /// </summary>
        public async Task<NodeModel> GetRegionalTreeNodes(UserGroupType securityType, string securityKey,
                                                          long productId, bool isCombinedPrivileges)
        {
            var regionalObjectService = EctdAccessPanelLogic!.GetRegionalObjectService!.Invoke();
            var node = new NodeModel(regionalObjectService.All);
            var secuObj = GetSecurityObject(securityType, securityKey);
            var regions = regionalObjectService.GetRegionalList(true);
            var dsPriv = EctdAccessPanelLogic!.GetGrantedObjectService!.Invoke()!.GetGrantedObjectDataSet(secuObj, isCombinedPrivileges, productId,
                                                                                                  ObjectType.BASEREGIONAL, ObjectType.EFILING);

            // For region nodes the region passed and the object are the same, so each node's
            // GrantedObject.Region is its own name.
            SetNodeModel(dsPriv!, ref node, regionalObjectService.All, secuObj, productId, isCombinedPrivileges, regionalObjectService.All);
            var unknownRegionNode = new NodeModel(regionalObjectService.Unknown);
            SetNodeModel(dsPriv!, ref unknownRegionNode, regionalObjectService.Unknown, secuObj,
                                                  productId, isCombinedPrivileges, regionalObjectService.Unknown);

            // This replaces whatever children the root node had; the lambda's local node shadows
            // the outer root node.
            node.Nodes = regions.Select(s =>
                        {
                            var node = new NodeModel(s);
                            SetNodeModel(dsPriv!, ref node, s, secuObj, productId, isCombinedPrivileges, s);
                            return node;
                        })
                        .Append(unknownRegionNode)
                        .ToList();            
            return await Task.FromResult(node);
        }

        /// <summary>
        /// Builds one region node and its application children. Application rows are grouped by
        /// applicationkey, so an application with several rows becomes one node whose
        /// SubmissionStatus collects one status per row. Example: rows (7, "A", 2) and (7, "A",
        /// null) give a single node "A" with statuses [2, 0].
        /// </summary>
        public async Task<NodeModel> GetApplicationTreeNodes(string regionalName, UserGroupType securityType,
            string securityKey, long productId, bool isCombinedPrivileges)
        {
            var regionalObjectService = EctdAccessPanelLogic!.GetRegionalObjectService!.Invoke();
            var secuObj = GetSecurityObject(securityType, securityKey);
            var dsApps = EctdAccessPanelLogic!.GetEctdApplicationService!.Invoke()!.GetEctdApplicationTree(false, regionalName)!;
            var dsPriv = EctdAccessPanelLogic!.GetGrantedObjectService!.Invoke()!.GetGrantedObjectDataSet(secuObj, isCombinedPrivileges, productId,
                                                                                                ObjectType.BASEREGIONAL, ObjectType.EFILING);
            // The Unknown region is matched by name and taken straight from the service instead of
            // being looked up with GetRegionalByName.
            var regional = regionalName == regionalObjectService.Unknown.Name ? regionalObjectService.Unknown : regionalObjectService.GetRegionalByName(regionalName);
            var node = new NodeModel(regional);
            SetNodeModel(dsPriv!, ref node, regional, secuObj, productId, isCombinedPrivileges, regional);
            var apps = dsApps.Tables[0].Rows;
            NodeModel? appNode = null;
            // The loop reads node.Nodes and adds to it, so the NodeModel constructor must supply a
            // non-null Nodes list.
            if (node != null)
            {
                foreach (DataRow row in apps)
                {
                    var app = CreateEctdApplication!();
                    app.ID = Convert.ToInt64(row["applicationkey"]);
                    app.Name = Convert.ToString(row["applicationname"])!;
                    if (node.Nodes.Any(a => a.ID == app.ID))
                    {
                        // This row repeats an application that already has a node, so only its
                        // status is recorded; a DBNull status becomes 0.
                        node.Nodes.FirstOrDefault(x => x.ID == app.ID)!.SubmissionStatus?.Add(row["status"] != DBNull.Value ? Convert.ToInt64(row["status"]) : 0);
                    }
                    else
                    {
                        appNode = new NodeModel(app);
                        appNode.SubmissionStatus!.Add(row["status"] != DBNull.Value ? Convert.ToInt64(row["status"]) : 0);
                        // The parent region is passed with the application, so the node's
                        // GrantedObject carries the region name and an eFiling object type.
                        SetNodeModel(dsPriv!, ref appNode, regional, secuObj, productId, isCombinedPrivileges, app);
                        node.Nodes.Add(appNode);
                    }
                }
            }
            return await Task.FromResult(node!);
        }

        /// <summary>
        /// Builds an application node with its submissions as children. SetNodeModel must run
        /// first, because SetSubmissionNode reads the eFiling GrantedObject it sets and does
        /// nothing without it.
        /// </summary>
        public async Task<NodeModel> GetSubmissionTreeNodes(string regionalName, long applicationId,
            UserGroupType securityType, string securityKey, long productId, bool isCombinedPrivileges)
        {
            var regionalObjectService = EctdAccessPanelLogic!.GetRegionalObjectService!.Invoke();
            var secuObj = GetSecurityObject(securityType, securityKey);
            var regional = regionalObjectService.GetRegionalByName(regionalName);
            var app = EctdAccessPanelLogic!.GetEctdApplicationService!.Invoke()!.GetApplication(applicationId);
            var dsPriv = EctdAccessPanelLogic!.GetGrantedObjectService!.Invoke()!.GetGrantedObjectDataSet(secuObj, isCombinedPrivileges, productId,
                                                                                                 ObjectType.BASEREGIONAL, ObjectType.EFILING);
            var node = new NodeModel(app!);
            SetNodeModel(dsPriv!, ref node, regional, secuObj, productId, isCombinedPrivileges, app!);
            SetSubmissionNode(ref node, regional, secuObj, productId, isCombinedPrivileges);
            return await Task.FromResult(node);
        }

        /// <summary>
        /// Returns the user's combined privileges as the names of the set AccessPrivileges flags,
        /// followed by the names of the set AdminPrivileges flags. The security object is cast to
        /// IUser, so this expects a user, not a group.
        /// </summary>
        public async Task<IList<PrivilegeModel>> GetCombinedPrivileges(UserGroupType securityType, string securityKey,
            long productId)
        {
            var pi = GetSecurityObject(securityType, securityKey);
            var priv = (pi as IUser)!.GetCombinedPrivileges("DEFAULT", "", productId) as Privileges;
            return await Task.FromResult(ConvertFrom(priv!));
        }

        /// <summary>
        /// Saves privileges for the given regions, applications and submissions, and returns
        /// updated nodes for each of them, or an empty list if a save fails. With
        /// isInheritSubmissions, a second save writes granted entries for every submission of each
        /// application in the request.
        /// </summary>
        public async Task<IList<NodeModel>> UpdateAccessPrivileges(UserGroupType securityType, string securityKey,
            long productId, ItemPrivilege itemPrivilege, IList<GrantedObjectModel> grantedObjects, 
            IList<PrivilegeModel> accessPrivileges, bool isInheritSubmissions, bool isCombinedPrivileges)
        {
            var nodes = new List<NodeModel>();
            var secuObj = GetSecurityObject(securityType, securityKey);
            var products = GetProducts!.Invoke()!.GetProductById(productId);
            var grantedObjectModel = EctdAccessPanelLogic!.GetGrantedObjectService!.Invoke();
            var regionalObjectService = EctdAccessPanelLogic!.GetRegionalObjectService!.Invoke();
            var ectdApplication = CreateEctdApplication!.Invoke()!;
            var dsPriv = EctdAccessPanelLogic!.GetGrantedObjectService!.Invoke()!.GetGrantedObjectDataSet(secuObj, isCombinedPrivileges, productId,
                                                                                                ObjectType.BASEREGIONAL, ObjectType.EFILING);
            // For each requested object this builds a granted entity and records a matching node.
            // The node is added inside the Select, so the ToList at the end is what fills 'nodes'
            // before the save.
            var grantedApps = grantedObjects.Select(s =>
            {
                var regional = regionalObjectService.GetRegionalByName(s.Region);
                // The "All" region is matched by name here rather than returned by
                // GetRegionalByName.
                if (s.Region == regionalObjectService.All.Name)
                {
                    regional = regionalObjectService.All;
                }
                // By default the entity is a plain granted object over the region; the switch
                // replaces it for applications and submissions.
                IGrantedObject grantedEntity = CreateGrantedObject!();
                grantedEntity.Object = regional;
                var tempDsPriv = dsPriv;
                switch (s.TargetObjectType)
                {
                    case ObjectType.EFILING:
                        grantedEntity = CreateGrantedEctdApplication!()!;
                        grantedEntity.Object = ectdApplication.GetApplication(s.Object!.ID);
                        break;
                    case ObjectType.SUBMISSION:
                        grantedEntity = CreateGrantedSubmission!()!;
                        // Submission privileges come from a separate per-application dataset, so
                        // this entity is read against that data instead of the shared one.
                        tempDsPriv = EctdAccessPanelLogic!.GetSubmissionPriv(secuObj!.ID, isCombinedPrivileges, s.ApplicationKey);
                        var app = ectdApplication.Open(s.ApplicationKey, false, false);
                        // The submission is found by sequence number within the opened
                        // application.
                        grantedEntity.Object = app.GetSubmission(s.SequenceNumber);
                        break;
                }
                var grantedObject = grantedEntity.Object as INamedObject;
                grantedEntity.ProductID = productId;
                grantedEntity.TargetObjectType = s.TargetObjectType;
                // These privileges are read from the data loaded before saving, so the entity
                // carries its stored privileges into the save.
                grantedEntity.Privileges = GetPrivileges(tempDsPriv!, secuObj!, regional, isCombinedPrivileges, grantedObject!,
                    grantedEntity.TargetObjectType) ;
                var node = new NodeModel(grantedObject!);
                node.GrantedObject = new GrantedObjectModel()
                {
                    Region = regional.Name,
                    TargetObjectType = s.TargetObjectType,
                    ApplicationKey = s.ApplicationKey,
                    SequenceNumber = s.SequenceNumber,
                    Object = grantedObject!
                };
                nodes.Add(node);
                return grantedEntity;
            }).ToList();

            // Only the flags named in accessPrivileges are set; Enum.Parse throws on a key that is
            // not an AccessPrivileges name.
            Privileges accessPriv = new(typeof(AccessPrivileges));
            foreach (var privilege in accessPrivileges)
            {
                accessPriv.SetPrivilege(Enum.Parse(typeof(AccessPrivileges), privilege.PrivilegeKey), true);
            }

            // Calls the factory directly instead of the cached EctdAccessPanelLogic property.
            var isSaved = GetEctdAccessPanelLogic!().SaveAccessPrivileges(secuObj!, products!, itemPrivilege,
                grantedApps, accessPriv);
            if (isSaved && isInheritSubmissions)
            {
                // Reuses the variable to collect only submission entities for the inheritance
                // save.
                grantedApps = [];
                foreach (var grantedObject in grantedObjects)
                {
                    if (grantedObject.TargetObjectType == ObjectType.EFILING)
                    {
                        // Objects sent back from the tree are ObjectModel instances, because
                        // SetNodeModel wraps every object that way.
                        var appModel = grantedObject.Object as ObjectModel;
                        var regional = regionalObjectService.GetRegionalByName(grantedObject.Region!);
                        var spDsPriv = EctdAccessPanelLogic!.GetSubmissionPriv(secuObj!.ID, isCombinedPrivileges, appModel!.ID);
                        // Each submission gets its stored privileges from the application's
                        // submission dataset and its own returned node.
                        foreach (var submission in CreateEctdApplication!.Invoke()!.GetSubmisisons(appModel.Name!))
                        {
                            var grantedSubmission = CreateGrantedSubmission!()!;
                            grantedSubmission.Object = submission;
                            grantedSubmission.ProductID = productId;
                            grantedSubmission.TargetObjectType = ObjectType.SUBMISSION;
                            grantedSubmission.Privileges = GetPrivileges(spDsPriv, secuObj, regional, isCombinedPrivileges, 
                                                                         grantedSubmission.Object as INamedObject, grantedSubmission.TargetObjectType);
                            grantedApps.Add(grantedSubmission);
                            var node = new NodeModel(submission);
                            node.GrantedObject = new GrantedObjectModel()
                            {
                                Region = regional.Name,
                                TargetObjectType = grantedSubmission.TargetObjectType,
                                ApplicationKey = appModel.ID,
                                SequenceNumber = submission.SequenceNumber,
                                Object = submission
                            };
                            nodes.Add(node);
                        }

                    }
                }
                // Second save for the collected submissions, passing ItemPrivilege value -2 and no
                // access privileges; its result replaces isSaved.
                isSaved = GetEctdAccessPanelLogic!().SaveAccessPrivileges(secuObj!, products!, (ItemPrivilege)(-2),
                grantedApps, null);
            }

            // A failed save returns an empty list, so the caller gets no nodes to refresh.
            if (!isSaved)
            {
                nodes.Clear();
            }
            else
            {
                // Privilege data is reloaded after saving so the recomputed nodes show the stored
                // state, not the values read earlier.
                dsPriv = EctdAccessPanelLogic!.GetGrantedObjectService!.Invoke()!.GetGrantedObjectDataSet(secuObj, isCombinedPrivileges, productId,
                                                                                     ObjectType.BASEREGIONAL, ObjectType.EFILING);
                foreach (var node in nodes)
                {
                    var newNode = node;
                    var regional = regionalObjectService.GetRegionalByName(newNode.GrantedObject!.Region!);
                    // Submission nodes read the submission dataset for their own application key;
                    // all other nodes use the reloaded shared dataset.
                    if (newNode.GrantedObject!.TargetObjectType == ObjectType.SUBMISSION)
                    {
                        var grantedObject = newNode.GrantedObject;
                        var spDsPriv = EctdAccessPanelLogic!.GetSubmissionPriv(secuObj!.ID, isCombinedPrivileges, grantedObject.ApplicationKey);
                        var submission = newNode.GrantedObject.Object as ISubmission;
                        // SetNodeModel replaces GrantedObject, but 'grantedObject' still points to
                        // the old model, which the next two lines use to restore the application
                        // key and sequence number.
                        SetNodeModel(spDsPriv, ref newNode, regional, secuObj, productId, isCombinedPrivileges, grantedObject.Object as INamedObject);
                        newNode.GrantedObject.ApplicationKey = grantedObject.ApplicationKey;
                        newNode.GrantedObject.SequenceNumber = submission!.SequenceNumber;
                    }
                    else
                    {
                        SetNodeModel(dsPriv!, ref newNode, regional, secuObj, productId, isCombinedPrivileges, 
                                     newNode.GrantedObject.Object as INamedObject);
                    }
                }
            }
            return await Task.FromResult(nodes);
        }

        #region Private Methods
        /// <summary>
        /// Adds one child node per submission of an eFiling application node. It does nothing
        /// unless the node's GrantedObject is an eFiling object with an INamedObject. Submission
        /// privileges are loaded once per application and shared by all its children.
        /// </summary>
        private void SetSubmissionNode(ref NodeModel appNode, IRegionalObject regional, ISecurityObject secuObj, long productId, bool isCombinedPrivileges)
        {
#pragma warning disable CA1307 // Specify StringComparison for clarity
            if ((appNode.GrantedObject != null) && (appNode.GrantedObject.TargetObjectType == ObjectType.EFILING))
            {
                var app = appNode.GrantedObject.Object as INamedObject;
                if (app == null) return;
                var dsPriv = EctdAccessPanelLogic!.GetSubmissionPriv(secuObj!.ID, isCombinedPrivileges, app.ID);
                // Submissions are listed by the application's name, not its ID.
                foreach (var submission in CreateEctdApplication!.Invoke()!.GetSubmisisons(app.Name!))
                {
                    var node = new NodeModel(submission);
                    SetNodeModel(dsPriv!, ref node, regional, secuObj, productId, isCombinedPrivileges, submission);
                    // SetNodeModel does not set these fields, so they are filled in here to let
                    // later saves find the submission again.
                    node.GrantedObject.ApplicationKey = app.ID;
                    node.GrantedObject.SequenceNumber = submission.SequenceNumber;
                    appNode.Nodes.Add(node);
                }
            }
#pragma warning restore CA1307 // Specify StringComparison for clarity
        }
        /// <summary>
        /// Returns the privileges for one object. With combined privileges it asks the application
        /// or submission service according to the object type, and returns null for any other type.
        /// Otherwise it reads the matching rows of the dataset's first table.
        /// </summary>
        private Privileges? GetPrivileges(DataSet dsPriv, ISecurityObject user, IRegionalObject regional, bool isCombinedPrivileges, 
                                          INamedObject o, ObjectType objectType)
        {
            Privileges? priv = null;
            if (isCombinedPrivileges)
            {
                if (objectType == ObjectType.BASEREGIONAL)
                {
                    // For a region the object itself is the region, and 0 is passed as the
                    // application ID.
                    priv = EctdAccessPanelLogic!.GetEctdApplicationService!.Invoke()!.GetCombinedApplicationUserPrivilege(o as RegionalObject, dsPriv!, 0, user) as Privileges;
                }
                else if (objectType == ObjectType.EFILING)
                {
                    priv = EctdAccessPanelLogic!.GetEctdApplicationService!.Invoke()!.GetCombinedApplicationUserPrivilege(regional!, dsPriv, o.ID, user) as Privileges;
                }
                else if (objectType == ObjectType.SUBMISSION)
                {
                    priv = EctdAccessPanelLogic!.GetGrantedSubmission!.Invoke()!.GetCombinedSubmissionPrivilege(regional, dsPriv, o as ISubmission, user) as Privileges;
                }
            }
            else
            {
#pragma warning disable CA1307 // Specify StringComparison for clarity
                // Builds a DataTable.Select filter from the enum's integer value and the object
                // ID. For an eFiling object with ID 42 the filter is "objecttype=<integer of
                // EFILING> and objectkey=42".
                priv = EctdAccessPanelLogic!.GetGrantedObjectService!.Invoke()!.GetGrantedPrivilege(dsPriv.Tables[0].Select(string.Format("objecttype={0} and objectkey={1}", Convert.ToInt32(objectType), o.ID))) as Privileges;
#pragma warning restore CA1307 // Specify StringComparison for clarity
            }
            return priv;
        }

        /// <summary>
        /// Fills a node's privilege summary and GrantedObjectModel for a region, an eCTD
        /// application or a submission. Any other object returns early and leaves the node
        /// unchanged. Region always comes from the region argument, so application and submission
        /// nodes carry their parent region's name.
        /// </summary>
        private void SetNodeModel(DataSet dsPriv, ref NodeModel node, IRegionalObject regional, ISecurityObject user, long productId, 
                                  bool isCombinedPrivileges, INamedObject o)
        {
            ObjectType objectType = ObjectType.BASEREGIONAL;
            if (o is RegionalObject)
            {
                objectType = ObjectType.BASEREGIONAL;
            }
            else if (o is IEctdApplication)
            {
                objectType = ObjectType.EFILING;
            }
            else if (o is ISubmission)
            {
                objectType = ObjectType.SUBMISSION;
            }
            else
            {
                return;
            }
            var priv = GetPrivileges(dsPriv, user, regional, isCombinedPrivileges, o, objectType);
            // Runs even when priv is null, so the node always gets a privilege summary.
            node.Privilege = EctdAccessPanelLogic!.GetSubmissionAccess(priv, isCombinedPrivileges);

            GrantedObjectModel grantedObject = new()
            {
                ProductID = productId,
                Object = new ObjectModel(o),
                TargetObjectType = objectType,
                Region = regional.Name
            };
            // AccessPrivileges stays unset when no privileges were found; otherwise it lists every
            // set AccessPrivileges flag by name.
            if (priv != null)
            {
                var privilegeKeys = Enum.GetNames(typeof(AccessPrivileges));
#pragma warning disable CA1307 // Specify StringComparison for clarity
                grantedObject.AccessPrivileges =
                   privilegeKeys.Where(w => priv.GetPrivilege(Enum.Parse(typeof(AccessPrivileges), w)))
                                .Select(s => new PrivilegeModel
                                {
                                    PrivilegeType = typeof(AccessPrivileges).Name,
                                    PrivilegeKey = s
                                })
                                .ToList();
#pragma warning restore CA1307 // Specify StringComparison for clarity
            }
            node.GrantedObject = grantedObject;
        }

        /// <summary>
        /// Turns a privilege set into models: first every set AccessPrivileges name, then every set
        /// AdminPrivileges name, each tagged with its enum's type name.
        /// </summary>
        private IList<PrivilegeModel> ConvertFrom(Privileges priv)
        {
            var accessPrivilegeKeys = Enum.GetNames(typeof(AccessPrivileges));
            var adminPrivilegeKeys = Enum.GetNames(typeof(AdminPrivileges));
#pragma warning disable CA1307 // Specify StringComparison for clarity
            return accessPrivilegeKeys.Where(w => priv.GetPrivilege(Enum.Parse(typeof(AccessPrivileges), w)))
                    .Select(s => new PrivilegeModel()
                    {
                        PrivilegeType = typeof(AccessPrivileges).Name,
                        PrivilegeKey = s
                    })
                    .Concat(
                            adminPrivilegeKeys.Where(w => priv.GetPrivilege(Enum.Parse(typeof(AdminPrivileges), w)))
                                   .Select(s => new PrivilegeModel()
                                   {
                                       PrivilegeType = typeof(AdminPrivileges).Name,
                                       PrivilegeKey = s
                                   })
                    ).ToList();
#pragma warning restore CA1307 // Specify StringComparison for clarity
        }

        #endregion
    }
}
