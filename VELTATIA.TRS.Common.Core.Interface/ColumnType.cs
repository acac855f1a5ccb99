/*
 * Enumerates column kinds; None is explicitly zero, so it is the default value.
 */
using System;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public enum ColumnType
	{
		None=0,
		String,
		DateTime,
		Numeral,
		Custom,
		SortSequencing
	}
}
