/*
 * Wraps a DateTime with a separate has-value flag for database columns that allow null. Reading
 * Value while it is empty throws an ApplicationException, so callers check HasValue first.
 * FromDataRow reads a column into a new instance, and ToDBValue turns an instance back into a
 * value for a database parameter.
 */
using System;
using System.Data;

namespace VELTATIA.TRS.Common.Data.Logic
{
    public class NullableDateTime
    {
        private DateTime _value;
        public DateTime Value
        {
            get
            {
                if (!_hasValue)
                    throw new ApplicationException("Null operation");
                return _value;
            }
            set
            {
                // Any assignment, including DateTime.MinValue, marks the instance as holding a
                // value.
                _value = value;
                _hasValue = true;
            }
        }

        private bool _hasValue = false;
        public bool HasValue
        {
            get { return _hasValue; }
        }

        public NullableDateTime() { }

        public NullableDateTime(DateTime val)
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
        public NullableDateTime FromDataRow(DataRow row, string columnName)
        {
            // Returns a new instance; the instance this is called on is neither read nor changed.
            NullableDateTime val = new NullableDateTime();

            if (row != null)
            {
                // DataRow's indexer throws if the column does not exist. A null row or a DBNull
                // cell leaves the result empty. A string cell is parsed by Convert.ToDateTime
                // using the current culture.
                Object obj = row[columnName];
                if ((obj != null) && (obj != DBNull.Value))
                    val.Value = Convert.ToDateTime(obj);
            }

            return val;
        }

        public virtual object ToDBValue()
        {
            // Gives a boxed DateTime, or DBNull.Value when empty.
            return HasValue ? Value : DBNull.Value;
        }
    }
}
