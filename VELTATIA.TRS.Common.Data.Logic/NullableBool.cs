/*
 * Wraps a bool with a separate has-value flag for database columns that allow null. Reading Value
 * while it is empty throws, so callers check HasValue first.
 */
using System;
using System.Data;

namespace VELTATIA.TRS.Common.Data.Logic
{
	public class NullableBool
	{
		private bool _value;
		public bool Value
		{
			get {
				if (!_hasValue)
					throw new ApplicationException ("Null operation");
				return _value; }
			// Assigning any value, including false, marks the instance as holding a value.
			set { _value = value; 
				  _hasValue = true; }
		}

		private bool _hasValue = false;
		public bool HasValue
		{
			get { return _hasValue; }
		}

		public NullableBool () {}

		public NullableBool (bool val)
		{
			_value = val;
			_hasValue = true;
		}

		/// <summary>
		/// Return a default instance if the row or column value is null.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="columnName"></param>
		/// <returns></returns>
		public NullableBool FromDataRow (DataRow row, string columnName)
		{
			// Returns a new instance; the instance this is called on is not read or changed.
			NullableBool val = new NullableBool();

			if (row != null)
			{
				// DataRow's indexer throws if the column does not exist. A null row or a DBNull
				// cell leaves the result empty.
				Object obj = row[columnName];
				if ((obj != null) && (obj != DBNull.Value))
					val.Value = Convert.ToBoolean(obj);
			}

			return val;
		}

		public virtual object ToDBValue ()
		{
			// Gives a boxed bool, or DBNull.Value when empty, so the result can be passed straight
			// to a database parameter.
			return HasValue ? Value : DBNull.Value;
		}
	}
}
