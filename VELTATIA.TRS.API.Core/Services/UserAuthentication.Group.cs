using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Services
{
    public partial class UserAuthentication
    {
        /// <summary>
        /// A group name follows the rule of a user name (the two share the user and group table).
        /// </summary>
        public async Task<bool> IsValidGroup(string groupName)
        {
            return await Task.FromResult(CreateTrsUser().IsValid(groupName.Trim()));
        }
    }
}
