namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// This interface used for Magnification
    /// </summary>
    public interface IMagnification
    {
        /// <summary>
        /// Magnification factor.
        /// </summary>
        int Value { get; }

        /// <summary>
        /// Compares two magnifications; does not override object.Equals.
        /// </summary>
        bool Equals(IMagnification magnification1, IMagnification magnification2);
    }
}
