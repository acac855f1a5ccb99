using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// Property custom entity to support multiple values for a specific property. 
    /// Possible scenario can come when retrieving Authority Plan Code, Federated Doc Ids, Headers all having string type of attributes. 
    /// Since only string is supported。 need to introduct a Property class to hold the values
    /// </summary>
    public class Property
    { 
        /// <summary>
        /// Repeating Attribute Separtor, means when using Fds/Psur,then the value of _values are seperated by this character
        /// </summary>
        private string _repeatingAttributeSeparator = string.Empty;

        /// <summary>
        /// _value[]
        /// </summary>
        private IList<object> _values = null;

        /// <summary>
        /// _value
        /// </summary>
        private string _value = string.Empty;

        /// <summary>
        /// Contructor
        /// </summary>
        public Property()
        {
            // Only this constructor and the list constructor set _values. The string constructor
            // leaves it null, and the Values getter covers that case.
            this._values = new List<object>();
        }

        /// <summary>
        /// Contructor.
        /// </summary>
        /// <param name="attribute">attribute</param>
        /// <param name="value">value</param>
        public Property(string attribute, string value, string repeatingAttributeSeparator = ",")
        {
            this.Attribute = attribute;
            // The separator argument is ignored here, so RepeatingAttributeSeparator stays empty
            // for properties built from a single string.
            this._value = value;
        }

        /// <summary>
        /// Contructor.
        /// </summary>
        /// <param name="attribute">attribute</param>
        /// <param name="values">values</param>
        public Property(string attribute, IList<object> values, string repeatingAttributeSeparator = ",")
        {
            // The separator is stored before the values, and it is used only when the list holds
            // two or more items.
            this._repeatingAttributeSeparator = repeatingAttributeSeparator;
            this.Attribute = attribute;
            // A null list becomes an empty one, so _values is never null after this constructor.
            if (values != null)
                this._values = values;
            else
                this._values = new List<object>();
        }

        /// <summary>
        /// Attribute
        /// </summary>
        public string Attribute { get; set; }

        /// <summary>
        /// Value joined by the _repeatingAttributeSeparator
        /// </summary>
        public string Value
        {
            // A non-empty single value takes precedence over the list. The list is joined only
            // when _value is null or empty.
            get
            {
                string val = string.Empty;

                if (!string.IsNullOrEmpty(_value))
                {
                    val = _value;

                }
                else if (this.Values != null && this.Values.Count > 0)
                {
                    // Example: values 1, 2, 3 with separator "," give "1,2,3". A single item is
                    // returned as is, through ToString.
                    val = this.JoinValues(this.Values).ToString();
                }

                return val;
            }
            // Setting an empty string makes the getter fall back to the joined list again.
            set
            {
                this._value = value;
            }
        }

        /// <summary>
        /// _repeatingAttributeSeparator
        /// </summary>
        public string RepeatingAttributeSeparator
        {
            get
            {
                return this._repeatingAttributeSeparator;
            }
        }

        /// <summary>
        /// values
        /// </summary>
        public IList<object> Values
        {
            // Returns a fresh empty list when nothing is stored, so items added to that result are
            // lost. Add through the setter instead.
            get
            {
                if (this._values != null && this._values.Count > 0)
                {
                    return this._values;
                }

                return new List<object>();
            }
            // This can store null. The getter still returns an empty list.
            set
            {
                this._values = value;
            }
        }

        /// <summary>
        /// FirstValue
        /// </summary>
        public string FirstValue
        {
            // Follows the same order as Value: the single value first, then the first list item. A
            // null first item gives an empty string.
            get
            {
                if (!string.IsNullOrEmpty(_value))
                {
                    return _value;
                }
                if (this.Values != null && this.Values.Count > 0)
                {
                    return this.Values.FirstOrDefault() == null ? string.Empty : this.Values.FirstOrDefault().ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// JoinValues
        /// </summary>
        /// <param name="values">values</param>
        /// <returns>ValueInfo</returns>
        private object JoinValues(IList<object> values)
        {
            // Callers only reach this with a non-empty list, but an empty list still returns an
            // empty string.
            if (values.Count == 0)
            {
                return string.Empty;
            }
            else if (values.Count == 1)
            {
                if (values[0] == null)
                {
                    return string.Empty;
                }

                return values[0];
            }
            else
            {
                string[] tmps = new string[values.Count];
                for (int i = 0; i < values.Count; i++)
                {
                   // Convert.ToString turns null items into empty strings. Example: values "a",
                   // null, "b" joined with "," give "a,,b".
                   tmps[i] = Convert.ToString(values[i]);
                }

                // With a separator of null or empty, the items are joined with nothing between
                // them.
                return string.Join(RepeatingAttributeSeparator, tmps);
            }
        }
    }
}
