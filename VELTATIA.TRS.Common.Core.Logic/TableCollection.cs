using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// The tables (tables of contents, of figures, ...) defined for a publication.
	/// </summary>
	public class TableCollection : CollectionBase
	{
		public ITable this[int index]
		{
			get { return (ITable)List[index]; }
			set { List[index] = value; }
		}

		public int Add(ITable value)
		{
			return List.Add(value);
		}

		public void Remove(ITable value)
		{
			List.Remove(value);
		}

		public bool Contains(ITable value)
		{
			return List.Contains(value);
		}

		/// <summary>
		/// True when a table of the type exists.
		/// </summary>
		public bool Contains(TableType tableType)
		{
			return GetTablesWithType(tableType).Count > 0;
		}

		/// <summary>
		/// True when a table of the type with the content type exists.
		/// </summary>
		public bool Contains(TableType tableType, TableContentType contentType)
		{
			return GetSingleTableWithTypes(tableType, contentType) != null;
		}

		/// <summary>
		/// Removes every table of the type.
		/// </summary>
		public void Remove(TableType tableType)
		{
			foreach (ITable table in GetTablesWithType(tableType))
				List.Remove(table);
		}

		/// <summary>
		/// A shallow copy: the new collection holds the same table instances.
		/// </summary>
		public object Clone()
		{
			TableCollection tables = new TableCollection();
			foreach (ITable table in List)
				tables.Add(table);
			return tables;
		}

		/// <summary>
		/// The table with the key; null when there is none.
		/// </summary>
		public ITable GetTable(long key)
		{
			foreach (ITable table in List)
			{
				if (table.ID == key)
					return table;
			}
			return null;
		}

		/// <summary>
		/// The tables of the type (all tables for <see cref="TableType.All"/>), as a new collection.
		/// </summary>
		public CollectionBase GetTablesWithType(TableType tableType)
		{
			TableCollection tables = new TableCollection();
			foreach (ITable table in List)
			{
				if (tableType == TableType.All || table.TableType == tableType)
					tables.Add(table);
			}
			return tables;
		}

		/// <summary>
		/// The first table with the content type; null when there is none.
		/// </summary>
		public ITable GetSingleTableWithContentType(TableContentType contentType)
		{
			return GetSingleTableWithTypes(TableType.All, contentType);
		}

		/// <summary>
		/// The first table of the type (any type for <see cref="TableType.All"/>) with the content type;
		/// null when there is none.
		/// </summary>
		public ITable GetSingleTableWithTypes(TableType tableType, TableContentType contentType)
		{
			foreach (ITable table in List)
			{
				if ((tableType == TableType.All || table.TableType == tableType) && table.TableContentType == contentType)
					return table;
			}
			return null;
		}

		/// <summary>
		/// Orders the tables by content type, the later content types (figures, illustrations) first,
		/// so that their tables are built before the table of contents that lists them.
		/// </summary>
		public void Sort()
		{
			InnerList.Sort(new TableCollectionSorter());
		}

		private class TableCollectionSorter : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((int)((ITable)y).TableContentType).CompareTo((int)((ITable)x).TableContentType);
			}
		}
	}
}
