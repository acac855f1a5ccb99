using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Utility.Helper
{
	public class EqualityComparer<T> : System.Collections.Generic.EqualityComparer<T>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EqualityComparer&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="equals">The equals.</param>
		/// <param name="getHashCode">The get hash code.</param>
		public EqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
		{
			this.equals = equals;
			this.getHashCode = getHashCode;
		}

		/// <summary>
		/// When overridden in a derived class, determines whether two objects of type <typeparamref name="T"/> are equal.
		/// </summary>
		/// <param name="x">The first object to compare.</param>
		/// <param name="y">The second object to compare.</param>
		/// <returns>
		/// true if the specified objects are equal; otherwise, false.
		/// </returns>
		public override bool Equals(T x, T y)
		{
			// A reference check runs first, so two nulls are equal without calling the delegate.
			if ((object)x == (object)y)
				return true;

			// If no equals delegate is given, Object.Equals is used.
			return equals == null ? Object.Equals(x, y) : equals(x, y);
		}

		/// <summary>
		/// When overridden in a derived class, serves as a hash function for a particular type.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
		/// <returns>
		/// A hash code for the specified object.
		/// </returns>
		public override int GetHashCode(T obj)
		{
			// If no hash delegate is given, null hashes to int.MaxValue and other values use their
			// own hash. The two delegates must agree: equal values need equal hashes.
			return getHashCode == null ? (obj == null ? int.MaxValue : obj.GetHashCode()) : getHashCode(obj); ;
		}

		private Func<T, T, bool> equals;
		private Func<T, int> getHashCode;
	}
}
