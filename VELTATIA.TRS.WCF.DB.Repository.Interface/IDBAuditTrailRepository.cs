/*
 * Declares nullable-long writes for LmHyperlinkAudittrail entries and one history query keyed by
 * document, content, group name and content type, plus a getAllInfo flag.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBAuditTrailRepository : IDBAccess, IDisposable
    {
        long? AddNew(LmHyperlinkAudittrail param);
        DataSet GetHistoryInfo(long documentKey, long contentKey, string groupName, long contentType, bool getAllInfo);
        long? Update(LmHyperlinkAudittrail param);
        long? Delete(long param);
    }
}
