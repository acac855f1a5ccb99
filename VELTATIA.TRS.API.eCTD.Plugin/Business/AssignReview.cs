using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using System.Reflection;
using System.Linq;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using IMyReview = VELTATIA.TRS.Common.Region.Core.Base.Interface.IMyReview;
using VELTATIA.TRS.Common.Security.Base;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;
using VELTATIA.TRS.Common.AuditTrail.Base;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Assigns a leaf to other users for review or removes it. Instance fields carry state between
    /// calls, so one instance serves one load or save sequence.
    /// </summary>
    public class AssignReview : BaseLogic
    {
        private long _submissionId = 0;
        private IUser userObj = null;
        private readonly object _userObjLock = new object();
        private bool _addedToMyReview = false;
        private long _nodeKey = 0;
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Cached by the MyReview property and reused for every insert made by this instance.
        /// </summary>
        private MyReview _myReview = null;

        /// <summary>
        /// Function to create the MyReview object of eMPWIN.
        /// </summary>
        [Dependency]
        public Func<MyReview> CreateMyReview
        {
            get;
            set;
        }

        /// <summary>
        /// Property to create an instance of MyReview class
        /// </summary>
        private MyReview MyReview
        {
            get
            {
                // Created once on first use. Stays null if CreateMyReview was not injected.
                if (_myReview == null)
                {
                    if (CreateMyReview != null)
                    {
                        _myReview = CreateMyReview();
                    }
                }

                return _myReview;
            }
        }

        ///<summary>
        /// Function to retreive the TrsUser object of eMPWIN.
        ///</summary>
        [Dependency]
        public Func<TrsUser> GetTrsUserService
        {
            get;
            set;
        }

        ///<summary>
        /// Function to retreive the IGrantedEctdApplication object of eMPWIN.
        ///</summary>
        [Dependency]
        public Func<IGrantedEctdApplication> GetGrantedEctdApplication
        {
            get;
            set;
        }

        ///<summary>
        /// Function to retreive the IGrantedSubmission object of eMPWIN.
        ///</summary>
        [Dependency]
        public Func<IGrantedSubmission> GetGrantedSubmission
        {
            get;
            set;
        }

        ///<summary>
        /// Function to retreive the MyReview object of eMPWIN.
        ///</summary>
        [Dependency]
        public Func<IMyReview> GetMyReviewService
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the TrsUser service.
        /// </summary>
        /// <returns>TrsUser Class.</returns>
        private TrsUser velvoVoUser
        {
            get
            {
                return this.GetTrsUserService();
            }
        }

        /// <summary>
        /// Task to load the Assign Review data
        /// </summary>
        /// <param name="ectdApp"></param>
        /// <param name="nodekey"></param>
        /// <returns>Task.</returns>
        public async Task<object> AssignReviewLoad(IEctdApplication ectdApp, long nodekey)
        {
            // A null application gives null rather than an empty list.
            if (ectdApp == null)
                return null;
            else
            {
                // Stored for UpdateAssignUserData, which marks a user as checked when they already
                // hold a review on this node.
                _nodeKey = nodekey;
                // The submission of the node's leaf, which AssignLoad marks enabled for the users granted on it.
                _submissionId = ectdApp.GetLeaf(nodekey)?.Submission?.ID ?? 0;
                // AssignLoad runs synchronously on the calling thread. The task is already
                // complete when returned.
                return await Task.FromResult(this.AssignLoad(ectdApp));
            }
        }

        /// <summary>
        /// Function to load the assign review data.
        /// </summary>
        /// <param name="ectdApp"></param>
        /// <returns></returns>
        private ArrayList AssignLoad(IEctdApplication ectdApp)
        {
            // Filled from parallel workers, so the result order follows completion order, not the
            // order of usersList.
            ArrayList result = new ArrayList();
            var usersList = this.GetTrsUserService().GetUsers(false);
            // Each user costs two service round trips (granted submissions and review list), which
            // is why users are processed in parallel.
            Parallel.ForEach(usersList, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, (velvovoUser) =>
            {
                var assignReviewModel = this.AddListViewItem(velvovoUser);
                var submissionCollection = ectdApp.Submissions as SubmissionCollection;
                // The user's own grants on the application's submissions, without its groups'.
                var grantedSubmissions = this.GetGrantedSubmission().GetGrantedSubmissions(ectdApp, velvovoUser, false);
                foreach (IGrantedSubmission grantedSubmission in grantedSubmissions)
                {
                    // Enabled only becomes true here. Without a matching granted submission it
                    // keeps the model's default.
                    if (grantedSubmission.Submission.ID == _submissionId) assignReviewModel.Enabled = true;
                }

                // ArrayList is not synchronized, so concurrent adds must be serialized.
                lock (result)
                {
                    result.Add(assignReviewModel);
                }
            });
            return result;
        }

        /// <summary>
        /// Function to add data to the Assign Review tabe
        /// </summary>
        /// <param name="secu"></param>
        /// <returns></returns>
        AssignReviewModel AddListViewItem(ISecurityObject secu)
        {
            var user = secu as IUser;
            string[] arrString = new string[5];
            arrString[0] = user.Name;
            arrString[1] = user.DataModel.FirstName;
            arrString[2] = user.DataModel.MiddleInitial;
            arrString[3] = user.DataModel.LastName;
            // Comments always start empty for a loaded row.
            arrString[4] = string.Empty;

            var assignReviewModel = new AssignReviewModel
            {
                Name = arrString[0],
                FirstName = arrString[1],
                MiddleInitial = arrString[2],
                LastName = arrString[3],
                Comments = arrString[4],
                UserId = user.ID
            };

            lock (_userObjLock)
            {
                userObj = user;
                // Checked defaults to false. UpdateAssignUserData sets it true when a review already
                // exists for _nodeKey.
                assignReviewModel.Checked = false;
                this.UpdateAssignUserData(assignReviewModel);
            }

            return assignReviewModel;
        }

        /// <summary>
        /// Function to update the Assign review data
        /// </summary>
        /// <param name="model"></param>
        private void UpdateAssignUserData(AssignReviewModel model)
        {
            // The user's ProductId is overwritten with the logged-in user's product before the
            // query, so the review list is read for the current product.
            long selection = this.GetServiceHelper().LoginService.User.ProductId;
            var user = userObj;
            user.ProductId = selection;
            var myReviews = this.GetMyReviewService().GetMyReviewList(user) as MyReviewCollection;
            var myReviewNode = myReviews.Cast<MyReview>().FirstOrDefault(r => r.NodeKey == _nodeKey);
            if (myReviewNode != null)
            {
                model.Checked = true;
            }
        }

        /// <summary>
        /// Task to save the assign review.
        /// </summary>
        /// <param name="ectdApp"></param>
        /// <param name="assignModel"></param>
        /// <param name="addToMyReview"></param>
        /// <param name="leafObject"></param>
        /// <returns></returns>
        public async Task<object> AssignReviewSave(IEctdApplication ectdApp, List<AssignReviewModel> assignModel, bool addToMyReview, ILeafObject leafObject)
        {
            // A null application returns null instead of true, and nothing is saved.
            if (ectdApp == null)
                return await Task.FromResult<object>(null);
            else
            {
                // Kept in a field because AssignSave reads it for every user in the loop below,
                // not just the logged-in user.
                _addedToMyReview = addToMyReview;
                if (_addedToMyReview)
                {
                    // The logged-in user is assigned first, with an empty comment.
                    var user = ServiceHelper.LoginService.User;

                    this.AssignSave(user, string.Empty, leafObject);
                }
                foreach (AssignReviewModel model in assignModel)
                {
                    var user = velvoVoUser.GetUser(model.UserId, true);
                    // Exactly one branch runs per model. Checked rows are assigned and unchecked
                    // rows are unassigned, so every listed user is written or cleared.
                    if (model.Checked)
                    {
                        string comment = model.Comments;
                        this.AssignSave(user, comment, leafObject);
                    }
                    if (!model.Checked)
                    {
                        this.UnAssignReview(user, leafObject);
                    }
                }
                return await Task.FromResult<object>(true);
            }
        }

        /// <summary>
        /// Function to save the assign review data
        /// </summary>
        /// <param name="user"></param>
        /// <param name="comments"></param>
        /// <param name="leaf"></param> 
        private void AssignSave(IUser user, string comments, ILeafObject leaf)
        {
            user.ProductId = ServiceHelper.LoginService.User.ProductId;

            // With or without addToMyReview set, the insert is skipped when the user already has
            // any review on this leaf.
            if (_addedToMyReview)
            {
                var collection = this.MyReview.GetMyReviewList(user) as MyReviewCollection;
                if (!ValidateReviewForUsers(user, leaf.ID, collection))
                {
                    this.AssignSaveMyReview(user, comments, leaf);
                }
            }
            else
            {
                var collection = this.MyReview.GetMyReviewList(user) as MyReviewCollection;
                if (!ValidateReviewForUsers(user, leaf.ID, collection))
                {
                    this.AssignSaveMyReview(user, comments, leaf);
                }
            }
        }

        /// <summary>
        /// Function to save the review data
        /// </summary>
        /// <param name="user"></param>
        /// <param name="comments"></param>
        /// <param name="leaf"></param>
        private void AssignSaveMyReview(IUser user, string comments, ILeafObject leaf)
        {
            // The same cached instance serves every insert, so each field, including ID, is set
            // again before InsertDb.
            var review = MyReview;
            review.ID = 0;
            review.User = user;
            review.NodeKey = Convert.ToInt64(leaf.ID);
            review.ProductKey = ServiceHelper.LoginService.User.ProductId;
            review.FromUser = ServiceHelper.LoginService.User.ID;
            review.Comments = comments;
            review.InsertDb();
            // "N/A" is recorded in the audit when the leaf has no file.
            string fileName = "N/A";
            if (leaf.FileObject != null)
            {
                fileName = leaf.FileObject.Name;
            }
            // The five arguments match the ".5" message key, in this order: assignee, assigning
            // user, leaf name, leaf ID, file name.
            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, AuditAction.Modified,
                    "AuditTrail.Leaf.AddedToOtherUserForReview.5", new string[] { user.Name, ServiceHelper.LoginService.User.Name, leaf.Name, leaf.LeafID, fileName}));
        }

        /// <summary>
        /// Function to unassign the review.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="leaf"></param>
        private void UnAssignReview(IUser user, ILeafObject leaf)
        {
            user.ProductId = ServiceHelper.LoginService.User.ProductId;
            var myReviews = this.MyReview.GetMyReviewList(user) as MyReviewCollection;

            foreach (MyReview item in myReviews)
            {
                // Only entries for this leaf, in the current product, that were created by the
                // logged-in user are removed. Reviews assigned by others remain.
                if (item.NodeKey == leaf.ID && item.ProductKey == ServiceHelper.LoginService.User.ProductId && item.FromUser == ServiceHelper.LoginService.User.ID)
                {

                    item.DeleteDb();
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(item.NodeKey, AuditAction.Modified,
                            "AuditTrail.Leaf.RemovedFromMyReview.2", new string[] { item.Title, user.Name }));
                }
            }

        }

        /// <summary>
        /// Function to validate the review.
        /// </summary>
        /// <param name="velvovoUser"></param>
        /// <param name="nodeID"></param>
        /// <param name="reviewColl"></param>
        /// <returns></returns>
        private bool ValidateReviewForUsers(IUser velvovoUser, long nodeID, MyReviewCollection reviewColl)
        {
            // Matches on node key alone, ignoring product and assigning user. An empty collection
            // gives false.
            foreach (MyReview review in reviewColl)
            {
                if (review.NodeKey == nodeID)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
