/*
 * Represents one review entry for a user. Persisted fields live in a VelvovoMyreview model, and
 * display-only fields (item name, sub item, title, tag) live in private fields. GetMyReviewList
 * fetches a user's reviews through GetMyReviewDataSet, builds one instance per row with the
 * injected CreateMyReview factory, fills it with Data2Object and then attaches the user. InsertDb,
 * UpdateDb and DeleteDb pass the model or ID to a repository that is created once from the
 * injected factory and then cached. Product key 1 or 2 decides which query runs and which columns
 * fill the display fields.
 */
using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class MyReview : IdObject, IMyReview
    {
        // WCF-specific field
        private IDBMyReviewRepository _dbMyReviewRepository;

        [Dependency]
        public Func<IDBMyReviewRepository> GetDBMyReviewRepository { get; set; }

        // Helper property to get the WCF Repository
        public IDBMyReviewRepository DBMyReviewRepository
        {
            // Creates the repository on first use and reuses it afterwards; it stays null if no
            // factory was injected.
            get
            {
                if (_dbMyReviewRepository == null && GetDBMyReviewRepository != null)
                {
                    _dbMyReviewRepository = GetDBMyReviewRepository();
                }
                return _dbMyReviewRepository;
            }
        }

        [Dependency]
        public Func<MyReview> CreateMyReview { get; set; }

        private IUser _user;

        // WCF Domain Model property
        public VelvovoMyreview DataModel { get; set; } = new VelvovoMyreview();

        // Private fields for convenience properties that aren't in the DataModel
        private string itemName = string.Empty;
        private string subItem = string.Empty;
        private string title = string.Empty;
        private object tag = null;

        /// <summary>
        /// These setters write into DataModel, so a new instance starts with empty comments and
        /// zero keys.
        /// </summary>
        public MyReview()
        {
            Comments = "";
            FromUser = 0;
            ID = 0;
            NodeKey = 0;
            ProductKey = 0;
        }

        public IUser User
        {
            get { return this._user; }
            // Copies the user's ID and model into DataModel so they are saved with the review;
            // assigning null clears only the local reference and leaves the model as it was.
            set
            {
                this._user = value;
                if (value != null)
                {
                    DataModel.UserKey = value.ID;
                    DataModel.VelvovoUsergroup = value.DataModel;
                }
            }
        }

        /// <summary>
        /// ID is the model's ReviewKey, so setting either one changes the other.
        /// </summary>
        public override long ID
        {
            get { return DataModel.ReviewKey; }
            set { DataModel.ReviewKey = value; }
        }

        public long NodeKey
        {
            get { return DataModel.NodeKey; }
            set { DataModel.NodeKey = value; }
        }

        /// <summary>
        /// This and the next three properties sit outside DataModel, so InsertDb and UpdateDb never
        /// persist them.
        /// </summary>
        public string ItemName
        {
            get { return itemName; }
            set { itemName = value; }
        }

        public string SubItem
        {
            get { return subItem; }
            set { subItem = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public long ProductKey
        {
            get { return DataModel.ProductKey; }
            set { DataModel.ProductKey = value; }
        }

        /// <summary>
        /// A null Fromuser in the model reads as 0.
        /// </summary>
        public long FromUser
        {
            get { return DataModel.Fromuser.GetValueOrDefault(); }
            set { DataModel.Fromuser = value; }
        }

        public string Comments
        {
            get { return DataModel.Comments; }
            set { DataModel.Comments = value; }
        }

        public CollectionBase GetMyReviewList(IUser user)
        {
            var dsSubItems = this.GetMyReviewDataSet(user);
            MyReviewCollection cllSubItems = new MyReviewCollection();
            // Returns the empty collection when the data set has no table, as happens for an
            // unknown product, or when its first table has no rows.
            if (dsSubItems.Tables.Count == 0 || dsSubItems.Tables[0].Rows.Count == 0)
                return cllSubItems;
            foreach (DataRow drSubItem in dsSubItems.Tables[0].Rows)
            {
                var iMyReview = this.CreateMyReview();
                iMyReview.Data2Object(drSubItem);
                // User is set after Data2Object because Data2Object replaces DataModel, which
                // would drop the UserKey and user group written here.
                iMyReview.User = user;
                cllSubItems.Add(iMyReview);
            }
            return cllSubItems;
        }

        /// <summary>
        /// Product 1 reads submission reviews and 2 publication reviews; any other product gets an
        /// empty DataSet with no tables, which GetMyReviewList treats as an empty list.
        /// </summary>
        public DataSet GetMyReviewDataSet(IUser user)
        {
            DataSet dsMyReview = new DataSet();
            // The user must not be null, and both queries below are keyed by its ID.
            var productID = user.ProductId;
            if (productID == 1) // this id of ectd product
            {
                dsMyReview = DBMyReviewRepository.GetEctdReviews(user.ID);
            }
            else
            if (productID == 2) //this id of Publisher product
            {
                dsMyReview = DBMyReviewRepository.GetPubReviews(user.ID);
            }
            return dsMyReview;
        }

        /// <summary>
        /// Writing ID also sets DataModel.ReviewKey, so later UpdateDb and DeleteDb calls target
        /// the inserted row.
        /// </summary>
        public void InsertDb()
        {
            // Use DataModel as the input parameter for AddNew
            this.ID = DBMyReviewRepository.AddNew(this.DataModel).Value;
        }

        public void DeleteDb()
        {
            // Use this.ID as the input parameter for Delete (as it's set by InsertDb)
            DBMyReviewRepository.Delete(this.ID);
        }
        public void UpdateDb()
        {
            DBMyReviewRepository.Update(this.DataModel);
        }

        /// <summary>
        /// ProductKey is read from the newly converted model, so the row itself picks the column
        /// set. For example, a row with ProductKey 2 fills ItemName from PublicationName and
        /// SubItem from VolumeName. Any other key leaves the three fields unchanged, and the named
        /// columns must exist or the DataRow indexer throws.
        /// </summary>
        public VelvovoMyreview Data2Object(DataRow row)
        {
            DataModel = row.ConvertToModel<VelvovoMyreview>();

            if (ProductKey == 1)
            {
                ItemName = row["ApplicationName"].ToString();
                SubItem = row["SequenceNumber"].ToString();
                Title = row["Title"].ToString();
            }
            else if (ProductKey == 2)
            {
                ItemName = row["PublicationName"].ToString();
                SubItem = row["VolumeName"].ToString();
                Title = row["NodeTitle"].ToString();
            }
            return DataModel;
        }

        public DataTable GetWidgetMyReview(long userId)
        {
           return DBMyReviewRepository.GetWidgetMyReviewData(userId);
        }
    }
}
