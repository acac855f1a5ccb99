/*
 * Read-only comment queries by application id; one of them also filters on a template node id
 * string.
 */
using System.Data;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ICommentDBAccess
    {
        DataSet GetAllCommentsIncludePrimarybyApplication(long applicationId);
        DataSet GetCommentsbyTemplate(long applicationId, string templateNodeId);
    }
}
