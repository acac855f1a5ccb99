/*
 * Declares a read-only rectangle with long coordinates, an equality check and a factory from
 * edges.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IRectangle
    {
        long Left { get; }
        long Top { get; }
        long Right { get; }
        long Bottom { get; }
        long Width { get; }
        long Height { get; }
        long X { get; }
        long Y { get; }

        /// <summary>
        /// Equals is an instance method that compares its two arguments, not the receiver.
        /// </summary>
        bool Equals(IRectangle rectangle1, IRectangle rectangle2);

        IRectangle FromLTRB(long left, long top, long right, long bottom);
    }
}
