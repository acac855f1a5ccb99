namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// Replace publication node options.
    /// </summary>
    public enum ReplaceOptions
    {
        /// <summary>
        /// Replace node title and short title.
        /// </summary>
        Name,

        /// <summary>
        /// Replace node numbers.
        /// </summary>
        NodeNumber,

        /// <summary>
        /// Replace node short title.
        /// </summary>
        ShortName,

        /// <summary>
        /// Replace output locations.
        /// </summary>
        OutputMapping
    }
}
