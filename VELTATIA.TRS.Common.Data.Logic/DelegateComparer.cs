/*
 * Adapts a Comparison<T> delegate into an IComparer<T>, passing each Compare call straight to the
 * delegate and returning its result.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Data.Logic
{
	public class DelegateComparer<T> : IComparer<T>
	{
		private readonly System.Comparison<T> comparison;

		public DelegateComparer(System.Comparison<T> comparison)
		{
			this.comparison = comparison;
		}

		public int Compare(T x, T y)
		{
			return comparison(x, y);
		}
	}
}
