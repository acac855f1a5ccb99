/*
 * Reads the My Review widget data for one user as a table.
 */
using System.Data;
using System.Linq;
using System;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface
{
    public interface IMyReviewDbAccess
    {
        DataTable GetWidgetMyReview(long userId);
    }
}
