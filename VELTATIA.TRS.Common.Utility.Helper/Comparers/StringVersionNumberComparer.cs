/*
 * Compares dotted version strings by converting each part to T and passing both sequences to
 * VersionNumberComparer<T>.
 */
using System.Collections.Generic;

using System.Linq;



// ReSharper disable RedundantNameQualifier

namespace VELTATIA.TRS.Common.Utility.Helper.Comparers

{

	public class StringVersionNumberComparer<T> : IComparer<string> where T:System.IComparable<T>

	{

		public int Compare(string x, string y)

		{

			return new VersionNumberComparer<T>().Compare(Parse(x), Parse(y));

		}



		public IEnumerable<T> Parse(string z)

		{

			// Null or empty input gives an empty sequence. Conversion happens during enumeration,
			// so a part such as "" in "1..2" throws only when the sequence is compared.
			return string.IsNullOrEmpty(z) ? System.Linq.Enumerable.Empty<T>() :

				z.Split('.').Select(s => System.Convert.ChangeType(s, typeof(T))).Cast<T>();

		}

	}

}
