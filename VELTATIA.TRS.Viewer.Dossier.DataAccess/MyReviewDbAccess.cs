/*
 * Fetches the My Review widget rows for one user. It calls a database function on PostgreSQL and a
 * stored procedure otherwise, and no exception from the query reaches the caller.
 */
using System;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public class MyReviewDbAccess : VELTATIA.TRS.Viewer.DataAccess.GeneralDBAccess, IMyReviewDbAccess
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(DossierDBAccess));

        public DataTable GetWidgetMyReview(long userId)
        {
            DataTable listUserFavoriteList = new DataTable();

            // Without a data-access object the empty table is returned, just as on failure, so
            // callers cannot tell errors from no rows.
            if (_dbAccess == null)
                return listUserFavoriteList;

            try
            {
                Viewer.DataAccess.Interface.IVwrDbCommand dbCommand = null;
                // The provider string chooses the call form: the function is queried through a ?
                // marker, while the procedure is named directly. Both receive userId as the single
                // parameter added below.
                if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                {
                    string sql = "select * from fnvwrgetmyreviewwidgetdata(?);";
                    dbCommand = _dbAccess.GetCommandInstance(sql);
                }
                else
                {
                    dbCommand = _dbAccess.GetCommandInstance("spVWRGetMyReviewWidgetData");
                    dbCommand.CommandType = CommandType.StoredProcedure;
                }
                dbCommand.AddParameter("userId", userId);
                listUserFavoriteList = _dbAccess.ExecuteQuery(dbCommand);
                return listUserFavoriteList;
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function GetWidgetMyReview.", ex);
                return listUserFavoriteList;
            }

        }
    }
}
