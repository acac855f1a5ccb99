using System.Collections.Generic;




namespace VELTATIA.TRS.Common.Utility.Helper.Comparers

{
	/// <summary>

	/// Comparer to compare the version number of the local regions.

	/// </summary>

	public class RegionVersionComparer : IComparer<string>

	{

		public int Compare(string x, string y)

		{

			System.Version v1, v2;

			// When either string is not a System.Version, both are compared part by part. Note
			// that Version.TryParse needs at least two components.
			int result = System.Version.TryParse(x, out v1) && System.Version.TryParse(y, out v2) ?

				v1.CompareTo(v2) : new StringVersionNumberComparer<string>().Compare(x, y);

			return result;

		}

	}

}
