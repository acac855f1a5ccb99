
/*
 * Extends the server Elneren contract with a read-only DTD version string.
 */
namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IServerElnerenDtd : IServerElneren
    {
        string ElnerenDtdVersion { get; }
    }
}
