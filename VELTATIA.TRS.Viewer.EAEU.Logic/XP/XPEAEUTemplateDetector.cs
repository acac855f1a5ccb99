/*
 * Declares the EAEU template detector, adding nothing to RegionTemplateDetector.
 */
using VELTATIA.TRS.Viewer.Ectd.Region.XP.Logic;

namespace VELTATIA.TRS.Viewer.EAEU.Logic.XP
{
    public class XPEAEUTemplateDetector : RegionTemplateDetector
    {
    }
}
