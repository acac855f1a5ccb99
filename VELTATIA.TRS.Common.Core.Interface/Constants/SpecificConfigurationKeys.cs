namespace VELTATIA.TRS.Common.Core.Interface.Constants
{
    /// <summary>
    /// Provides constant values for specific configuration keys
    /// </summary>
    public class SpecificConfigurationKeys
    {
        /// <summary>
        /// Specific ICH Template configuration key
        /// </summary>
        public const string SpecificICHTemplate = "SpecificICHTemplate";

    }

}
