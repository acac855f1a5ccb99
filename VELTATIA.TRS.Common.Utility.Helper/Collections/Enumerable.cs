/*
 * Extension methods on sequences: Traverse flattens a tree through a child selector, and Expand
 * calls a public method named Expand on the sequence's runtime type through reflection, or returns
 * the sequence itself when there is no such method.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Reflection;




namespace VELTATIA.TRS.Common.Utility.Helper.Collections

{
	public static class Enumerable

	{

		public static IEnumerable<TSource> Traverse<TSource>(this IEnumerable<TSource> source, 

			Func<TSource, IEnumerable<TSource>> recursive)

		{

			// Lazily yields all top-level items first, then the subtree of each item in turn; for
			// leaves, recursive must return an empty sequence, because a null from it makes Concat
			// throw.
			return source.Concat(source.SelectMany(obj => recursive(obj).Traverse(recursive)));

		}



		public static IEnumerable<TElement> Expand<TElement>(this IEnumerable<TElement> l, string path)

		{

			MethodInfo expandMethod = l.GetType().GetMethod("Expand");



			if (expandMethod == null)

				return l;



			return (IEnumerable<TElement>)expandMethod.Invoke(l, new object[] { path });

		}

	}

}
