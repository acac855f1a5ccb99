/*
 * Merges attribute sets into DmsAttributeInfo arrays, looks up one attribute's values by name, and
 * joins multiple values into a single string. A dictionary of name-to-value entries is first
 * turned into DmsAttributeInfo objects and then merged by name with an array. GetValues keeps one
 * weakly held name index, shared by all instances and reused while the same array is passed again.
 * Join uses a separator read from AppSettings when an instance is constructed, with a comma as the
 * fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using System.Configuration;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Collections.Specialized;
using System.Reflection;

namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    public class DmsAttributeInfoHelper
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Configurations
        /// <summary>
        /// Repeating attribute separator.
        /// </summary>
        private static String _repeatingAttributeSeparator = ",";
        /// <summary>
        /// Repeating attribute separator.
        /// </summary>
        public String RepeatingAttributeSeparator => _repeatingAttributeSeparator;

        /// <summary>
        /// The separator field is static, so constructing any instance overwrites the value every
        /// instance sees. A missing or blank setting keeps the current value.
        /// </summary>
        public DmsAttributeInfoHelper()
        {
            try
            {
                var value = ConfigurationManager.AppSettings["RepeatingAttributeSeparator"];
                if (!StringHelper.IsNullOrEmpty(value, true))
                {
                    _repeatingAttributeSeparator = value;
                }
            }
            catch
            {
                log.DebugFormat("Reading configuration (RepeatingAttributeSeparator) abnormally failed. Default ('{0}') used.", _repeatingAttributeSeparator);
            }
        }

        #endregion

        public DmsAttributeInfo[] AddRange(IDictionary attributes1, DmsAttributeInfo[] attributes2)
        {
            var attributes = new ArrayList();
            if (attributes1 != null && attributes1.Count > 0)
            {
                using (LogTimerFactory.DMSTimer(log, "AddRange(IDictionary attributes1, DmsAttributeInfo[] attributes2)"))
                {
                    foreach (DictionaryEntry attribute in attributes1)
                    {
                        string name = Convert.ToString(attribute.Key);
                        object values = attribute.Value;

                        var newAttribute = new DmsAttributeInfo();
                        newAttribute.Name = name;
                        // Values are normalized to object arrays: null becomes an empty array, an
                        // array is cast as it is, and any other value is wrapped as a single
                        // element.
                        if (values == null)
                            newAttribute.Values = new object[0];
                        else if (values.GetType().IsArray)
                            newAttribute.Values = (object[])values;
                        else
                            newAttribute.Values = new object[] { values };

                        attributes.Add(newAttribute);
                    }
                }
            }
            
            return AddRange((DmsAttributeInfo[])attributes.ToArray(typeof(DmsAttributeInfo)), attributes2);
        }

        public DmsAttributeInfo[] AddRange(DmsAttributeInfo[] attributes1, DmsAttributeInfo[] attributes2)
        {
            // Short-circuits return the non-empty input array itself rather than a copy. Only two
            // null inputs produce a new empty array.
            if (attributes1 == null && attributes2 == null)
            {
                return new DmsAttributeInfo[] { };
            }
            else if (attributes1 == null || attributes1.Length == 0)
            {
                return attributes2;
            }
            else if (attributes2 == null || attributes2.Length == 0)
            {
                return attributes1;
            }

            using (LogTimerFactory.DMSTimer(log, "AddRange(DmsAttributeInfo[] attributes1, DmsAttributeInfo[] attributes2)"))
            {

                // The first occurrence of a name wins. Entries in attributes1 override those in
                // attributes2, and later duplicates within either array are skipped. For example,
                // [A, B] merged with [B', C] gives A, B and C, where B is the one from
                // attributes1. Keys use the Hashtable's default string comparison, which is
                // case-sensitive. The output order follows Hashtable enumeration, not the input
                // order.
                var attributesDictionary = new Hashtable();
                foreach (var attribute in attributes1)
                {
                    if (attributesDictionary.Contains(attribute.Name))
                        continue;

                    attributesDictionary.Add(attribute.Name, attribute);
                }

                foreach (var attribute in attributes2)
                {
                    if (attributesDictionary.Contains(attribute.Name))
                        continue;

                    attributesDictionary.Add(attribute.Name, attribute);
                }

                return (DmsAttributeInfo[])new ArrayList(attributesDictionary.Values).ToArray(typeof(DmsAttributeInfo));

            }
        }

        /// <summary>
        /// Holds a two-element array of the last attributes array and its name index. The garbage
        /// collector may clear it at any time, and the index is then rebuilt on the next call.
        /// </summary>
        private static readonly WeakReference _wrAttributes = new WeakReference(null);
        public IList<object> GetValues(DmsAttributeInfo[] attributes, string name)
        {
            IDictionary attributesDictionary = null;

            using (LogTimerFactory.DMSTimer(log, "GetValues(DmsAttributeInfo[] attributes, string name)"))
            {
                var targetAttributes = (object[])_wrAttributes.Target;

                // The cache is reused only when the very same array instance is passed, by
                // reference. The index reflects the array's contents as they were when it was
                // built.
                if (targetAttributes != null && targetAttributes[0] == attributes)
                {
                    // attributes are the same, don't convert
                    attributesDictionary = (IDictionary)targetAttributes[1];
                }
                else
                {
                    attributesDictionary = CollectionsUtil.CreateCaseInsensitiveHashtable();
                    foreach (var attr in attributes)
                    {
                        // The index ignores case, and unlike AddRange a later duplicate name
                        // replaces an earlier one.
                        attributesDictionary[attr.Name] = attr;

                    }
                    targetAttributes = new Object[] { attributes, attributesDictionary };
                    _wrAttributes.Target = targetAttributes;
                }

                var attribute = (DmsAttributeInfo)attributesDictionary[name];
                // Unknown names, and entries without a name or values, give an empty array rather
                // than null.
                if (attribute == null || attribute.Name == null || attribute.Values == null)
                    return new Object[0];

                return attribute.Values;

            }
        }

        /// <summary>
        /// Combines/Joins multiple attribute values with a RepeatingAttributeSeparator (configurable in Web.Config).
        /// </summary>
        public object Join(Object[] values)
        {
            // No values gives an empty string. A single value is returned as it is, keeping its
            // type, or as an empty string if it is null. Several values are converted with
            // Convert.ToString, which turns null into an empty string, and then joined. For
            // example, [1, null, "x"] with "," gives "1,,x".
            if (values.Length == 0)
            {
                return String.Empty;
            }
            else if (values.Length == 1)
            {
                if (values[0] == null)
                    return String.Empty;

                return values[0];
            }
            else
            {
                var stringValues = new string[values.Length];
                for (int k = 0; k <= values.Length - 1; k++)
                {
                    stringValues[k] = Convert.ToString(values[k]);
                }
                return String.Join(RepeatingAttributeSeparator, stringValues);
            }
        }

        /// <summary>
        /// Combines/Joins multiple attribute values with a RepeatingAttributeSeparator (configurable in Web.Config).
        /// </summary>
        public object Join(List<Object> values)
        {
            // Follows the same rules as the array overload: empty, single, or several values
            // joined with the separator.
            if (values.Count == 0)
            {
                return String.Empty;
            }
            else if (values.Count == 1)
            {
                if (values[0] == null)
                    return String.Empty;

                return values[0];
            }
            else
            {
                var stringValues = new string[values.Count];
                for (int k = 0; k <= values.Count - 1; k++)
                {
                    stringValues[k] = Convert.ToString(values[k]);
                }
                return String.Join(RepeatingAttributeSeparator, stringValues);
            }
        }
    }
}
