using System.Data;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The ACL bitmaps (extended access on folders and leaves) through IDBAclBitmapService, one
    /// channel per call.
    /// </summary>
    public class DBAclBitmapRepository : DBBaseRepository<IDBAclBitmapServiceFactory, IDBAclBitmapService>, IDBAclBitmapRepository
    {
        public DataTable GetAclBitmapByUserAndSubmission(string userKey, long submissionKey, string objectType)
            => CallService(nameof(GetAclBitmapByUserAndSubmission), service => service.GetAclBitmapByUserAndSubmission(userKey, submissionKey, objectType));
    }
}
