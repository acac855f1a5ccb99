using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    /// <summary>A step run on each read submission, in ascending Order.</summary>
    public interface IPostSubProcessor
    {
        int Order { get; }

        void PostProcess(Submission submission);
    }
}
