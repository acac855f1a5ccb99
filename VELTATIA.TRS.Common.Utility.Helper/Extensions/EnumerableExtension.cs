/*
 * Sequence helpers: ToArray casts an untyped collection to T[], and ForEach and ForI run an action
 * for each item or each index, discarding any exception the action throws.
 */
using System;

using System.Collections.Generic;





namespace VELTATIA.TRS.Common.Utility.Helper.Extensions

{
	public static class EnumerableExtension

	{

		/// <summary>The items of an untyped collection (ArrayList, CollectionBase, ...) as an array of T.</summary>
		public static T[] ToArray<T>(this System.Collections.IEnumerable source)
		{
			return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<T>(source));
		}

		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)

		{

			foreach (T item in source)

			{

				try

				{

					action(item);

				}

				catch

				{

					// The failed item is skipped and the loop goes on; an exception from the
					// enumerator itself is outside the try and still propagates.
					continue;

				}

			}

		}



		public static void ForI<T>(this ICollection<T> source, Action<int> action)

		{

			// Count is read again before each pass, so the index range follows the collection's
			// size at each check.
			for (int i = 0; i < source.Count; i++)

			{

				try

				{

					action(i);

				}

				catch

				{

					continue;

				}

			}

		}
	}

}
