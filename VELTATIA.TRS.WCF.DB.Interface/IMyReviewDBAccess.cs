/*
 * Declares keyed access to VelvovoMyreview records and queries scoped to one user.
 */
using System;
using System.Data;
using System.Data.Common;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IMyReviewDBAccess
    {
        Int64? AddNew(VelvovoMyreview param);
        Int64? Delete(Int64 param);
        VelvovoMyreview Find(Int64 param);
        Int64? Update(VelvovoMyreview param);
        /// <summary>
        /// GetEctdReviews and GetPubReviews return DataSets and GetWidgetMyReviewData returns a
        /// single DataTable; all three take the same Int64 userId.
        /// </summary>
        DataSet GetEctdReviews(Int64 userId);
        DataSet GetPubReviews(Int64 userId);
        DataTable GetWidgetMyReviewData(Int64 userId);
    }
}
