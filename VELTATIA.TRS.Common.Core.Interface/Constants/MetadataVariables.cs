namespace VELTATIA.TRS.Common.Core.Interface.Constants
{
    /// <summary>
    /// Provides constant values of the metadata variables
    /// used in TRS
    /// </summary>
    public class MetadataVariables
    {
        /// <summary>
        /// [Empty] metadata value
        /// </summary>
        public const string EmptyData = "[Empty]";

        /// <summary>
        /// [NULL] metadata value
        /// </summary>
        public const string NullData = "[NULL]";

    }

}
