/*
 * A disposable client region for validation that exposes a start sequence.
 */
namespace VELTATIA.TRS.Validation.Region.Core.Interface
{
    public interface IValClientRegion : VELTATIA.TRS.Common.Region.Core.Base.Interface.IClientRegion, System.IDisposable
    {
        string StartSequence { get; }
    }
}
