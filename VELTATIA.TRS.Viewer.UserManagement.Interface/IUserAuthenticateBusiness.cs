using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.Interface
{
    /// <summary>
    /// Checks a viewer user's credentials; null when they are refused.
    /// </summary>
    public interface IUserAuthenticateBusiness
    {
        TrsVwrUser VerifyUser(string userName, string password, string domain);

        TrsVwrUser VerifyUserWithEncrypt(string userName, string password, bool isEncrypt);
    }
}
