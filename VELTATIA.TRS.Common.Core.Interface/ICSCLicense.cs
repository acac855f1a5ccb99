/*
 * Contract for license checks per product key: active users, granted security objects, user
 * privileges, SSO user limits and license count validation. BeforeAction, AfterAction and
 * IsValidAction are separate calls around an action.
 */
using System.Collections.Generic;
using System.Data;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface ICSCLicense
	{
		IDictionary<string, int> LicenseInfo { get; set; }
		IDictionary<long, string> GetAllGrantedSecurityObject(long productKey, bool bCombined);
		IDictionary<long, string> GetActiveUserList(long productKey);
		bool CanAddNewSsoUser();
		IDictionary<long, string> GetActiveUserByPrivilege(long privilegeKey, long productKey);
		DataSet GetUserPrivilegesByProductKey(long productKey);
		/// <summary>
		/// Takes a privilege key and a DataSet of the type GetUserPrivilegesByProductKey returns,
		/// and produces a long-to-string dictionary.
		/// </summary>
		Dictionary<long, string> DataSetUserPrivilegesHandle(long privilegeKey, DataSet userPrivileges);
		bool IsActiveUser(long productKey, long userID, bool bCombined);
		bool IsValidNumberOfLicense(IProducts product);
		bool IsValidNumberOfLicense();
		void BeforeAction();
		void AfterAction();
		bool IsValidAction();
		bool IsValidProductLicense(IProducts product);
		bool IsActiveUserBelongToGroup(long productKey, long userID, bool bCombined);
		IDictionary<long, string> GetActiveSsoUsers();
		bool IsValidActionProduct(List<string> listDefaultProduct, List<string> listProductPlugin);
	}
}
