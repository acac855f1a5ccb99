namespace VELTATIA.TRS.Pub.Main.Base
{
    using System;

    /// <summary>
    /// Enum for Operations
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// Enum Add
        /// </summary>
        Add,

        /// <summary>
        /// Enum Delete
        /// </summary>
        Delete,

        /// <summary>
        /// Enum Update
        /// </summary>
        Update,

        /// <summary>
        /// Enum Refresh
        /// </summary>
        Refresh,

        /// <summary>
        /// Enum Select
        /// </summary>
        Select
    }
}
