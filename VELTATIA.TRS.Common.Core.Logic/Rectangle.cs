using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A rectangle of long coordinates, made from its position and size (or, through FromLTRB, from
    /// its edges) and not changed afterwards; two are equal when their edges are.
    /// </summary>
    public class Rectangle : IRectangle
    {
        public Rectangle(long x, long y, long width, long height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public long X { get; }
        public long Y { get; }
        public long Width { get; }
        public long Height { get; }

        public long Left => X;
        public long Top => Y;
        public long Right => X + Width;
        public long Bottom => Y + Height;

        public IRectangle FromLTRB(long left, long top, long right, long bottom)
        {
            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Two nulls are equal; a null and a rectangle are not.
        /// </summary>
        public bool Equals(IRectangle rectangle1, IRectangle rectangle2)
        {
            if (rectangle1 == null || rectangle2 == null)
                return rectangle1 == null && rectangle2 == null;
            return rectangle1.Left == rectangle2.Left && rectangle1.Top == rectangle2.Top
                && rectangle1.Right == rectangle2.Right && rectangle1.Bottom == rectangle2.Bottom;
        }

        public override bool Equals(object obj)
        {
            return obj is IRectangle other && Equals(this, other);
        }

        public override int GetHashCode()
        {
            return (Left, Top, Right, Bottom).GetHashCode();
        }
    }
}
