/*
 * Declares a service that stores SSO profile models keyed by a string id. It has bool-returning
 * add, edit and delete calls, per-DMS mapping lists, and access to the logged-in user and an
 * access token.
 */
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Security.Interface;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ISsoProfileService
    {
        List<SsoProfileModel> GetSsoProfiles();
        SsoProfileModel GetById(string id);

        bool AddNew(SsoProfileModel model);
        bool Edit(SsoProfileModel model);
        bool Delete(string id);

        /// <summary>
        /// The fullList flag applies only to reading mappings. Saving takes the same id and dms
        /// pair with a list.
        /// </summary>
        List<SsoProfileDmsMapping> GetSsoProfileDmsMappings(string id, string dms, bool fullList);
        bool SaveSsoProfileDmsMappings(string id, string dms, List<SsoProfileDmsMapping> mapping);

        IUser GetLoginUser();
        string GetSsoAccessToken();
    }
}
