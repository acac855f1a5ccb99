/*
 * Service contract made of IDBService plus IDmsRenditionDBAccess, with no members of its own.
 */
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBDmsRenditionService : IDBService, IDmsRenditionDBAccess
    {
    }
}
