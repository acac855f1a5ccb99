/*
 * Builds the logged-in user's review list as a tree of application, sequence and leaf nodes, and
 * adds or removes entries in that list. GetSortNodeList collects the names of the applications the
 * user is granted and loads the user's review rows through the injected service. BuildSortListNode
 * then turns each row that belongs to a granted application into a leaf node held in a SortedList.
 * BuildPadTreeView walks that sorted list once, grouping the leaves under application and sequence
 * nodes. The delete methods and GetAllMyReview use the same granted-application filter, so entries
 * in applications the user cannot access are neither shown nor deletable here.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unity;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Pads
{
    public class MyReviewPad : PadBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public MyReviewPad()
        {
        }

        /// <summary>
        /// The code calls these factories once per data row and fills each result from that row
        /// with Data2Object.
        /// </summary>
        [Dependency]
        public Func<IMyReview> MyReviewService { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Logic.LeafObject> LeafObject { get; set; }

        [Dependency]
        public Func<IDmsVersion> DmsVersion { get; set; }

        [Dependency]
        public Func<IDmsRendition> DmsRendition { get; set; }

        [Dependency]
        public Func<IDmsDocument> DmsDocument { get; set; }

        /// <summary>
        /// The loop keeps one current application node and one current sequence node. It assumes
        /// leaves of the same application and sequence arrive next to each other, which the sorted
        /// keys from BuildSortListNode provide. The sub argument is not used, and GetSortNodeList
        /// is called with null.
        /// </summary>
        protected override void BuildPadTreeView(PadTreeNode rootNode, ISubmission sub)
        {
            SortedList padLeafNodeList = GetSortNodeList(null);
            var sortedEnumerator = padLeafNodeList.GetEnumerator();
            PadTreeNode currentAppTreeNode = null, currentSubTreeNode = null;
            while (sortedEnumerator.MoveNext())
            {
                PadTreeNode currentLeafTreeNode = sortedEnumerator.Value as PadTreeNode;
                Models.MyReviewPad padMyReview = (currentLeafTreeNode.Tag as Models.MyReviewPad);
                string currentAppName = padMyReview.ItemName;
                // SubItem is padded to four digits, so 7 becomes "0007", the same text used in the
                // sort key and in the sequence node name.
                string currentSequenceNumber = Convert.ToInt32(padMyReview.SubItem).ToString("0000");
                // On the first leaf, only the application and sequence nodes are created here. The
                // leaf itself is added by the branch below, because both names then match.
                if (currentAppTreeNode == null)
                {
                    currentAppTreeNode = new PadTreeNode();
                    currentAppTreeNode.Name = currentAppName;
                    currentAppTreeNode.Key = GetHashKey(currentAppName.ToUpper());
                    currentSubTreeNode = new PadTreeNode();
                    currentSubTreeNode.Name = currentSequenceNumber;
                    currentSubTreeNode.Key = GetHashKey(currentAppName.ToUpper(), currentSequenceNumber);
                    currentAppTreeNode.Children.Add(currentSubTreeNode);
                }
                if (currentAppName == currentAppTreeNode.Name)
                {
                    if (currentSequenceNumber == currentSubTreeNode.Name)
                    {
                        currentSubTreeNode.Children.Add(currentLeafTreeNode);
                    }
                    else
                    {
                        // A new sequence within the same application: start a sequence node and
                        // attach it to the current application.
                        currentSubTreeNode = new PadTreeNode();
                        currentSubTreeNode.Name = currentSequenceNumber;
                        currentSubTreeNode.Key = GetHashKey(currentAppName.ToUpper(), currentSequenceNumber);
                        currentSubTreeNode.Children.Add(currentLeafTreeNode);
                        currentAppTreeNode.Children.Add(currentSubTreeNode);
                    }
                }
                else
                {
                    // The application changed, so the finished application node goes to the root
                    // before a new one is started with this leaf already in it.
                    rootNode.Children.Add(currentAppTreeNode);
                    currentAppTreeNode = new PadTreeNode();
                    currentAppTreeNode.Name = currentAppName;
                    currentAppTreeNode.Key = GetHashKey(currentAppName.ToUpper());
                    currentSubTreeNode = new PadTreeNode();
                    currentSubTreeNode.Name = currentSequenceNumber;
                    currentSubTreeNode.Key = GetHashKey(currentAppName.ToUpper(), currentSequenceNumber);
                    currentAppTreeNode.Children.Add(currentSubTreeNode);
                    currentSubTreeNode.Children.Add(currentLeafTreeNode);
                }
            }
            // The last application is still pending after the loop. With an empty list, nothing is
            // added to the root.
            if (currentAppTreeNode != null)
                rootNode.Children.Add(currentAppTreeNode);
        }

        /// <summary>
        /// Works from the logged-in user rather than from sub. The Hashtable of granted application
        /// names is the permission filter used in BuildSortListNode. Hashtable.Add throws
        /// ArgumentException if two grants share a name.
        /// </summary>
        protected override SortedList GetSortNodeList(ISubmission sub)
        {
            Hashtable ht = new Hashtable();
            GrantedEctdApplicationCollection grantedApplication;
            var curD = GetGrantedEctdApplication();
            DataSet dsMyReview = null;
            grantedApplication = (GrantedEctdApplicationCollection)curD.GetGrantedApplications(LoggedinUser, true);
            foreach (GrantedEctdApplication ga in grantedApplication)
            {
                ht.Add(ga.Application.Name, ga);
            }

            dsMyReview = MyReviewService().GetMyReviewDataSet(LoggedinUser);
            return BuildSortListNode(dsMyReview, ht);
        }

        /// <summary>
        /// Delete multiple MyReview objects.
        /// </summary>
        /// <param name="myReviewList"></param>
        /// <returns></returns>
        public bool DeleteMultipleMyReview(List<Models.MyReviewPad> myReviewList)
        {
            // Null or empty input returns false without touching the store.
            if (myReviewList == null || myReviewList.Count == 0)
            {
                return false;
            }

            // Only entries returned by GetAllMyReview can be deleted, and those are already
            // limited to granted applications. Negative IDs are excluded. Input IDs that match
            // nothing are skipped silently, and the method still returns true.
            var toBeDeletedMyReview = GetAllMyReview().Where(mr => mr.ID >= 0 && myReviewList.Exists(e => mr.ID == e.ID)).ToList();
            foreach (var mr in toBeDeletedMyReview)
            {
                mr.DeleteDb();
                // Each deletion writes its own audit entry with the node key and title. The audit
                // task is not awaited.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(mr.NodeKey, (long)AuditLogActionType.Write, "AuditTrail.Leaf.RemovedFromMyReview.2",
                    mr.Title, this.LoggedinUser.Name));
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh tree over the whole review list on every call.
        /// </summary>
        public PadTreeNode GetMyReview()
        {
            PadTreeNode tree = new PadTreeNode();
            BuildPadTreeView(tree, null);
            return tree;
        }

        /// <summary>
        /// Returns false when the ID is absent or belongs to an application the user is not
        /// granted, because the lookup goes through GetAllMyReview.
        /// </summary>
        public bool DeleteMyReview(long id)
        {
            var myReview = GetAllMyReview().Where(mr => mr.ID == id).FirstOrDefault();
            if (myReview == null)
            {
                return false;
            }

            myReview.DeleteDb();
            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(myReview.NodeKey, (long)AuditLogActionType.Write, "AuditTrail.Leaf.RemovedFromMyReview.2",
                myReview.Title, this.LoggedinUser.Name));
            return true;
        }

        /// <summary>
        /// Gets all accessible MyReview objects.
        /// </summary>
        /// <returns>A list of MyReview objects</returns>
        public List<MyReview> GetAllMyReview()
        {
            // Uses the same granted-application filter as GetSortNodeList, but returns the filled
            // service objects instead of tree nodes.
            var result = new List<MyReview>();
            Hashtable ht = new Hashtable();
            var grantedApplication = (GrantedEctdApplicationCollection)GetGrantedEctdApplication().GetGrantedApplications(LoggedinUser, true);
            foreach (GrantedEctdApplication ga in grantedApplication)
            {
                ht.Add(ga.Application.Name, ga);
            }
            var datatable = MyReviewService().GetMyReviewDataSet(LoggedinUser);

            foreach (DataRow reviaw in datatable.Tables["tbEctdReviews"].Rows)
            {
                // A new service object per row, filled from that row and given the current user
                // before the permission check.
                var interfaceObj = MyReviewService();
                interfaceObj.Data2Object(reviaw);
                interfaceObj.User = this.LoggedinUser;
                // In MyReview don't show leaves with no permission of the application where file locates
                if (!ht.ContainsKey(interfaceObj.ItemName))
                {
                    continue;
                }

                result.Add(interfaceObj as MyReview);
            }
            return result;
        }


        /// <summary>
        /// Add Leaf node to my review list.
        /// </summary>
        /// <param name="myReview">New my review</param>
        /// <returns></returns>
        public bool AddNewMyReview(Models.MyReviewPad myReview)
        {
            bool blResult = false;
            var intfObj = MyReviewService();
            // The object is reset to ID 0 before insertion. The node key is the only value taken
            // from the argument; the user and the product come from the logged-in user.
            intfObj.ID = 0;
            intfObj.User = this.LoggedinUser;
            intfObj.NodeKey = myReview.NodeKey;
            intfObj.ProductKey = LoggedinUser.ProductId;
            intfObj.InsertDb();
            // True is reached only if InsertDb returns without throwing, and the audit call comes
            // after it.
            blResult = true;
            // Without a leaf, the audit uses the node key as its subject, "N/A" as the sequence
            // text, and null for the leaf name and leaf ID.
            string sequenceWithLeafId = "N/A";
            var leafNode = myReview.Leaf;
            if (leafNode != null)
            {
                sequenceWithLeafId = leafNode.FullName;
            }
            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leafNode != null ? leafNode.Id : myReview.NodeKey, (long)AuditLogActionType.Write, "AuditTrail.Leaf.AddedToMyReview.4",
                   this.LoggedinUser.Name, leafNode?.Name, leafNode?.LeafID, sequenceWithLeafId));

            return blResult;
        }

        /// <summary>
        /// Unlike GetAllMyReview, this list comes straight from the service's GetMyReviewList, with
        /// no granted-application filter.
        /// </summary>
        public List<Models.MyReviewPad> GetMyReviewList()
        {
            var retList = new List<Models.MyReviewPad>();
            foreach (MyReview item in (MyReviewService().GetMyReviewList(LoggedinUser) as MyReviewCollection))
                retList.Add(new Models.MyReviewPad(item));
            return retList;
        }

        /// <summary>
        /// Rows whose application name is not in hashTable are dropped, and only the first row for
        /// a given key is kept. The leaf object and its rendition, version and document are all
        /// filled from the same data row.
        /// </summary>
        private SortedList BuildSortListNode(DataSet dsMyReview, Hashtable hashTable)
        {
            SortedList sortedListNodeMyReview = new SortedList();
            ILeafObject leafObject;
            foreach (DataRow dataRow in dsMyReview.Tables["tbEctdReviews"].Rows)
            {
                IMyReview currentMyReview = MyReviewService();
                currentMyReview.Data2Object(dataRow);
                currentMyReview.User = this.LoggedinUser;
                if (!hashTable.ContainsKey(currentMyReview.ItemName))
                {
                    continue;
                }

                // Example: item "Abc", SubItem 12, title "Report" and ID 5 give a key built from
                // "ABC", "0012", "Report" and "5". Upper-casing the name and padding the sequence
                // make the sorted order follow the tree's grouping.
                string hashKey = GetHashKey(currentMyReview.ItemName.ToUpper(), Convert.ToInt32(currentMyReview.SubItem).ToString("0000"), currentMyReview.Title, currentMyReview.ID.ToString());
                if (!sortedListNodeMyReview.ContainsKey(hashKey))
                {
                    leafObject = this.LeafObject();
                    leafObject.Data2Object(dataRow);
                    IDmsRendition dmsRendition = this.DmsRendition();
                    dmsRendition.Data2Object(dataRow);
                    dmsRendition.Version = this.DmsVersion();
                    dmsRendition.Version.Data2Object(dataRow);
                    dmsRendition.Version.Document = this.DmsDocument();
                    dmsRendition.Version.Document.Data2Object(dataRow);
                    leafObject.DmsRendition = dmsRendition;
                    PadTreeNode padTreeNode = Convert2LeafNodeModel(leafObject, true);
                    // A tooltip is set only when FromUser is non-zero and differs from the current
                    // user's ID, and only if that user is found. Example: sender found and
                    // comments "Check" gives "From user: " plus the sender's name, a line break,
                    // then "Comments: Check".
                    if (currentMyReview.FromUser != 0 && currentMyReview.FromUser != currentMyReview.User.ID)
                    {
                        var fromUser = GetTrsUser().GetUser(currentMyReview.FromUser, true);
                        if (fromUser != null)
                        {
                            padTreeNode.Tooltip = "From user: " + fromUser.Name;
                            if (currentMyReview.Comments?.Length > 0)
                            {
                                padTreeNode.Tooltip += $"\r\nComments: {currentMyReview.Comments}";
                            }
                        }
                    }

                    // The tag carries the review data plus the IDs of the leaf's application and
                    // submission. BuildPadTreeView reads its ItemName and SubItem for grouping.
                    var commentsSimple = new Models.MyReviewPad(currentMyReview);
                    commentsSimple.ApplicationId = leafObject.Submission.ApplicationKey;
                    commentsSimple.SubmissionId = leafObject.Submission.ID;
                    padTreeNode.Tag = commentsSimple;
                    sortedListNodeMyReview.Add(hashKey, padTreeNode);
                }
            }
            return sortedListNodeMyReview;
        }

    }
}
