using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBHyperlinkService served in process by HyperlinkDBAccess.
    /// </summary>
    public class DBHyperlinkService : HyperlinkDBAccess, IDBHyperlinkService
    {
    }
}
