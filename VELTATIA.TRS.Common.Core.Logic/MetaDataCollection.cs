/*
 * Keeps IMetaData items in a typed list built on CollectionBase. Items can be looked up by name
 * without regard to case, and values read with a default or null fallback. Each lookup scans the
 * list in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public class MetaDataCollection : CollectionBase
	{
		public IMetaData this[int index]
		{
			get => (IMetaData) List[index];
			set => List[index] = value;
		}

		public IMetaData GetFirst()
		{
			return Count > 0 ? this[0] : null;
		}

		public IMetaData GetLast()
		{
			return Count > 0 ? this[Count - 1] : null;
		}

		public int Add(IMetaData value)
		{
			return List.Add(value);
		}

		public int IndexOf(IMetaData value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, IMetaData value)
		{
			List.Insert(index, value);
		}

		public void Remove(IMetaData value)
		{
			List.Remove(value);
		}

		public bool Contains(IMetaData value)
		{
			return List.Contains(value);
		}

		public string GetMetaDataValue(string key, string defaultValue)
		{
			var item = GetMetaData(key);

			// An item that exists but has a null Value also yields defaultValue.
			if (item == null || item.Value == null)
			{
				return defaultValue;
			}

			return item.Value;
		}


		public IOrderedEnumerable<IMetaData> GetSortedMetaDataCollection<T>(Func<IMetaData, T> orderBy)
		{
			// OfType drops null entries, and the ordering runs only when the result is enumerated.
			var src = List.OfType<IMetaData>();
			return src.OrderBy(orderBy);
		}

		/// <summary>
		/// When false, a missing key gives null and a found Value is returned even if null; when
		/// true, both cases give string.Empty.
		/// </summary>
		public string GetMetaDataValue(string key, bool useStringEmptyAsDefault)
		{
			if (!useStringEmptyAsDefault)
			{
				var item = GetMetaData(key);

				if (item == null)
				{
					return null;
				}

				return item.Value;
			}
			return GetMetaDataValue(key);
		}

		public string GetMetaDataValue(string key)
		{
			return GetMetaDataValue(key, string.Empty);
		}

		public IMetaData GetMetaData(string key)
		{	
			// "Title" matches "title", and when names repeat the earliest entry wins.
			return (this.Cast<IMetaData>()).FirstOrDefault(m => string.Compare(m.Name, key, true) == 0);
		}

		/// <summary>
		/// An empty collection yields 0 instead of letting Max throw.
		/// </summary>
		public long MaxOrder => Count > 0 ? this.Cast<IMetaData>().Max(m => m.Order) : 0;
	}
}
