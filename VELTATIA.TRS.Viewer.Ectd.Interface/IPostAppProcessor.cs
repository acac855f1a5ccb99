using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    /// <summary>A step run on each read application, in ascending Order.</summary>
    public interface IPostAppProcessor
    {
        int Order { get; }

        void PostProcess(EctdApplication application);
    }
}
