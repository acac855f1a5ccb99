namespace VELTATIA.TRS.Common.Package.Interface
{
    /// <summary> A package loaded by the client side (API, viewer). </summary>
    public interface IClientMefPackage : IMefPackage
    {
    }
}
