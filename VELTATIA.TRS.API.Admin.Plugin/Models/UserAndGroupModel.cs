using System.Collections;
using System.Linq;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Security.Base;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A user (Type 1) or group profile as the administration pages read and write it, including
    /// its group memberships (Member). IsActivated is sent inverted: true means the account is
    /// disabled. The import flags (Encrypted, UpdateIfExist, CreateGroupIfNotExist) are only read
    /// by the user and group imports.
    /// </summary>
    public class UserAndGroupModel
    {
        public long UserKey { get; set; }
        public int? Type { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Description { get; set; }
        public int? UserCategory { get; set; }
        public string Password { get; set; }
        public bool Privilege { get; set; }
        public bool Enable { get; set; }
        public bool PasswordNeverExpires { get; set; }
        public bool ForceChangePassword { get; set; }
        public bool IsActivated { get; set; }
        public bool MD5Value { get; set; }
        public int CountPassword { get; set; }
        public string TimeZone { get; set; }
        public string DateTimeFormat { get; set; }
        public ArrayList UserGroup { get; set; }
        public string Domain { get; set; }
        public string SsoProfile { get; set; }
        public string FederatedUser { get; set; }
        public bool IsSystem { get; set; }
        public bool MFARequired { get; set; }
        public MemberModel[] Member { get; set; }
        public bool Encrypted { get; set; }
        public bool UpdateIfExist { get; set; }
        public bool CreateGroupIfNotExist { get; set; }

        /// <summary>
        /// The user's profile fields as stored, without the fields that depend on who asks
        /// (Privilege, Enable) or on other stores (password, time zone).
        /// </summary>
        public UserAndGroupModel Data2Model(TrsUser user)
        {
            return new UserAndGroupModel
            {
                UserKey = user.DataModel.UserKey,
                Type = user.DataModel.Type,
                UserName = user.DataModel.UserName,
                FirstName = user.DataModel.FirstName,
                MiddleInitial = user.DataModel.MiddleInitial,
                LastName = user.DataModel.LastName,
                Email = user.DataModel.Email,
                Description = user.Description,
                UserCategory = user.DataModel.UserCategory,
                PasswordNeverExpires = user.PasswordNeverExpires,
                ForceChangePassword = user.ForceChangePassword,
                IsActivated = !user.IsActivated,
                Domain = user.Domain,
                SsoProfile = user.DataModel.SsoProfile,
                FederatedUser = user.DataModel.FederatedUser,
                IsSystem = user.IsSystem
            };
        }

        /// <summary>
        /// A user as exported: its profile, the groups it belongs to (as members to add) and its
        /// encrypted password, if one is exported, marked Encrypted so an import can read it back.
        /// </summary>
        public UserAndGroupModel Data2ModelExport(TrsUser user, ArrayList groupNames, string encryptedPassword)
        {
            var model = Data2Model(user);
            model.Member = ToMembers(groupNames);
            model.Password = encryptedPassword;
            model.Encrypted = !string.IsNullOrEmpty(encryptedPassword);
            return model;
        }

        /// <summary>
        /// A group as exported: its name, description, state and its users (as members to add).
        /// </summary>
        public UserAndGroupModel Data2ModelExport(UserGroup group, ArrayList userNames)
        {
            return new UserAndGroupModel
            {
                UserKey = group.DataModel.UserKey,
                Type = group.DataModel.Type,
                UserName = group.DataModel.UserName,
                Description = group.Description,
                IsActivated = !group.IsActivated,
                IsSystem = group.IsSystem,
                MFARequired = group.MFARequired,
                Member = ToMembers(userNames)
            };
        }

        private static MemberModel[] ToMembers(ArrayList names)
        {
            return names.OfType<string>().Select(name => new MemberModel { Key = name, Value = true }).ToArray();
        }
    }
}
