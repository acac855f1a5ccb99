using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// Subject of the remote file manager's audit entries. Numbered as <see cref="SubjectType"/>.
    /// </summary>
    public enum App
    {
        RemoteFileManager = SubjectType.INT_REMOTE_FILE
    }
}
