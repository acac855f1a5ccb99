/*
 * Contract for reading user domain connection settings: one domain by alias name, or every domain
 * as a list.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface.Models;

namespace VELTATIA.TRS.API.Core.Services
{
    public interface IUserDomainService
    {
        UserDomainModel GetDomainInformation(string aliasName);
        List<UserDomainModel> GetDomains();
    }
}
