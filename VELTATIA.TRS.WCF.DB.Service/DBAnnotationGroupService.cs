using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBAnnotationGroupService served in process by AnnotationGroupDBAccess.
    /// </summary>
    public class DBAnnotationGroupService : AnnotationGroupDBAccess, IDBAnnotationGroupService
    {
    }
}
