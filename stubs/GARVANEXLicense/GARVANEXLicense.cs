// Stand-in for the GARVANEX licence library's product and user licence check (GARVANEX.License.*),
// which is not to be had. It always refuses: no product, action or user is licensed, no user or
// security object is counted as active, no new SSO user may be added, and the licence counts are
// empty and zero.
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;

namespace GARVANEX.License.Interface
{
    public class GARVANEXLicense : ICSCLicense
    {
        public IDictionary<string, int> LicenseInfo { get; set; } = new Dictionary<string, int>();

        public int GetTotalNumberOfLicenses()
        {
            return 0;
        }

        public IDictionary<long, string> GetAllGrantedSecurityObject(long productKey, bool bCombined)
        {
            return new Dictionary<long, string>();
        }

        public IDictionary<long, string> GetActiveUserList(long productKey)
        {
            return new Dictionary<long, string>();
        }

        public bool CanAddNewSsoUser()
        {
            return false;
        }

        public IDictionary<long, string> GetActiveUserByPrivilege(long privilegeKey, long productKey)
        {
            return new Dictionary<long, string>();
        }

        public DataSet GetUserPrivilegesByProductKey(long productKey)
        {
            return new DataSet();
        }

        public Dictionary<long, string> DataSetUserPrivilegesHandle(long privilegeKey, DataSet userPrivileges)
        {
            return new Dictionary<long, string>();
        }

        public bool IsActiveUser(long productKey, long userID, bool bCombined)
        {
            return false;
        }

        public bool IsValidNumberOfLicense(IProducts product)
        {
            return false;
        }

        public bool IsValidNumberOfLicense()
        {
            return false;
        }

        public void BeforeAction()
        {
        }

        public void AfterAction()
        {
        }

        public bool IsValidAction()
        {
            return false;
        }

        public bool IsValidProductLicense(IProducts product)
        {
            return false;
        }

        public bool IsActiveUserBelongToGroup(long productKey, long userID, bool bCombined)
        {
            return false;
        }

        public IDictionary<long, string> GetActiveSsoUsers()
        {
            return new Dictionary<long, string>();
        }

        public bool IsValidActionProduct(List<string> listDefaultProduct, List<string> listProductPlugin)
        {
            return false;
        }
    }
}
