namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// Enum for Options keys
    /// </summary>
    public enum OptionsKeys
    {
        /// <summary>
        /// Whether to use Node Number in Node Title
        /// </summary>
        DoNotUseNodeNumber = 0,

        /// <summary>
        /// Whether to use Short Node Title as Title
        /// </summary>
        DoNotUseShortNodeTitle = 1,

        /// <summary>
        /// Whether to use Output Mapping as Title
        /// </summary>
        DoNotUseOutputMapping = 2,

        /// <summary>
        /// Whether to search Placeholder node
        /// </summary>
        SearchNodeTypes = 3
    }
}
