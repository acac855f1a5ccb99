/*
 * Extends IRepository<VelvovoMyreview> with three reads keyed by a long userId. Two return a
 * DataSet and one returns a DataTable for a widget.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBMyReviewRepository : IDBAccess, IDisposable, IRepository<VelvovoMyreview>
    {
        DataSet GetEctdReviews(long userId);
        DataSet GetPubReviews(long userId);
        DataTable GetWidgetMyReviewData(long userId);
    }
}
