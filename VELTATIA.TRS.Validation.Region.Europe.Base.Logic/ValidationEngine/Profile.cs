namespace VELTATIA.TRS.Validation.Region.Europe.Base.Logic.ValidationEngine
{
    /// <summary>
    /// Validation profile base of the EU region.
    /// </summary>
    public class Profile : VELTATIA.TRS.Validation.Region.Core.Base.ValidationEngine.Profile
    {
    }
}
