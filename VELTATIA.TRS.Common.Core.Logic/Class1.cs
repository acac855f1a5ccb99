using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System.IO.Compression;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Package.Interface;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Objects;
using System.Security;
using VELTATIA.TRS.WCF.DB.Interface;
using System.Runtime.Remoting;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Job.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// One folder of an XML template. Attributes on the element give its id, title, folder type and
    /// which item kinds it allows.
    /// </summary>
    public class TemplateNode : ITemplateNode
    {
        private readonly XmlElement _xmlElement = null;
        private readonly FolderType _type = FolderType.Basic;
        private readonly ITemplateNode _parent = null;
        private ITemplateNode[] _childNodes = null;
        private readonly ITemplate _template = null;

        public TemplateNode(XmlElement xmlElement, ITemplate template)
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            _xmlElement = xmlElement;
            _template = template;
            // Only the public constructor reads the type from the element. Child nodes get theirs
            // from the caller, so nodes expanded from an include keep the Include type.
            _type = GetType(_xmlElement);
        }
        private TemplateNode(XmlElement xmlElement, ITemplate template, ITemplateNode parent, FolderType type)
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            _xmlElement = xmlElement;
            _template = template;
            _parent = parent;
            _type = type;
        }

        public virtual string Name
        {
            get
            {
                return _xmlElement.Name;
            }
        }

        public virtual string Title
        {
            get
            {
                return _xmlElement.GetAttribute("title");
            }
        }

        protected virtual string GetId(XmlElement xmlElement)
        {
            return xmlElement.GetAttribute("templatenodeid");
        }

        public virtual string Id
        {
            get
            {
                return GetId(_xmlElement);
            }
        }

        protected virtual FolderType GetType(XmlElement xmlElement)
        {
            string nodeType = xmlElement.GetAttribute("nodetype");
            // A missing or blank nodetype means Basic. Any other value must name a FolderType
            // member, ignoring case, or Enum.Parse throws.
            if (StringHelper.IsNullOrEmpty(nodeType, true))
                return FolderType.Basic;

            return (FolderType)Enum.Parse(typeof(FolderType), nodeType, true);
        }

        public virtual FolderType Type
        {
            get
            {
                return _type;
            }
        }

        public virtual bool CanHaveLeaf
        {
            get
            {
                // Each flag attribute is read on every access and not cached.
                return new ConvertHelper().ToBoolean(_xmlElement.GetAttribute("leafnode"));
            }
        }

        public virtual bool CanHaveElneren
        {
            get
            {
                return new ConvertHelper().ToBoolean(_xmlElement.GetAttribute("elneren"));
            }
        }

        public virtual bool CanHaveLabel
        {
            get
            {
                return new ConvertHelper().ToBoolean(_xmlElement.GetAttribute("label"));
            }
        }

        public virtual bool CanHaveNodeExtension
        {
            get
            {
                return new ConvertHelper().ToBoolean(_xmlElement.GetAttribute("nodeextension"));
            }
        }

        public virtual bool CanHaveCustomFolder
        {
            get
            {
                return new ConvertHelper().ToBoolean(_xmlElement.GetAttribute("customfolder"));
            }
        }

        public virtual bool Visible
        {
            get
            {
                return new ConvertHelper().ToBoolean(_xmlElement.GetAttribute("show"));
            }
        }

        public virtual string LeafPath
        {
            get
            {
                return _xmlElement.GetAttribute("leafpath");
            }
        }

        public virtual string FileName
        {
            get
            {
                return _xmlElement.GetAttribute("filename");
            }
        }

        public virtual ITemplateNode Parent
        {
            get
            {
                return _parent;
            }
        }

        public virtual ITemplateNode[] ChildNodes
        {
            get
            {
                // Children are built once on first access and cached. Changes to the XML made
                // later are not seen.
                if (_childNodes == null)
                {
                    ArrayList nodes = new ArrayList();

                    // Only element children are taken. Text, comment and other non-element children
                    // are skipped.
                    foreach (XmlElement childNode in _xmlElement.ChildNodes.OfType<XmlElement>())
                    {
                        FolderType folderType = GetType(childNode);

                        // An include node is not added itself. It is replaced by the body elements
                        // of every child template whose ParentTemplateNodeId matches its id. Those
                        // nodes belong to that child template, with this node as their parent. If
                        // no template matches, the include adds nothing.
                        if (FolderType.Include == folderType) //handles the include node type
                        {
                            foreach (ITemplate template in Template.ChildTemplates)
                            {
                                if (StringHelper.Equals(template.ParentTemplateNodeId, GetId(childNode), true, true, true))
                                {
                                    XmlNode node = template.XmlDocument.SelectSingleNode("/ectdxpress-template/body");
                                    if (node != null)
                                    {
                                        foreach (XmlElement element in node.ChildNodes.OfType<XmlElement>())
                                        {
                                            nodes.Add(new TemplateNode(element, template, this, folderType));
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            nodes.Add(new TemplateNode(childNode, Template, this, folderType));
                        }
                    }
                    _childNodes = (ITemplateNode[])nodes.ToArray(typeof(ITemplateNode));
                }
                return _childNodes;
            }
        }

        public virtual ITemplate Template
        {
            get
            {
                return _template;
            }
        }

    }





    public class PubNodeCollection : SortedList
    {
        private IPubNodeHelper _pubNodeHelperService;

        [global::Unity.Dependency]
        public System.Func<IPubNodeHelper> GetPubNodeHelperService { get; set; }
        protected IPubNodeHelper PubNodeHelperService
        {
            get
            {
                if (_pubNodeHelperService == null && this.GetPubNodeHelperService != null)
                {
                    _pubNodeHelperService = this.GetPubNodeHelperService();
                }
                return _pubNodeHelperService;
            }
        }


        private readonly IPubNode _parentNode;

        /// <summary>
        /// Checks the whole subtree depth-first and stops at the first locked volume. Child
        /// collections of another type are not searched.
        /// </summary>
        public bool ContainsLockedVolumes
        {
            get
            {
                foreach(IPubNode node in this)
                {
                    if (node.Volume.IsLocked) return true;

                    if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                    {
                        PubNodeCollection pubNodeCollection = node.ChildNodes as PubNodeCollection;
                        if (pubNodeCollection != null && pubNodeCollection.ContainsLockedVolumes) return true;
                    }
                }
                return false;
            }
        }

        public bool ContainsGroupedVolumes
        {
            get
            {
                foreach (IPubNode node in this)
                {
                    if (node.Volume.IsGrouped) return true;

                    if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                    {
                        PubNodeCollection pubNodeCollection = node.ChildNodes as PubNodeCollection;
                        if (pubNodeCollection != null && pubNodeCollection.ContainsGroupedVolumes) return true;
                    }
                }
                return false;
            }
        }

        public bool ContainsLockedOrGroupedVolumes
        {
            get
            {
                foreach (IPubNode node in this)
                {
                    if (node.Volume.IsLocked || node.Volume.IsGrouped) return true;

                    if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                    {
                        PubNodeCollection pubNodeCollection = node.ChildNodes as PubNodeCollection;
                        if (pubNodeCollection != null && pubNodeCollection.ContainsLockedOrGroupedVolumes) return true;
                    }
                }
                return false;
            }
        }




        public PubNodeCollection(IPubNode parentNode)
        {
            _parentNode = parentNode;
        }

        [global::Unity.InjectionConstructor]
        public PubNodeCollection()
        {
        }

        public new IPubNode this[int index]
        {
            get
            {
                // An empty list gives null instead of the exception GetByIndex would throw. A
                // non-empty list still throws for an index out of range.
                if (Count == 0) return null;
                return (IPubNode)GetByIndex(index);
            }
            set
            {
                // The setter ignores the index and writes under the value's SortOrder key.
                this[value.SortOrder] = value;
            }
        }

        public void Add(IPubNode value)
        {
            if (value == null)
                return;

            try
            {
                Add(value.SortOrder, value);
            }
            catch
            {
                //-11 gives us essentially 100 microseconds
                double currentSortOrder = value.SortOrder;
                // SortedList.Add throws on a duplicate key, so a clashing SortOrder is bumped by
                // 1e-11 until a free key is found. Example: with 3 and 3.00000000001 taken, a new
                // node at 3 lands on 3.00000000002. The node's SortOrder is only rewritten once
                // its Add succeeds, so key and SortOrder stay equal.
                while (true)
                {
                    double newSortOrder = currentSortOrder + 0.00000000001;
                    try
                    {
                        Add(newSortOrder, value);
                        value.SortOrder = newSortOrder;
                        break;
                    }
                    catch
                    {
                        currentSortOrder = newSortOrder;
                    }
                }
            }
            finally
            {
                // This runs on every path, so the node gets the collection's parent whether it
                // kept its own key or was bumped. With no parent node set, ParentNode is left
                // untouched.
                if (_parentNode != null)
                    value.ParentNode = _parentNode;
            }
        }

        /// <summary>
        /// Inserts a list/range of nodes after a specific node.  This will allow placing things in between nodes
        /// without having to set sortorder individually for each.
        /// </summary>
        /// <param name="nodesToInsert">List of nodes to insert</param>
        /// <param name="insertAfter">Node to insert after</param>
        public void InsertRange(IPubNode[] nodesToInsert, IPubNode insertAfter)
        {
            //reassign sort orders for all nodes, looping through nodes
            //order is key
            double index = 1;
            // The current entries are copied and the list cleared so that every node can be
            // renumbered 1, 2, 3 and so on in its existing order. Keys are reset from the counter,
            // so earlier gaps or bumped fractions disappear.
            SortedList copy = this.Clone() as SortedList;
            this.Clear();

            // A null insertAfter puts the new nodes at the front. Example: two new nodes before
            // existing A and B give new=1, new=2, A=3, B=4.
            if (insertAfter == null)
            {
                //insert first, then loop through regular list adding on the juices
                foreach (IPubNode newNode in nodesToInsert)
                {
                    IPubNode node = newNode; //arg: use foreach variable because it is not indexed
                    node.SortOrder = index;
                    node.ParentNode = _parentNode;
                    index = index + 1;
                    Add(node.SortOrder, node);
                }
            }

            //start looping adding juice as we go
            foreach (IPubNode node in copy.Values)
            {
                node.SortOrder = index;
                index = index + 1;
                Add(node.SortOrder, node);

                // The new nodes follow straight after the matched node, found by reference.
                // Example: A, B, C with insertAfter B and two new nodes give A=1, B=2, new=3,
                // new=4, C=5. If insertAfter is not null and not in the list, the new nodes are
                // never added.
                if (node == insertAfter)
                {
                    foreach (IPubNode newNode in nodesToInsert)
                    {
                        newNode.SortOrder = index;
                        newNode.ParentNode = _parentNode;
                        index = index + 1;
                        Add(newNode.SortOrder, newNode);
                    }
                }
            }

            // The whole renumbered collection is written back in one bulk update with no audit
            // trail and no user.
            PubNodeHelperService.BulkUpdateDb(this, false, "");
        }

        /// <summary>
        /// Lookups use SortOrder as the key, so a node whose SortOrder changed after it was added
        /// is no longer found by IndexOf, Remove or Contains.
        /// </summary>
        public int IndexOf(IPubNode value)
        {
            return IndexOfKey(value.SortOrder);
        }

        public void Remove(IPubNode value)
        {
            Remove(value.SortOrder);
        }

        public bool Contains(IPubNode value)
        {
            // Both checks are needed because another node can hold the same SortOrder key.
            bool containsKey = ContainsKey(value.SortOrder);
            bool containsValue = ContainsValue(value);
            return containsKey && containsValue;
        }

        public bool Contains(NodeType type)
        {
            foreach (IPubNode node in this)
            {
                if (node.NodeType == type)
                    return true;

            }
            return false;
        }

        public IPubNode GetFirst()
        {
            if (Count > 0) return this[0];

            return null;
        }

        public IPubNode GetLast()
        {
            if (Count > 0) return this[Count - 1];

            return null;
        }

        public IPubNode GetPrevious(IPubNode pubNode)
        {
            // IndexOf returns -1 for a node not in the list, so GetPrevious and GetNext give null.
            if (IndexOf(pubNode) > 0)
                return GetByIndex(IndexOf(pubNode) - 1) as IPubNode;

            return null;
        }

        public IPubNode GetNext(IPubNode pubNode)
        {
            if (IndexOf(pubNode) >= 0 && IndexOf(pubNode) < Count - 1)
                return GetByIndex(IndexOf(pubNode) + 1) as IPubNode;

            return null;
        }

        public ArrayList ToArrayList()
        {
            ArrayList list = new ArrayList();

            foreach (IPubNode node in this)
            {
                list.Add(node);
            }
            return list;
        }

        /// <summary>
        /// Enumerating this collection goes through NodeEnumerator, which the foreach loops here
        /// cast to IPubNode.
        /// </summary>
        public override IDictionaryEnumerator GetEnumerator()
        {
            return new NodeEnumerator(this);
        }

        /// <summary>
        /// Used to convert pub tree from unity to a Hashtable for javascript serialization.
        /// </summary>
        /// <returns></returns>
        public HierarchalHashtableCollection ToHierarchalHashtable()
        {
            HierarchalHashtableCollection hierarchalHashtableCollection = new HierarchalHashtableCollection();

            foreach (IPubNode node in this)
            {
                HierarchalHashtable hierarchalHashtable = new HierarchalHashtable(node.Object2HasTable());
                hierarchalHashtableCollection.Add(hierarchalHashtable);
                if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                {
                    PubNodeCollection pubNodeCollection = node.ChildNodes as PubNodeCollection;
                    if (pubNodeCollection != null)
                        hierarchalHashtable.Children.AddRange(pubNodeCollection.ToHierarchalHashtable());
                }
            }

            return hierarchalHashtableCollection;
        }

        /// <summary>
        /// Inserts this collection into the db.
        /// </summary>
        public void InsertDb(bool logAuditTrail)
        {
            // The bulk insert takes the list by ref, so it may replace the local reference; this
            // collection itself is not reassigned.
            SortedList p = this;
            PubNodeHelperService.BulkInsertDb(ref p, _parentNode, logAuditTrail);
        }

        /// <summary>
        /// Updates this collection into the dB
        /// </summary>
        /// <param name="logAuditTrail"></param>
        /// <param name="user"></param>
        public void UpdateDb(bool logAuditTrail, bool recursiveUpdate, string user = "")
        {
            //This updates the collection recursively
            if (!recursiveUpdate)
            {
                // A non-recursive update passes only this level's nodes as an array. The recursive
                // one passes the collection itself. The ToArray call requires every entry to be a
                // PubNode.
                PubNodeHelperService.BulkUpdateDb(ToArrayList().ToArray(typeof(PubNode)) as IPubNode[], logAuditTrail, user);
            }
            else
            {
                PubNodeHelperService.BulkUpdateDb(this, logAuditTrail, user);
            }
        }

        /// <summary>
        /// Loops through each pub node, logging this pub nodes
        /// update audit trail and then calling LogUpdateAuditTrail
        /// for each of its children.
        /// </summary>
        /// <param name="user"></param>
        public void LogUpdateAuditTrail(string user = "")
        {
            foreach (IPubNode node in this)
            {
                node.LogUpdateAuditTrail(user);
                if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                {
                    PubNodeCollection pubNodeCollection = node.ChildNodes as PubNodeCollection;
                    if (pubNodeCollection != null)
                        pubNodeCollection.LogUpdateAuditTrail(user);
                }
            }
        }


        /// <summary>
        /// Loops through each pub node, logging this pub nodes
        /// insert audit trail and then calling LogInsertAuditTrail
        /// for each of its children.
        /// </summary>
        public void LogInsertAuditTrail()
        {
            foreach (IPubNode node in this)
            {
                node.LogInsertAuditTrail();
                if (node.ChildNodes != null && node.ChildNodes.Count > 0)
                {
                    PubNodeCollection pubNodeCollection = node.ChildNodes as PubNodeCollection;
                    if (pubNodeCollection != null)
                        pubNodeCollection.LogInsertAuditTrail();
                }
            }
        }
    }



    /// <summary>
    /// Pub history bean.  This class helps display node publish and create dates.  It also
    /// helps us determine some of the queueing rules around publishing a page that has
    /// already been published.
    /// </summary>
    public class PubNodeHistory : IPubNodeHistory
    {
        #region dependency injection resolver methods

        private IDBPublicationHistoryRepository _dbPublicationHistoryRepository;
        private IDBNodeHistoryRepository _dbNodeHistoryRepository;
        private IDBJobQueueRepository _dbJobQueueRepository;

        [global::Unity.Dependency]
        public System.Func<IDBPublicationHistoryRepository> GetDBPublicationHistoryRepository { get; set; }
        protected IDBPublicationHistoryRepository DBPublicationHistoryRepository
        {
            get
            {
                if (_dbPublicationHistoryRepository == null && this.GetDBPublicationHistoryRepository != null)
                {
                    _dbPublicationHistoryRepository = this.GetDBPublicationHistoryRepository();
                }
                return _dbPublicationHistoryRepository;
            }
        }

        [global::Unity.Dependency]
        public System.Func<IDBNodeHistoryRepository> GetDBNodeHistoryRepository { get; set; }
        protected IDBNodeHistoryRepository DBNodeHistoryRepository
        {
            get
            {
                if (_dbNodeHistoryRepository == null && this.GetDBNodeHistoryRepository != null)
                {
                    _dbNodeHistoryRepository = this.GetDBNodeHistoryRepository();
                }
                return _dbNodeHistoryRepository;
            }
        }

        [global::Unity.Dependency]
        public System.Func<IDBJobQueueRepository> GetDBJobQueueRepository { get; set; }
        protected IDBJobQueueRepository DBJobQueueRepository
        {
            get
            {
                if (_dbJobQueueRepository == null && this.GetDBJobQueueRepository != null)
                {
                    _dbJobQueueRepository = this.GetDBJobQueueRepository();
                }
                return _dbJobQueueRepository;
            }
        }

        #endregion


        /// <summary>
        /// The logger is per instance, named after this class.
        /// </summary>
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Hashtable _jobKeysCached = new Hashtable();
        public virtual Hashtable JobKeysCached { get { return _jobKeysCached; } protected set { _jobKeysCached = value; } }
        protected virtual DataTable HistoryForAllNodes { get; set; } = null;
        protected bool Subscribed { get; set; } = false;
        public IPublication Publication { get; set; }
        private DateTime _lastQueued = DateTime.MinValue;
        private DateTime _created = DateTime.MinValue;
        private DateTime _lastModified = DateTime.MinValue;
        private long _lastPublishedJobKey = -1;
        private ArrayList _allJobKeys = new ArrayList();
        private DataTable _history;

        [global::Unity.InjectionConstructor]
        public PubNodeHistory()
        {
        }

        public PubNodeHistory(IPubNode node)
        {
            Node = node;
        }

        /// <summary>
        /// This contructor should only be used internally for performance.
        /// It would otherwise cost calling publication.GetPublication() in the
        /// getters.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="publication"></param>
        public PubNodeHistory(IPubNode node, IPublication publication)
        {
            Node = node;
            Publication = publication;
        }

        public virtual DataTable NodeHistoryForCurrentPubCache { get; }

        #region Public Methods and Properties
        /// <summary>
        /// Resets the cach for this node that is returned by the GetPublishedForHybridInfo
        /// method.  If we need a way to force a refresh, we could call this method, and
        /// then call GetPublishedForHybridInfo to get that info back into the cache.
        /// </summary>
        public virtual void ResetPubNodeHistoryCache()
        {
            HistoryForAllNodes = null;
        }

        /// <summary>
        /// The node this history is related to.
        /// </summary>
        public IPubNode Node { get; set; }

        /// <summary>
        /// Resets the JobKeysCached hashtable.  This should be called if we are dealing with a big time 
        /// action like a publish all (task category), that has been queued from the same code segement
        /// so we need to reset this cache because we know we will have new info about job keys on nodes.
        /// </summary>
        public virtual void ResetJobKeyCache()
        {
            JobKeysCached = new Hashtable();
        }


        /// <summary>
        /// This will set or return the last published job key for this node.  If it is not set
        /// it will default to the last job key from history.  If we have not yet published the
        /// node, this will return a -1;
        /// </summary>
        public virtual long LastPublishedJobKey
        {
            get
            {
                // -1 means not yet known. The newest job key is then taken from AllJobKeys[0], so
                // a node never queued stays -1.
                if (_lastPublishedJobKey != -1) return _lastPublishedJobKey;

                if (AllJobKeys.Count > 0)
                    _lastPublishedJobKey = Convert.ToInt64(AllJobKeys[0]); 
               
                return _lastPublishedJobKey;
            }
            set
            {
                _lastPublishedJobKey = value;
                // The setter also puts the key at the front of the cached list. That makes it the
                // first key GetPublishedForHybridInfo checks, and it stops AllJobKeys reloading
                // from history.
                _allJobKeys.Insert(0, value);
            }
        }

        /// <summary>
        /// This is the engine that helps us determine the status of a page (given the job manager rules).  From this method, the
        /// out vars will indicate whether the page is queued to publish, and if it is already published, it will tell us the date
        /// that it was published.  One call will provide us all the data we need for that node.  It also caches the results
        /// so each node will only pull back the data from the database once.
        /// </summary>
        /// <param name="isQueued"></param>
        /// <param name="datePublished"></param>
        public virtual void GetPublishedForHybridInfo(out bool isQueued, out DateTime datePublished)
        {
            long jobKeyFilter = -1;

            if (AllJobKeys.Count == 0)
            {
                isQueued = false;
                datePublished = DateTime.MinValue;
                return;
            }

            try
            {
                // Job keys are tried newest first. The first job found that is not in exception or
                // cancellation decides the result. Keys with no history row, or exception jobs, go
                // on to the next key.
                foreach (object jobKeys in AllJobKeys)
                {
                    jobKeyFilter = (long)jobKeys;
                   
                    // Results are cached per key, including null for a key with no row, so each
                    // key is looked up in the data table only once until ResetJobKeyCache is
                    // called.
                    if (JobKeysCached.ContainsKey(jobKeyFilter))
                    {
                        if (JobKeysCached[jobKeyFilter] == null)
                        {
                            continue;
                        }
                        object[] cachedObjects = JobKeysCached[jobKeyFilter] as object[];
                        if ((bool)cachedObjects[2])
                        {
                            continue;//continue if exception job
                        }
                        isQueued = (bool)cachedObjects[0];
                        datePublished = Convert.ToDateTime(cachedObjects[1]);
                        return;
                    }
                    else
                    {
                        string filter = string.Format("treenodekey='{0}' and param5='{1}'",
                                                      Node.ID,
                                                      jobKeyFilter);

                        // NodeHistoryForCurrentPubCache has only a getter, so it stays null here
                        // unless a subclass overrides it. Select on null throws and is logged by
                        // the catch below.
                        DataRow[] rows = NodeHistoryForCurrentPubCache.Select(filter); //search both publish and queued
                        bool found = false;
                        long? jobStatus = null;
                        DateTime? jobStart = null, jobEnd = null;
                        if (rows.Length > 0)
                        {
                            DataRow row = rows[0];
                            found = true;
                            jobStatus = row["jobstatus"] != DBNull.Value ? Convert.ToInt64(row["jobstatus"]) : (long?)null;
                            jobStart = row["jobstartdate"] != DBNull.Value ? Convert.ToDateTime(row["jobstartdate"]) : (DateTime?)null;
                            jobEnd = row["jobenddate"] != DBNull.Value ? Convert.ToDateTime(row["jobenddate"]) : (DateTime?)null;                            
                        }
                        if (found)
                        {
                            // A null status becomes 0 after Convert.
                            int jobStatusInt = Convert.ToInt32(jobStatus);
                            bool exceptionJob = jobStatusInt == (int)PublishStatusHelper.Status.EXCEPTION || jobStatusInt == (int)PublishStatusHelper.Status.CANCELLATIONREQUESTED;
                            isQueued = jobStatusInt == (int)PublishStatusHelper.Status.QUEUED || jobStatusInt == (int)PublishStatusHelper.Status.STARTED;
                            // A publish date is set only for a completed job with an end date.
                            // Otherwise it is MinValue.
                            datePublished = (jobEnd.HasValue && jobStatusInt == (int)PublishStatusHelper.Status.COMPLETED) ? Convert.ToDateTime(jobEnd) : DateTime.MinValue;
                            JobKeysCached.Add(jobKeyFilter, new object[] { isQueued, datePublished, exceptionJob });
                            if (exceptionJob) continue; //continue if exception job
                            return;
                        }
                        else
                        {
                            JobKeysCached.Add(jobKeyFilter, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // Reached when every key was skipped or an error was logged: not queued and never
            // published.
            isQueued = false;
            datePublished = DateTime.MinValue;
        }
        public virtual bool WasQueuedForJobKey(long jobKey, IPublication publication)
        {
            Publication = publication;
            // The key matches the string param5 column, across all actions for this node.
            string filter = "param5='" + jobKey.ToString() + "'";
            DataTable history = AllHistory;
            if (history == null) return false;
            DataRow[] rows = history.Select(filter); //search both publish and queued

            return rows.Length > 0;
        }

        /// <summary>
        /// Retrieves the last queued date for a given node.
        /// </summary>
        public virtual DateTime LastQueuedForHybridPublish
        {
            get
            {
                // MinValue means not loaded yet. A node with no matching history reads the table
                // again on each access.
                if (_lastQueued != DateTime.MinValue) return _lastQueued;

                if (_history == null) RefreshHistory();

                object lastQueued = RetrieveFromHistory(AuditTrailCode.PUBLISHCLICKEDQUEUING, "ActionDate");
                _lastQueued = lastQueued == null ? DateTime.MinValue : Convert.ToDateTime(lastQueued);

                return _lastQueued;
            }

            set
            {
                _lastQueued = value;
            }
        }


        /// <summary>
        /// Retrieves the date a node was created
        /// </summary>
        public virtual DateTime Created
        {
            get
            {
                if (_created != DateTime.MinValue) return _created;

                if (_history == null) RefreshHistory();
                object created = RetrieveFromHistory(AuditTrailCode.PUBCREATE, "ActionDate");
                _created = created == null ? DateTime.MinValue : Convert.ToDateTime(created);

                return _created;
            }

            set
            {
                _created = value;
            }
        }

        /// <summary>
        /// Retrieves the date a node was last modified
        /// </summary>
        public virtual DateTime LastModified
        {
            get
            {
                if (_lastModified != DateTime.MinValue) return _lastModified;

                if (_history == null) RefreshHistory();
                object modified = RetrieveFromHistory(AuditTrailCode.PUBLISHNODEMODIFIED, "ActionDate");
                _lastModified = modified == null ? DateTime.MinValue : Convert.ToDateTime(modified);

                return _lastModified;
            }

            set
            {
                _lastModified = value;
            }
        }

        /// <summary>
        /// This collection is used to determine if we should be allowing certain actions (hybrid method).  This
        /// collection is initialized with all of the node history for a given node.
        /// </summary>
        public virtual DataTable AllHistory
        {
            get
            {
                if (_history == null)
                {
                    RefreshHistory();
                }

                return _history;
            }
        }

        /// <summary>
        /// Returns all the jobkeys from history.
        /// </summary>
        public virtual ArrayList AllJobKeys
        {
            get
            {
                // A non-empty list is returned as is. An empty one is rebuilt from history each
                // time, so a node with no queue entries queries again on every access.
                if (_allJobKeys.Count > 0) return _allJobKeys;

                if (_history == null) RefreshHistory();

                if (_history != null && _history.Rows.Count > 0)
                {
                    string filter = string.Format("ActionCode={0}",
                                                  Convert.ToInt32(AuditTrailCode.PUBLISHCLICKEDQUEUING));

                    DataRow[] rows = _history.Select(filter);

                    foreach (DataRow row in rows)
                    {
                        long jobKey;
                        // Only param5 values that parse as positive longs count. Blank or
                        // non-numeric values and zero are skipped. The order follows the history
                        // rows.
                        if (long.TryParse(row["param5"].ToString(), out jobKey))
                        {
                            if (jobKey > 0)
                            {
                                _allJobKeys.Add(jobKey);
                            }
                        }
                    }
                }

                return _allJobKeys;
            }

            set
            {
                _allJobKeys = value;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// This method will pull back a value in our node history table. It searches history
        /// by audit trail code, and pulls back the value you are after on the column passed.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        private object RetrieveFromHistory(AuditTrailCode code, string column)
        {
            if (_history == null || _history.Rows == null || _history.Rows.Count == 0) return null;

            string filter = string.Format("actioncode={0} and actiondate is not null",
                                          Convert.ToInt32(code));
            object rowValueRetrieved = null;

            DataRow[] rows = _history.Select(filter);

            if (rows.Length > 0)
            {
                // The first matching row is taken as the table stands, with no sort by date.
                rowValueRetrieved = rows[0][column];
            }

            return rowValueRetrieved == DBNull.Value ? null : rowValueRetrieved;
        }

        /// <summary>
        /// refreshes the history for this node from the node history of the current publication.
        /// </summary>
        public virtual void RefreshHistory()
        {
            // Without a node or its publication, _history stays null and the callers return their
            // defaults.
            if (Node == null || Node.Publication == null) return;

            try
            {
                // When the shared cache is null, _history stays null, so every history getter
                // tries again on its next access.
                if (NodeHistoryForCurrentPubCache != null)
                {
                    _history = CreateNewTableForHistory();
                    // Only the four columns made by CreateNewTableForHistory are kept from each
                    // imported row.
                    DataRow[] rows = NodeHistoryForCurrentPubCache.Select("treenodekey=" + Node.ID.ToString());
                    foreach (DataRow row in rows)
                    {
                        _history.ImportRow(row);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc);
                // Rethrowing with throw exc resets the stack trace to this line.
                throw exc;
            }
        }

        private DataTable CreateNewTableForHistory()
        {
            DataTable table = new DataTable();
            table.Columns.Add("actioncode", typeof(int));
            table.Columns.Add("actiondate", typeof(DateTime));
            table.Columns.Add("treenodekey", typeof(long));
            table.Columns.Add("param5", typeof(string));

            return table;
        }
        public void SetAllHistory(DataTable dataTable)
        {
            // This fills HistoryForAllNodes, not the table RefreshHistory reads from.
            HistoryForAllNodes = dataTable;
        }

        #endregion

    }
}
