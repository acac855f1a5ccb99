/*
 * Password policy settings checked through DataAnnotations. Range is inclusive: lengths must be 1
 * to 50, and every other count must be at least 1, so 0 fails validation. The bounds apply only
 * when a validator runs; direct assignment is not checked.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.PasswordSetting;

public class PasswordSettingModel
{
    [Range(1, 50)]
    public int MinimumPassword { get; set; }

    [Range(1, 50)]
    public int MaximumPassword { get; set; }

    public bool CombineAlphaNum { get; set; }

    [Range(1, int.MaxValue)]
    public int ConsecutiveFailure { get; set; }

    [Range(1, int.MaxValue)]
    public int PreviousPasswords { get; set; }

    [Range(1, int.MaxValue)]
    public int PasswordExpiration { get; set; }

    [Range(1, int.MaxValue)]
    public int PasswordExpiryWarning { get; set; }
}
