/*
 * Contract for a review item tied to a user and backed by a VelvovoMyreview model. An item points
 * at a node key and a product key, and carries an item name, sub item, title, comments, a FromUser
 * key and a free Tag. Review lists for a user come either as a CollectionBase or as a DataSet.
 */
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IMyReview : IIdObject
    {
        VelvovoMyreview DataModel { get; set; }
        IUser User { get; set; }
        long NodeKey { get; set; }
        string ItemName { get; set; }
        string SubItem { get; set; }
        string Title { get; set; }
        object Tag { get; set; }
        long ProductKey { get; set; }
        long FromUser { get; set; }
        string Comments { get; set; }
        CollectionBase GetMyReviewList(IUser user);
        DataSet GetMyReviewDataSet(IUser user);
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        VelvovoMyreview Data2Object(DataRow row);
    }
}
