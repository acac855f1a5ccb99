using System.ComponentModel;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    /// <summary>
    /// The privilege profiles of the system; the text is the profile name the privileges are stored under.
    /// </summary>
    public enum SystemProfile
    {
        [Description("DEFAULT")]
        Default
    }
}
