/*
 * Runs query strings and returns an int, a single object, or a volume-bound DataTable.
 */
using System.Data;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsExecute
    {
        int ExecuteNonQuery(string queryString);
        DataTable ExecuteQuery(DmsVolume volume, string queryString);
        object ExecuteScalar(string queryString);
    }
}
