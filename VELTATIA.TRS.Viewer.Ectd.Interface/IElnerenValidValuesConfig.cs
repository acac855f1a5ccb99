using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.ELNEREN.Interface
{
    /// <summary>The file tags a study's valid-values file defines.</summary>
    public interface IElnerenValidValuesConfig
    {
        /// <summary>The tag of this name; a name the file does not define is its own title.</summary>
        ElnerenFileTag GetValidFileTag(string name);
    }
}
