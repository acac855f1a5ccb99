/*
 * Offers the same query and scalar calls as IDmsExecute, but each call first names the endpoint to
 * use.
 */
using System.Data;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsMetaExecute
    {
        DataTable ExecuteQuery(string endPointName, DmsVolume volume, string queryString);
        object ExecuteScalar(string endPointName, string queryString);
    }
}
