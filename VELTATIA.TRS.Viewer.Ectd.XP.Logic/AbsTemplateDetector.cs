namespace VELTATIA.TRS.Viewer.Ectd.XP.Logic
{
    /// <summary>
    /// Base of the detectors that read template versions of in-progress submissions; the version and
    /// submission name come from each detector.
    /// </summary>
    public abstract class AbsTemplateDetector
    {
    }
}
