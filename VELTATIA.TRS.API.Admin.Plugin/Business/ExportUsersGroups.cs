/*
 * Builds the rows for a user or group export, optionally including the first comma-separated part
 * of an eligible user's stored encrypted password. A caller with one of the admin privileges
 * checked by IsEnabled gets one of three results: the deleted users (product key 0, combined, user
 * type), every user with the names of its activated groups, or every group with the names of its
 * activated users. Without those privileges, at most the caller's own row is returned. The
 * granted-object map from the license service narrows which users or groups appear, and both
 * non-deleted paths write the password-export audit entry.
 */
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
	public class ExportUsersGroups : BaseAdminLogic
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// True when the login user's combined privileges for "DEFAULT" grant modify-users,
		/// privilege-admin or create-users. Each read refreshes privileges first, so every check in
		/// GetUsersAndGroupsForExport pays for that refresh. Assigning a value has no effect.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				if ((ServiceHelper.LoginService == null) || (ServiceHelper.LoginService.User == null)
					 || (ServiceHelper.LoginService.User == null))
				{
					return false;
				}

				LoggedinUser.RefreshPrivileges(LoggedinUser.ProductId);
				var privileges = ServiceHelper.LoginService.User.GetCombinedPrivileges("DEFAULT", "");
				if (privileges == null)
					return false;

				return
					privileges.GetPrivilege(AdminPrivileges.AdministratorModifyUsers)
					||
					privileges.GetPrivilege(AdminPrivileges.AdministratorPrivAdmin)
					||
					privileges.GetPrivilege(AdminPrivileges.AdministratorCreateUsers);
			}

			set
			{
			}
		}

		public async Task<ArrayList> GetUsersAndGroupsForExport(long adminType, bool isExportEncryptedPassword, long productKey, bool combined)
		{
			var trsUser = this.CreateTrsUser();
			var users = new ArrayList();
			var groups = new ArrayList();
			var resultList = new ArrayList();
			var model = new UserAndGroupModel();
			// adminType selects the branch: User exports users with their group names, and any
			// other value exports groups with their member names.
			var userGroup = (UserGroupType)(int)adminType;

			// Deleted users are exported without group names, without sorting and without an audit
			// entry, because this early return skips everything after the loop.
			if (productKey == 0 && combined && userGroup == VELTATIA.TRS.Common.Security.Interface.UserGroupType.User && this.IsEnabled)
			{
				users.AddRange(trsUser.GetDeletedUsers().ToArray());

				foreach (TrsUser user in users)
				{
					var encryptedPassword = string.Empty;
					var userCategory = (UserType)user.DataModel.UserCategory.GetValueOrDefault();
					if (userCategory == UserType.Castle || userCategory == UserType.Ninesoft)
					{
						if (!string.IsNullOrEmpty(user.DataModel.EncryptedPassword))
						{
							// Only the text before the first comma is exported: "a1b2,xyz" gives
							// "a1b2", and a value without a comma is exported whole. Only Castle
							// or Ninesoft users reach this step.
							var passwordParts = user.DataModel.EncryptedPassword.Split(',');
							if (isExportEncryptedPassword)
							{
								encryptedPassword = passwordParts[0];
							}
						}
					}

					resultList.Add(model.Data2ModelExport(user, new ArrayList(), encryptedPassword));
				}
				return await Task.FromResult(resultList);
			}

			// Keys are user or group IDs. A null or empty map means no filtering in the privileged
			// path, but in the unprivileged path it gives an empty result.
			var userGroups = this.CreateGarvanexLicenseService().GetAllGrantedSecurityObject(productKey, combined);
			CryptographyProvider.InitializeFactories();
			var currentUser = ServiceHelper.LoginService.User as TrsUser;
			if (!this.IsEnabled)
			{
				// Without privileges, the caller's own row is added only if the caller's ID is in
				// the granted map.
				if (userGroup == VELTATIA.TRS.Common.Security.Interface.UserGroupType.User
					 && userGroups != null && userGroups.Count > 0 && userGroups.ContainsKey(currentUser.ID))
				{
					var encryptedPassword = string.Empty;
					var userCategory = (UserType)currentUser.DataModel.UserCategory.GetValueOrDefault();
					if (userCategory == UserType.Castle || userCategory == UserType.Ninesoft)
					{
						if (!string.IsNullOrEmpty(currentUser.DataModel.EncryptedPassword))
						{
							var passwordParts = currentUser.DataModel.EncryptedPassword.Split(',');
							if (isExportEncryptedPassword)
							{
								encryptedPassword = passwordParts[0];
							}
						}
					}

					resultList.Add(model.Data2ModelExport(currentUser, new ArrayList(), encryptedPassword));
				}

				this.WriteAuditTrailExportPassword(isExportEncryptedPassword, currentUser);
				return await Task.FromResult(resultList);
			}

			users.AddRange(trsUser.GetUsers(false).ToArray());
			groups = this.GetUserGroupService().GetUserGroups();
			if (userGroup == VELTATIA.TRS.Common.Security.Interface.UserGroupType.User)
			{
				foreach (TrsUser user in users)
				{
					if (userGroups == null || userGroups.Count == 0 || userGroups.ContainsKey(user.ID))
					{
						// ug acts as a set of the user's related group IDs, and its values are
						// unused. Groups are then visited in GetUserGroups order, and only
						// activated ones are kept.
						var ug = new Hashtable();
						var ugList = new ArrayList();

						foreach (IGroup item in user.GetRelations(false))
						{
							ug[item.ID] = null;
						}

						foreach (UserGroup userGroups1 in groups)
						{
							if (userGroups1.IsActivated && ug.ContainsKey(userGroups1.ID))
							{
								ugList.Add(userGroups1.DataModel.UserName);
							}
						}

						var encryptedPassword = string.Empty;
						var userCategory = (UserType)user.DataModel.UserCategory.GetValueOrDefault();
						if (userCategory == UserType.Castle || userCategory == UserType.Ninesoft)
						{
							if (!string.IsNullOrEmpty(user.DataModel.EncryptedPassword))
							{
								var passwordParts = user.DataModel.EncryptedPassword.Split(',');
								if (isExportEncryptedPassword)
								{
									encryptedPassword = passwordParts[0];
								}
							}
						}

						resultList.Add(model.Data2ModelExport(user, ugList, encryptedPassword));
					}
				}
			}
			else
			{
				foreach (UserGroup userGroup1 in groups)
				{
					if (userGroups == null || userGroups.Count == 0 || userGroups.ContainsKey(userGroup1.ID))
					{
						var ug = new Hashtable();
						var ugList = new ArrayList();
						foreach (IUser item in userGroup1.GetRelations(false))
						{
							ug[item.ID] = null;
						}

						foreach (TrsUser user1 in users)
						{
							if (user1.IsActivated && ug.ContainsKey(user1.ID))
							{
								ugList.Add(user1.DataModel.UserName);
							}
						}

						resultList.Add(model.Data2ModelExport(userGroup1, ugList));
					}
				}
			}

			// Only UserAndGroupModel entries survive this step. They are ordered by UserName and
			// copied back into the same list that is returned.
			var resultListOfUserAndGroup = resultList.OfType<UserAndGroupModel>()
									 .OrderBy(item => item.UserName)
									 .ToList();

			resultList.Clear();
			resultList.AddRange(resultListOfUserAndGroup);

			this.WriteAuditTrailExportPassword(isExportEncryptedPassword, currentUser);

			return await Task.FromResult(resultList);
		}

		/// <summary>
		/// Records an audit entry under the given user's ID only when password export was
		/// requested.
		/// </summary>
		private void WriteAuditTrailExportPassword(bool isExportEncryptedPassword, TrsUser user)
		{
			if (!isExportEncryptedPassword)
			{
				return;
			}

			ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(user.ID, (int)AuditTrailType.User, "AuditTrail.User.ExportedPassword.1", user.Name));
		}
	}
}
