using VELTATIA.TRS.Common.Package.Interface;

namespace VELTATIA.TRS.Common.Package.Logic
{
    /// <summary> Base of the client-side packages. </summary>
    public abstract class ClientMefPackage : MefPackage, IClientMefPackage
    {
    }
}
