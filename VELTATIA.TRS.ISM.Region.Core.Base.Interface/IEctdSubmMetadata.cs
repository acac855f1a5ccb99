using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Interface
{
    /// <summary>
    /// A metadata item together with the submission it belongs to.
    /// </summary>
    public interface IEctdSubmMetadata
    {
        IEctdSubmission Subm { get; }

        IEctdMetadata Metadata { get; }
    }
}
