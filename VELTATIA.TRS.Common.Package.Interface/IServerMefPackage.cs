namespace VELTATIA.TRS.Common.Package.Interface
{
    /// <summary> A package loaded by the server side (agents, jobs). </summary>
    public interface IServerMefPackage : IMefPackage
    {
    }
}
