using VELTATIA.TRS.Common.Package.Interface;

namespace VELTATIA.TRS.Common.Package.Logic
{
    /// <summary> Base of the server-side packages. </summary>
    public abstract class ServerMefPackage : MefPackage, IServerMefPackage
    {
    }
}
