using VELTATIA.TRS.Viewer.Administration.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrrespondenceSetting
{
    /// <summary>
    /// The Tortenex setting as it was (to find it) and as it becomes.
    /// </summary>
    public class ModifyTortenexCorresModel
    {
        public CorrespondenceTortenex OldCorres { get; set; }
        public CorrespondenceTortenex NewCorres { get; set; }
    }
}
