namespace VELTATIA.TRS.Validation.Region.UnitedStates.Base.Logic.ValidationEngine
{
    /// <summary>
    /// Validation profile base of the US region.
    /// </summary>
    public class Profile : VELTATIA.TRS.Validation.Region.Core.Base.ValidationEngine.Profile
    {
    }
}
