/*
 * Compares two sequences of parts from left to right, and the first pair that differs decides the
 * order. If no pair differs, the result is 0.
 */
using System;

using System.Collections.Generic;

using System.Linq;



namespace VELTATIA.TRS.Common.Utility.Helper.Comparers

{

	public class VersionNumberComparer<T> : IComparer<IEnumerable<T>> where T : IComparable<T>

	{

		public int Compare(IEnumerable<T> x, IEnumerable<T> y)

		{

			// Each input is copied to an array so it is enumerated only once. A null input throws
			// here.
			var xArray = x.ToArray();

			var yArray = y.ToArray();



			for (int i = 0; i < Math.Max(xArray.Length, yArray.Length); i++)

			{

				// Missing trailing parts compare as default(T). For int, "1.0" equals "1" and
				// "1.1" is greater than "1".
				int compareResult = Comparer<T>.Default.Compare(xArray.ElementAtOrDefault(i), yArray.ElementAtOrDefault(i));

				if (compareResult != 0)

					return compareResult;

			}



			return 0;

		}

	}

}
