using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Constants;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.LogEntry.Helper;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.DMS.Cache.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Job.Logic.Clustering;
using VELTATIA.TRS.Pub.Framework.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// A class for job queue logic.
    /// </summary>
    public class JobQueueLogic : BaseLogic
    {
        /// <summary>
        /// Enabled emails settings key 
        /// </summary>
        private const string SendEmailSettingsKey = "SendEmailNotification.Settings";

        /// <summary>
        /// The publication logic instance
        /// </summary>
        private PublicationLogic _publicationLogic = null;
        /// <summary>
        /// The publication browser service instance.
        /// </summary>
        private IPublicationBrowserLogic _publicationBrowserService = null;
        /// <summary>
        /// The service helper instance.
        /// </summary>
        private IServiceHelper _serviceHelper = null;

        /// <summary>
        /// A Func pointer to Formatter.  This should be set by the DI when the class is constructed.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.Common.Logging.LogEntry.Helper.Formatter> CreateFormatter { get; set; }

        /// <summary>
        /// A Func pointer to IJob.  This should be set by the DI when the class is constructed.
        /// </summary>
        [Dependency]
        public Func<IJob> CreateJobQueue { get; set; }

        /// <summary>
        /// A Func pointer to ClusterManager.  This should be set by the DI when the class is constructed.
        /// </summary>
        [Dependency]
        public Func<ClusterManager> GetClusterManager { get; set; }

        /// <summary>
        /// A Func pointer to JobQueueManagerDlgLogic.  This should be set by the DI when the class is constructed.
        /// </summary>
        [Dependency]
        public Func<JobQueueManagerDlgLogic> CreateJobQueueManagerDlgLogic { get; set; }

        /// <summary>
        /// A Func pointer to PubJobOptions.  This should be set by the DI when the class is constructed.
        /// </summary>
        [Dependency]
        public Func<PubJobOptions> CreatePubJobOptions { get; set; }

        /// <summary>
        /// A Func pointer to PublicationLogic.  This should be set by the DI when the class is constructed.
        /// </summary>
        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }

        /// <summary>
        /// the publication logic instance
        /// </summary>
        public PublicationLogic GetPublicationLogicService
        {
            // The instance is created once and cached. If the factory was not injected, the getter
            // returns null on every call.
            get
            {
                if (this._publicationLogic == null && this.PublicationLogic != null)
                {
                    this._publicationLogic = this.PublicationLogic();
                }

                return this._publicationLogic;
            }
        }

        /// <summary>
        /// A Func pointer to IPublicationBrowserLogic.  This should be set by the DI when the class is constructed.
        /// </summary>
        [Dependency]
        public Func<IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }

        /// <summary>
        /// The publication browser service instance.
        /// </summary>
        public IPublicationBrowserLogic PublicationBrowserService
        {
            get
            {
                // The instance is created on first use and reused afterwards. The getter stays
                // null while the factory is missing.
                if (this._publicationBrowserService == null)
                {
                    if (this.GetPublicationBrowserService != null)
                    {
                        this._publicationBrowserService = this.GetPublicationBrowserService();
                    }
                }
                return this._publicationBrowserService;
            }
        }

        /// <summary>
        /// A Func pointer to IPropertyService.  This should be set by the DI when the class is constructed.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IPropertyService> GetPropertyService { get; set; }

        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Core.Interface.IUserService> UserService { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }


        /// <summary>
        /// The service helper instance.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                // The helper is created lazily on first use. AddCluster calls the factory directly
                // instead, and so gets a separate instance.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        //Table of Contents

        /// <summary>
        /// Queues a job for a user to generate a Table of Contents for a single volume within a publication.
        /// </summary>
        /// <param name="pub">Publication.</param>
        /// <param name="options"> Job Options.</param>
        /// <param name="pubNode">A volume node within Publication.</param>
        /// <param name="volume">Volume.</param>
        /// <returns>A string message of how the queing process processed.</returns>
        public string CreateTableJob(IPublication pub, PubJobOptions options, ITableNode pubNode, IVolume volume)
        {
            string message = string.Empty;
            if (pubNode != null)
            {
                IJob job = this.CreateJobQueue();
                job.JobType = JobQueueType.BrowserTOCGeneration;
                job.DataModel.ItemKey = pub.ID;
                job.DataModel.ItemName = pub.Name;
                job.DataModel.SubItemKey = volume.ID;
                job.DataModel.SubItemName = volume.Name;
                // The product key comes from the logged-in user, so the current user must be a
                // TrsUser.
                job.DataModel.ProductKey = (int)((TrsUser)this.ServiceHelper.LoginService.User).ProductId;
                job.Priority = JobQueuePriority.Normal;

                // When the node ID cannot be set on the options, the job is never inserted. The
                // message with the node ID goes back to the caller, and an empty string means the
                // job was queued.
                if (!options.SetNodeID(pubNode.ID))
                {
                    message = "Couldn't queue table job for node with id '{0}'. Please check the log file for more details.";
                    message = string.Format(message, pubNode.ID.ToString());
                    return message;
                }
                job.PubOptions = options;
                job.InsertDb();
            }

            return message;
        }
        //Clusters

        /// <summary>
        /// This function adds the given clusterName to given jobOptions if it is valid.
        /// </summary>
        /// <param name="jobOptions">Job Option.</param>
        /// <param name="clusterName">Cluster Name.</param>
        public void AddCluster(IJobOptions jobOptions, string clusterName)
        {
            // The subkey is created before the name is checked, so it exists even when no cluster
            // is chosen.
            var conversionProperties = jobOptions.Property?.CreateSubKey("Clustering");

            if (!string.IsNullOrEmpty(clusterName))
            {
                string selectedService = this.GetServiceHelper().LoginService.Service;
                var cluster = this.GetClusterManager().GetClusterManager(selectedService).GetCluster(clusterName);
                if (cluster == null)
                {
                    // An unknown cluster name aborts the whole request before any job is created.
                    throw new Exception("Invalid cluster name");
                }
                // The cluster is stored under the Clustering subkey as name to ID. A null or empty
                // name adds nothing, and the job keeps whatever clustering the option string
                // already carried.
                conversionProperties.SetValue(cluster.Name, cluster.Id);
            }
        }
        /// <summary>
        /// It Calls a Queue a job for a user to generate all Jobs for a single volume in the publication. IN API.
        /// </summary>
        /// <param name="jobQueue">Queue data provides.</param>
        /// <param name="isCancelToken">Indicate user want to cancel following this operation or not.</param>
        /// <returns>A string message of how the queing process processed.</returns>
        public async Task<string> QueueSingleTable(QueueTableOptionsModel jobQueue, CancellationToken isCancelToken)
        {
            string message = "";
            var warnings = new List<string>();
            var options = this.CreatePubJobOptions();

            options.Initialize(jobQueue.OptionString);
            options.Property?.SetValue("Job Type", ((JobQueueType)jobQueue.JobType).ToString("f"));
            AddCluster(options, jobQueue.Cluster);


            var publication = await this.GetPublicationLogicService.GetPublication(jobQueue.UserName, jobQueue.PublicationId, true);
            bool success = false;

            // Only the first table node whose ID appears in the selection is queued. Any other
            // selected table nodes are ignored.
            var tableNode = publication.GetAllTableNodes().FirstOrDefault(node => jobQueue.SelectedNodeIds.Contains(node.ID));

            if (tableNode != null && !isCancelToken.IsCancellationRequested)
            {
                var createTableJobMessage = this.CreateTableJob(publication, options, tableNode, tableNode.Volume);
                if (!string.IsNullOrEmpty(createTableJobMessage))
                {
                    warnings.Add(createTableJobMessage);
                }
                else
                {
                    success = true;
                }
            }

            if (!success)
            {
                string queueJobErrorMessage = "No tables have been found for queueing from the selected nodes in the Publication Browser.  No jobs have been sent to the server.";
                warnings.Add(queueJobErrorMessage);
            }

            if (warnings.Count > 0)
            {
                string insertMessage = "The following warnings/errors have occurred while trying to queue these table jobs:";

                foreach (string row in warnings)
                {
                    insertMessage += "\r\n" + row;
                }
                message = insertMessage;
            }
            if (success)
            {
                if (!string.IsNullOrEmpty(message))
                {
                    message += "\r\n";
                }

                message = string.Format("Table Generation job for '{0}' has been sent to the server.", publication.Name);
            }

            // The table-of-contents audit entry is written whether or not a job was queued.
            this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(publication.ID, (long)AuditTargetType.Publication, "AuditTrail.Publication.TableOfContentsGeneration.1", new[] { publication.Name }));
            return message;
        }

        /// <summary>
        /// Returns the first volume whose name matches exactly, case included, or null when none
        /// matches.
        /// </summary>
        private IVolume GetVolune(string volumeName, VolumeCollection volumes)
        {
            foreach (IVolume volume in volumes)
            {
                if (volume.Name == volumeName)
                {
                    return volume;
                }
            }

            return null;
        }

        /// <summary>
        /// Get PubNodes by given list of nodeIds.
        /// </summary>
        /// <param name="nodeIds">Selected_NodeIds.</param>
        /// <param name="pubNodes">Sorted List of PubNodes.</param>
        /// <returns>Pubnodes.</returns>
        private IList<IPubNode> GetPubNodes(long[] nodeIds, SortedList pubNodes)
        {
            var result = new List<IPubNode>();
            foreach (IPubNode pubNode in pubNodes)
            {
                // Node IDs absent from the tree are dropped silently. Duplicate IDs in nodeIds do
                // not duplicate results, since each tree node is visited once.
                if (nodeIds.Contains(pubNode.ID))
                {
                    result.Add(pubNode);
                }
                if (pubNode.ChildNodes != null)
                {
                    // The search recurses into every child list whatever the parent matched. A
                    // selected child under an unselected parent is still found, and results come
                    // out in depth-first tree order.
                    result.AddRange(this.GetPubNodes(nodeIds, pubNode.ChildNodes));
                }
            }
            return result;
        }

        /// <summary>
        /// For every node that needs to be published we're also going to queue the parent nodes that need
        /// to be published in the Authoring Module.
        /// </summary>
        /// <param name="nodes">List of nodes that require parent new nodes added if parts of the parent node structure have not been published in the Authoring Module.</param>
        /// <returns>Revised list of nodes that includes the parent nodes that need to be published.</returns>
        private IList<IPubNode> AddParentPubNode(IList<IPubNode> nodes)
        {
            // Store the parent node IDs that has already added to the list.
            var parentNodeIds = new List<long>();

            // Create a loop until the all nodes are read, for each node add the parent node to the list.
            // Check whether there are any parent nodes that already added to the list, if not add it to the list or
            // Add the ids to the parentNodeIds list.
            for (int index = 0, length = nodes.Count; index < length; index++)
            {
                // length is read once before the loop, so parents appended during the loop are not
                // themselves expanded. Their ancestors are already in the list anyway, because
                // GetParentNodes returns the whole chain.
                var pubNode = nodes[index];
                // parentNodeIds holds parents that were already present when met. A later node
                // with one of those IDs is skipped, because its chain was already walked from a
                // descendant.
                if (!parentNodeIds.Contains(pubNode.ID))
                {
                    foreach (var parentNode in this.GetParentNodes(pubNode))
                    {
                        // Verify that the parent node is not already in the list of nodes that need to be published.
                        if (!nodes.Any(node => node.ID == parentNode.ID))
                        {
                            nodes.Add(parentNode);
                        }
                        else
                        {
                            parentNodeIds.Add(parentNode.ID);
                        }
                    }
                }
            }

            return nodes;
        }

        /// <summary>
        /// Get all the parent node of the pubNode.
        /// </summary>
        /// <param name="pubNode">Instance of PubNode.</param>
        /// <returns>Nodes.</returns>
        private IList<IPubNode> GetParentNodes(IPubNode pubNode)
        {
            var nodes = new List<IPubNode>();
            var parent = pubNode.ParentNode;

            // Start with the node that is in the param
            // Travel to the parent nodeDo this until there are no nodes or
            // the node is the root node. then add to the list
            while (parent != null && parent.ID > 0)
            {
                nodes.Add(parent);

                parent = parent.ParentNode;
            }
            return nodes;
        }

        /// <summary>
        /// It Calls a function to publish for a given publication. under API
        /// </summary>
        /// <param name="jobQueue">Queue Data.</param>
        /// <param name="isCancelToken">Indicate user want to cancel following this operation or not.</param>
        /// <returns>A message of how the queing process processed.</returns>
        public async Task<string> Publish(PublishOptionsModel jobQueue, CancellationToken isCancelToken)
        {
            string message = "";
            IJob job;
            IPublication publication = await this.GetPublicationLogicService.GetPublication(jobQueue.UserName, jobQueue.PublicationId, true);
            var options = this.CreatePubJobOptions();
            options.Initialize(jobQueue.OptionString);
            options.Property?.SetValue("Job Type", ((JobQueueType)jobQueue.JobType).ToString("f"));
            // Email notification is off unless the stored setting turns it on.
            options.SendEmailNotification = false;
            var defaultValue = new VELTATIA.TRS.API.Core.Business.TurnOffAlertSetting();
            // The stored property is read with a fresh TurnOffAlertSetting as its default, so a
            // missing key still yields an object to inspect.
            var setting = GetPropertyService().GetProperty(SendEmailSettingsKey, defaultValue) as VELTATIA.TRS.API.Core.Business.TurnOffAlertSetting;
            if (setting.Settings != null)
            {
                // The notification type is matched case-insensitively against the "Job Status"
                // message type. If no entry matches, or Settings is null, the email flag stays at
                // the false set just above.
                int index = Array.FindIndex(setting.Settings, t => t.Type.Equals(TrsNotificationTypeConstants.MESSAGETYPES["Job Status"].ToString(), StringComparison.OrdinalIgnoreCase));
                if (index != -1)
                {
                    options.SendEmailNotification = setting.Settings[index].Value;
                }
            }
            AddCluster(options, jobQueue.Cluster);

            if (publication != null && publication.IsHybrid)
            {
                // The search starts at the root's children, so the root node itself can never be
                // selected for publishing.
                var publishedNodes = this.GetPubNodes(jobQueue.PublishedNodes, publication.RootNode.ChildNodes);

                //// create parent object for hybrid publication
                //// for every node that needs to be published we're also going to queue the parent nodes that need
                if (publishedNodes.Any())
                {
                    publishedNodes = this.AddParentPubNode(publishedNodes);
                }

                if (publishedNodes != null && publishedNodes.Count > 0)
                {
                    if (jobQueue.IsIncrementalPublish)
                    {
                        this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(publication.ID, (long)AuditTargetType.Publication,
                            "AuditTrail.Publication.IncrementallyPublished.5", new[] { publication.Name, publication.PublicationType.Name, publication.PublicationType.Product.Name, publication.PublicationType.Product.Category.Name, this.ServiceHelper.LoginService.User.Name }));
                    }
                    else
                    {
                        this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(publication.ID, (long)AuditTargetType.Publication,
                        "AuditTrail.Publication.Published.4", new[] { publication.Name, publication.PublicationType.Name, publication.PublicationType.Product.Name, publication.PublicationType.Product.Category.Name }));
                    }

                    // The hybrid job is filed under the volume of the first node in the list. The
                    // list starts with the user's selected nodes in tree order, and added parents
                    // follow them.
                    var firstPubNode = publishedNodes[0];

                    // publish for hybrid mode
                    job = this.CreateJobQueue();
                    job.JobType = JobQueueType.PublicationPublish;
                    job.DataModel.ItemKey = publication.ID;
                    job.DataModel.ItemName = publication.Name;
                    job.DataModel.SubItemKey = firstPubNode.Volume.ID;
                    job.DataModel.SubItemName = firstPubNode.Volume.Name;
                    job.DataModel.ProductKey = (int)((TrsUser)this.ServiceHelper.LoginService.User).ProductId;
                    job.Priority = jobQueue.Priority;
                    job.PubOptions = options;
                    // The hybrid job is inserted as Sendnow before any node history is touched, so
                    // job.ID exists for the audit entries and node keys below. It only moves to
                    // Waiting once every node is stamped. On any exception the job is ended as
                    // failed and the exception is rethrown, so a half-stamped publish is never
                    // left waiting.
                    job.InsertDb(JobQueueStatus.Sendnow);
                    try
                    {
                        foreach (var pubNode in publishedNodes)
                        {
                            // TableFilter nodes are counted in the job but get no audit entry and
                            // no history stamp.
                            if (pubNode.NodeType != NodeType.TableFilter)
                            {
                                var doc = pubNode.GetDocument();

                                // Nodes without a Document get the job ID in place of a rendition
                                // path, so the audit text always has six arguments.
                                if (doc == null)
                                {
                                    this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(pubNode.ID, (long)AuditTargetType.Node,
                                        "AuditTrail.Node.PublishedForHybrid.4", new[] { pubNode.NodeType.ToString(), publication.Name, pubNode.Name, this.ServiceHelper.LoginService.User.Name, job.ID.ToString(), job.ID.ToString() }));
                                }
                                else
                                {
                                    this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(pubNode.ID, (long)AuditTargetType.Node,
                                        "AuditTrail.Node.PublishedForHybrid.4", new[] { pubNode.NodeType.ToString(), publication.Name, pubNode.Name, this.ServiceHelper.LoginService.User.Name, doc.DmsRendition.ReferencePath, job.ID.ToString() }));
                                }
                                
                                pubNode.NodeHistory.LastQueuedForHybridPublish = DateTime.Now;
                                pubNode.NodeHistory.LastPublishedJobKey = job.ID;
                                // Inserting at position 0 keeps AllJobKeys newest first. For
                                // example, keys [12, 7] become [31, 12, 7] after job 31.
                                pubNode.NodeHistory.AllJobKeys.Insert(0, job.ID);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        job.EndJob(false);
                        throw;
                    }

                    // This status change runs only after the loop has stamped every non-filter
                    // node. Moving it above the loop would let the job start before the node
                    // history records it.
                    job.UpdateDb(JobQueueStatus.Waiting, true);
                    message = "Publishing jobs for " + publication.Name + " have been sent to the server.";
                }
            }
            else
            {
                // Outside hybrid mode, each selected volume name gets its own job and its own
                // volume audit entry. All those jobs share the same options instance. The
                // publication-level audit entry follows once, after the loop.
                foreach (string volumeName in jobQueue.SelectedVolumes)
                {
                    job = this.CreateJobQueue();
                    job.JobType = JobQueueType.PublicationPublish;
                    IVolume volume = this.GetVolune(volumeName, publication.Volumes as VolumeCollection);
                    job.DataModel.ItemKey = volume.Publication.ID;
                    job.DataModel.ItemName = publication.Name;
                    job.DataModel.SubItemKey = volume.ID;
                    job.DataModel.SubItemName = volume.Name;
                    job.DataModel.ProductKey = (int)((TrsUser)this.ServiceHelper.LoginService.User).ProductId;
                    job.Priority = jobQueue.Priority;
                    job.PubOptions = options;
                    job.InsertDb();
                    this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(volume.Publication.ID, (long)AuditTargetType.Publication, "AuditTrail.Volume.Published.5", new[] { volume.Name, volume.Publication.Name, volume.Publication.PublicationType.Name, volume.Publication.PublicationType.Product.Name, volume.Publication.PublicationType.Product.Category.Name }));

                }

                this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(publication.ID, (long)AuditTargetType.Publication,
                       "AuditTrail.Publication.Published.4", new[] { publication.Name, publication.PublicationType.Name, publication.PublicationType.Product.Name, publication.PublicationType.Product.Category.Name }));
                message = "Publishing jobs for " + publication.Name + " have been sent to the server.";
            }

            return message;
        }
        /// <summary>
        /// It Calls a function to queue up tables to be processed during an Action. IN API. 
        /// </summary>
        /// <param name="jobQueue">Collect Data of Queues.</param>
        /// <param name="isCancelToken">Indicate user want to cancel following this operation or not.</param> 
        /// <returns>A string indicate that the job is running or not.</returns>
        public async Task<string> QueueTables(QueueTableOptionsModel jobQueue, CancellationToken isCancelToken)
        {
            string message = "";
            var warnings = new List<string>();
            PubJobOptions options = this.CreatePubJobOptions();
            options.Initialize(jobQueue.OptionString);
            options.Property?.SetValue("Job Type", ((JobQueueType)jobQueue.JobType).ToString("f"));
            AddCluster(options, jobQueue.Cluster);
            var publication = await this.GetPublicationLogicService.GetPublication(jobQueue.UserName, jobQueue.PublicationId, true);
            bool success = false;

            var pubNodes = this.GetPubNodes(jobQueue.SelectedNodeIds, publication.RootNode.ChildNodes);

            var allTableNodes = publication.GetAllTableNodes();

            if (jobQueue.QueueSelected)
            {
                // Every job in this branch is filed under the volume of the first table node in
                // the publication, not the volume of the node being queued.
                var selectedNode = allTableNodes.FirstOrDefault();

                foreach (var pubNode in pubNodes)
                {
                    if (pubNode is ITableNode)
                    {
                        IJob job = this.CreateJobQueue();
                        job.JobType = JobQueueType.BrowserTOCGeneration;
                        job.DataModel.ItemKey = publication.ID;
                        job.DataModel.ItemName = publication.Name;
                        job.DataModel.SubItemKey = selectedNode.Volume.ID;
                        job.DataModel.SubItemName = selectedNode.Volume.Name;
                        job.DataModel.ProductKey = (int)((TrsUser)this.ServiceHelper.LoginService.User).ProductId;
                        job.Priority = JobQueuePriority.Normal;

                        // A node whose ID cannot be set is reported as a warning and skipped. The
                        // remaining table nodes are still queued.
                        if (!options.SetNodeID(pubNode.ID))
                        {
                            string queueJobErrorMessage = "Couldn't queue table job for node with id {0}.";
                            queueJobErrorMessage += "  Please check the log file for more details.";
                            queueJobErrorMessage = string.Format(queueJobErrorMessage, pubNode.ID.ToString());
                            warnings.Add(queueJobErrorMessage);
                            continue;
                        }

                        job.PubOptions = options;
                        job.InsertDb();
                        success = true;
                    }
                }
            }
            else if (allTableNodes.Length > 0)
            {
                // Without QueueSelected, a single job covering the publication is queued. It
                // carries no node ID, and the selected nodes are not consulted.
                IJob job = this.CreateJobQueue();
                var selectedNode = allTableNodes[0];
                job.JobType = JobQueueType.BrowserTOCGeneration;
                job.DataModel.ItemKey = publication.ID;
                job.DataModel.ItemName = publication.Name;
                job.DataModel.SubItemKey = selectedNode.Volume.ID;
                job.DataModel.SubItemName = selectedNode.Volume.Name;
                job.DataModel.ProductKey = (int)((TrsUser)this.ServiceHelper.LoginService.User).ProductId;
                job.Priority = JobQueuePriority.Normal;
                job.PubOptions = options;
                job.InsertDb();
                success = true;
            }

            if (!success)
            {
                string queueJobErrorMessage = "No tables have been found for queueing from the selected nodes in the Publication Browser.  No jobs have been sent to the server.";
                warnings.Add(queueJobErrorMessage);
            }

            if (warnings.Count > 0)
            {
                string insertMessage = "The following warnings/errors have occurred while trying to queue these table jobs:";

                foreach (string row in warnings)
                {
                    insertMessage += "\r\n" + row;
                }
                message = insertMessage;
            }
            if (success)
            {
                if (!string.IsNullOrEmpty(message))
                {
                    message += "\r\n";
                }

                // The success line is appended after any warnings, with a line break between them,
                // so partial failures stay visible.
                message += "Table Generation job for '" + publication.Name + "' has been sent to the server.";
            }

            this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(publication.ID, (long)AuditTargetType.Publication, "AuditTrail.Publication.TableOfContentsGeneration.1", new[] { publication.Name }));
            return message;
        }
        /// <summary>
        /// Helper function to queue a table generation job.  Used by web api methods.
        /// </summary>
        /// <param name="securityKey">THe session security key for the current user.</param>
        /// <param name="publicationId">Selected Publication</param>
        /// <param name="tableType">Table Type</param>
        /// <param name="skipLatest">Indicate which latest version of table to queue..</param>
        /// <param name="cluster">Selected Cluster.</param>
        /// <returns>A string indicate the the process results.</returns>
        public async Task<string> QueueTable(string securityKey, long publicationId, int tableType, bool skipLatest, string cluster)
        {
            string message = "";
            // tableType 1 means Word, 2 means PDF and 3 means both. For example, tableType 3
            // writes Word='True' and Pdf='True'. Any other value turns both off.
            bool isWordType = tableType == 1;
            bool isPdfType = tableType == 2;
            bool isPdfWordType = tableType == 3;
            var warnings = new List<string>();
            // Boolean interpolation produces "True" or "False" in the option XML, for example
            // SkipLatest='False'.
            var optionStr = $"<VELVOVOPublisher version=\"3.0\"><JobOptions><Option name='SkipLatest' value='{skipLatest}' /><Option name='Word' value='{isWordType || isPdfWordType}' /><Option name='Pdf' value='{isPdfType || isPdfWordType}' /></JobOptions></VELVOVOPublisher>";
            PubJobOptions options = this.CreatePubJobOptions();
            options.Initialize(optionStr);
            options.Property?.SetValue("Job Type", JobQueueType.BrowserTOCGeneration.ToString("f"));
            AddCluster(options, cluster);
            var publication = await this.GetPublicationLogicService.GetPublication(securityKey, publicationId, true);
            var pubNodes = publication.GetAllTableNodes().ToList();
            bool success = false;

            if (pubNodes.Count > 0)
            {
                IJob job = this.CreateJobQueue();
                var pubNode = pubNodes[0];
                job.JobType = JobQueueType.BrowserTOCGeneration;
                job.DataModel.ItemKey = publicationId;
                job.DataModel.ItemName = publication.Name;
                job.DataModel.SubItemKey = pubNode.Volume.ID;
                job.DataModel.SubItemName = pubNode.Volume.Name;
                job.DataModel.ProductKey = (int)((TrsUser)this.ServiceHelper.LoginService.User).ProductId;
                job.Priority = JobQueuePriority.Normal;
                job.PubOptions = options;
                job.InsertDb();
                success = true;
            }

            if (!success)
            {
                message = "No tables have been found for queueing from the selected ";
                message += "nodes in the Publication Browser.  No jobs have been sent to the server.";

                warnings.Add(message);

                if (warnings.Count > 0)
                {
                    string insertMessage = "The following warnings/errors have occurred while trying to queue these table jobs:";

                    foreach (string row in warnings)
                    {
                        insertMessage += "\r\n" + row;
                    }
                    message = insertMessage;
                }
            }

            // This audit entry is written before the message is settled and regardless of the
            // outcome.
            this.ServiceHelper.AuditTrailService.Audit(new TrsHistory(publication.ID, (long)AuditTargetType.Publication, "AuditTrail.Publication.TableOfContentsGeneration.1", new[] { publication.Name }));

            if (success)
            {
                message = "Table Generation job for '" + publication.Name + "' has been sent to the server.";
            }

            return message;
        }


        /// <summary>
        /// It calls a method that returns a list of view to logs of jobs.
        /// </summary>
        /// <param name="jobId">Id of job.</param>
        /// <returns>A list of view of log of jobs.</returns>
        public List<ProcessLogView> GetAllLogsByJobId(long jobId)
        {
            var timezone = this.UserService.Value.GetCurrentTimeZoneUser(this.LoggedinUser);
            var pub = new List<ProcessLogView>();

            // Each call creates a new JobQueueManagerDlgLogic, so the job lookup and the log
            // lookup use separate instances.
            IJob job = this.CreateJobQueueManagerDlgLogic().GetJobWithID(jobId);
            TaskLogCollection logs = this.CreateJobQueueManagerDlgLogic().GetTaskLogs(job);

            // A job with no task logs yields an empty list rather than null.
            if (logs == null)
            {
                return pub;
            }

            var submission = this.GetSubmissionInfoOfJob(job);
            Formatter formatter = this.CreateFormatter();

            foreach (ITaskLog taskLog in logs)
            {
                var process = new ProcessLogView();
                string date = string.Empty;
                string message = taskLog.Text;

                // The log text is expected as "<timestamp> : <message>". Text with no " : "
                // separator, or a prefix that does not parse, gets the current time instead.
                int posToSeparate = message.IndexOf(" : ");

                if (posToSeparate != -1)
                {
                    date = message.Substring(0, posToSeparate);
                }

                process.JobId = taskLog.DataModel.JobKey;
                // The parsed time is treated as server-local and converted into the current user's
                // time zone.
                process.ProcessDate = VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(DateTime.TryParse(date, out DateTime tryPase) ? tryPase : DateTime.Now, timezone);
                process.ProcessType = taskLog.JobQueue.JobType.ToString();
                process.Format = taskLog.Format;
                process.Description = formatter.GetDescription(taskLog, submission);
                process.ErrorType = taskLog.Type.ToString();
                process.Params = taskLog.Arguments;
                pub.Add(process);
            }

            return pub;
        }

        /// <summary>
        /// Get submission information of job.
        /// </summary>
        /// <param name="job">Instance of job.</param>
        /// <returns>Submission info.</returns>
        public ISubmission GetSubmissionInfoOfJob(IJob job)
        {
            var options = job.Options;
            // A job without options still gets a Submission, with every version and region field
            // left null.
            ISubmission submission = new Submission();
            submission.ElnerenVersion = options?.ElnerenDtdVersion;
            submission.IchVersion = options?.IchDtdVersion;
            submission.RegionType = options?.Region;
            submission.RegionVersion = options?.RegionalDtdVersion;
            return submission;
        }
    }
}
