using System;
using System.ComponentModel;
using System.Xml;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    /// <summary>
    /// Extension for the <see cref="XmlNode"/> class.
    /// </summary>
    public static class XmlExtension
    {
        /// <summary>
        /// Extension for getting a value of an attribute with a given
        /// name in the <see cref="XmlNode"/> class.
        /// </summary>
        /// <param name="node">The node from which the attribute is read.</param>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <returns>The value of the attribute with the given name or <b>null</b> if
        /// the node or the attribute does not exist.</returns>
        public static string GetAttributeValue(
            this XmlNode node,
            String attributeName)
        {
            // A missing node or a node type without attributes yields null instead of throwing.
            if (node == null || node.Attributes == null)
                return null;

            XmlAttribute nodeAttribute = node.Attributes[attributeName];
            return nodeAttribute == null ? null : nodeAttribute.Value;
        }

        /// <summary>
        /// Extension for getting a value of an attribute with a given
        /// name and <typeparamref name="T"/> value in the <see cref="XmlNode"/> class.
        /// </summary>
        /// <param name="node">The node from which the attribute is read.</param>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <returns>The value of type <typeparamref name="T"/> of the attribute with
        /// the given name or the default value of <typeparamref name="T"/> if the attribute
        /// does not exist or the attribute is an empty string or conversion to
        /// <typeparamref name="T"/> is not supported.</returns>
        public static T GetAttributeValue<T>(
            this XmlNode node,
            String attributeName)
            where T : struct
        {
            // A null node, a missing or empty attribute, an unsupported type and a failed
            // conversion all collapse to the default value, so 0 for int cannot be told apart from
            // an absent attribute.
            if (node == null || node.Attributes == null)
                return new T();

            // Get the attribute with the given name.
            XmlAttribute xmlAttribute = node.Attributes[attributeName];
            if (xmlAttribute == null)
                return new T();

            // Get the value of the attribute with the given name.
            String value = xmlAttribute.Value;
            if (String.IsNullOrEmpty(value))
                return new T();

            // Get the type converter for the given type parameter
            // and check if a conversion from string is supported.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            // Types whose converter cannot read strings fall back to the default rather than
            // throwing.
            if (!converter.CanConvertFrom(typeof(string)))
                return new T();

            // Convert the string value to the given type parameter.
            object convertedValue = null;
            // Only NotSupportedException is caught; other exceptions the converter raises for
            // malformed text still reach the caller.
            try
            {
                convertedValue = converter.ConvertFromString(value);
            }
            catch (NotSupportedException)
            {
                // Conversion is not supported.
            }

            // Some conversion is not supported, then return new.
            if (convertedValue != null)
                return (T)convertedValue;

            return new T();
        }

        /// <summary>
        /// Extension for getting a value of an attribute (an <see cref="Enum"/> type)
        /// with a given name in the <see cref="XmlNode"/> class.
        /// </summary>
        /// <param name="node">The node from which the attribute is read.</param>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <returns>The value of the <see cref="Enum"/> type of the attribute with
        /// the given name or the default value of <typeparamref name="T"/> if the attribute
        /// does not exist, the attribute is an empty string or the value cannot be parsed.</returns>
        /// <exception cref="NotSupportedException">The <typeparamref name="T"/> parameter is not an
        /// <see cref="Enum"/> type.</exception>
        public static object GetAttributeValueAsEnum<T>(
            this XmlNode node,
            String attributeName)
        {
            // Convertion is not supported.
            if (!typeof(T).IsEnum)
                throw new NotSupportedException();

            // Goes through the string overload, so a null node here also yields the default.
            String value = node.GetAttributeValue(attributeName);

            if (String.IsNullOrEmpty(value))
                return default(T);

            // Convert value and return.
            try
            {
                // Parsing ignores case, so "yes" and "YES" map to the same member; a value outside
                // the enum names throws ArgumentException and falls back to the default.
                return Enum.Parse(typeof(T), value, true);
            }
            catch (ArgumentException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Extension for setting a value to an attribute with a given name in the
        /// <see cref="XmlNode"/> class.
        /// </summary>
        /// <param name="node">The node to which the attribute is updated.</param>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <param name="value">The value to set. This object is converted to string type.
        /// If it is null an empty string will be set.</param>
        /// <returns><b>True</b> if the attribute value with the given name was updated,
        /// otherwise <b>false</b> and no value is set.</returns>
        public static bool SetAttributeValue(
            this XmlNode node,
            String attributeName,
            object value)
        {
            // Unlike the getters, a null node is not guarded here; the method only updates an
            // existing attribute and never creates one, returning false when it is absent.
            if (node.Attributes == null)
                return false;

            XmlAttribute nodeAttribute = node.Attributes[attributeName];
            if (nodeAttribute == null)
            {
                return false;
            }
            else
            {
                // A null value is written as an empty string, which the getters then read back as
                // the default.
                nodeAttribute.Value = value == null ? "" : value.ToString();
                return true;
            }
        }
    }
}
