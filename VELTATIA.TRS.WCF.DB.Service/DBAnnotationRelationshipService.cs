using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBAnnotationRelationshipService served in process by AnnotationRelationshipDBAccess.
    /// </summary>
    public class DBAnnotationRelationshipService : AnnotationRelationshipDBAccess, IDBAnnotationRelationshipService
    {
    }
}
