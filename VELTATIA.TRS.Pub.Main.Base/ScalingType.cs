namespace VELTATIA.TRS.Pub.Main.Base
{
    /// <summary>
    /// Scaling types
    /// </summary>
    public enum ScalingType
    {
        /// <summary>
        /// Inherited scaling
        /// </summary>
        Inherited = 0,
        /// <summary>
        /// Scaling on
        /// </summary>
        True = 1,
        /// <summary>
        /// Scaling off
        /// </summary>
        False = 2
    }
}
