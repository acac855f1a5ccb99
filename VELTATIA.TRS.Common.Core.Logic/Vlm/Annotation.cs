/*
 * Immutable value object for a drawn annotation: a rectangle plus a thickness and a color. The
 * constructor is internal, so instances can only be created inside this assembly. Equality and
 * hashing use those three values rather than reference identity.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
	public class Annotation : IAnnotation
	{
        public long Color
		{
			get
			{
				return _color;
			}
		}
        public long Thickness
		{
			get
			{
				return _thichness;
			}
		}
		public virtual IRectangle Rectangle
		{
			get
			{
				return _rectangle as IRectangle;
			}
		}

        public readonly long _color = long.MaxValue;
        public readonly long _thichness = long.MaxValue;
        private readonly IRectangle _rectangle = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Builds the stored rectangle by calling FromLTRB on a throwaway empty Rectangle. The
        /// long.MaxValue and empty-rectangle field initializers are always overwritten here.
        /// </summary>
        internal Annotation(long left, long top, long right, long bottom, long thickness, long color)
		{
			Rectangle r = new Rectangle(0, 0, 0, 0);

			_rectangle = r.FromLTRB(left, top, right, bottom);

			_thichness = thickness;

			_color = color;
		}


		public override bool Equals(object obj)
		{
			// convert to appropriate type and compare the actual data members
			// should be only same if the same object
			if (base.Equals(obj))
				return true;

			// Any object that is not an Annotation, null included, is unequal. Otherwise the
			// rectangle, thickness and color must all match.
			if (!(obj is Annotation))
				return false;

			Annotation o = (Annotation)obj;

			if (!this.Rectangle.Equals(Rectangle, o.Rectangle))
				return false;

			if (!(Thickness == o.Thickness))
				return false;

            if (!(Color == o.Color))
                return false;

            return true;
		}

		public override int GetHashCode()
		{
			// equal objects (same data members) have same hash code
			return this.Rectangle.GetHashCode()
						^ Thickness.GetHashCode()
						^ Color.GetHashCode();
		}
    }
}
