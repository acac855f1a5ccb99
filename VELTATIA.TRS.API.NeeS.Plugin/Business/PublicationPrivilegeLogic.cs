using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Privilege checks on a publication for the publication browser.
    /// </summary>
    public class PublicationPrivilegeLogic : BaseNeeSLogic
    {
        public PublicationPrivilegeLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        /// <summary>
        /// True when the logged-in user may modify the publication (its PublicationModify access
        /// privilege), as checked by CheckPublicationAccessPrivilegeCommandService.
        /// </summary>
        public async Task<bool> HasPublicationModifyPrivilege(long publicationId)
        {
            return await HasAccessPrivileges(publicationId, AccessPrivileges.PublicationModify);
        }
    }
}
