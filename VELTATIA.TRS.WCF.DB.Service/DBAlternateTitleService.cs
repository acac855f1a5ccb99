using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBAlternateTitleService served in process by AlternateTitleDBAccess.
    /// </summary>
    public class DBAlternateTitleService : AlternateTitleDBAccess, IDBAlternateTitleService
    {
    }
}
