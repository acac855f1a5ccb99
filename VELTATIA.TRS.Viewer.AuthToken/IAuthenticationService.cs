using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.AuthToken
{
    /// <summary>The user the current request is made for, read from its token.</summary>
    public interface IAuthenticationService
    {
        IUserGroup User { get; }
    }
}
