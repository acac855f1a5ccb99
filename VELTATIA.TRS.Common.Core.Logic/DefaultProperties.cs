using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Properties by key, kept as XML: a Properties element with a Property element (key, value)
    /// for each plain value and an XmlConvertableProperty element (key, then the value's own
    /// element) for each value that converts itself, nested properties included. Read values stay
    /// strings (or elements) until a typed GetProperty converts them.
    /// </summary>
    public class DefaultProperties : IProperties
    {
        private const string PropertiesElement = "Properties";
        private const string PropertyElement = "Property";
        private const string ConvertableElement = "XmlConvertableProperty";

        private Hashtable _properties = new Hashtable();

        /// <summary>
        /// Raised when SetProperty changes a value.
        /// </summary>
        public event PropertyEventHandler PropertyChanged;

        public ArrayList GetKeys()
        {
            return new ArrayList(_properties.Keys);
        }

        /// <summary>
        /// The value of the key; a missing key takes the default value, which is stored. A value
        /// read as XML becomes an object of the default value's type when that converts itself.
        /// </summary>
        public object GetProperty(string key, object defaultvalue)
        {
            if (!_properties.ContainsKey(key))
            {
                if (defaultvalue != null)
                    _properties[key] = defaultvalue;
                return defaultvalue;
            }

            object value = _properties[key];
            if (value is XmlElement element && defaultvalue is IXmlConvertable convertable)
            {
                value = convertable.FromXmlElement((XmlElement)element.FirstChild);
                _properties[key] = value;
            }
            return value;
        }

        public object GetProperty(string key)
        {
            return GetProperty(key, (object)null);
        }

        public int GetProperty(string key, int defaultvalue)
        {
            return Convert.ToInt32(GetProperty(key, (object)defaultvalue), CultureInfo.InvariantCulture);
        }

        public bool GetProperty(string key, bool defaultvalue)
        {
            return Convert.ToBoolean(GetProperty(key, (object)defaultvalue), CultureInfo.InvariantCulture);
        }

        public short GetProperty(string key, short defaultvalue)
        {
            return Convert.ToInt16(GetProperty(key, (object)defaultvalue), CultureInfo.InvariantCulture);
        }

        public byte GetProperty(string key, byte defaultvalue)
        {
            return Convert.ToByte(GetProperty(key, (object)defaultvalue), CultureInfo.InvariantCulture);
        }

        public string GetProperty(string key, string defaultvalue)
        {
            return Convert.ToString(GetProperty(key, (object)defaultvalue), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A stored name (or number) of the default value's enum; one that is not of it gives the
        /// default.
        /// </summary>
        public Enum GetProperty(string key, Enum defaultvalue)
        {
            object value = GetProperty(key, (object)defaultvalue);
            if (value is Enum enumValue)
                return enumValue;
            try
            {
                return (Enum)Enum.Parse(defaultvalue.GetType(), Convert.ToString(value, CultureInfo.InvariantCulture), true);
            }
            catch (ArgumentException)
            {
                return defaultvalue;
            }
        }

        public void SetProperty(string key, object val)
        {
            object oldValue = _properties[key];
            if (Equals(oldValue, val))
                return;

            _properties[key] = val;
            PropertyChanged?.Invoke(this, new PropertyEventArgs(this, key, oldValue, val));
        }

        /// <summary>
        /// A copy holding the same values.
        /// </summary>
        public IProperties Clone()
        {
            DefaultProperties clone = new DefaultProperties();
            clone._properties = (Hashtable)_properties.Clone();
            return clone;
        }

        #region IXmlConvertable

        public object FromXmlElement(XmlElement element)
        {
            DefaultProperties properties = new DefaultProperties();
            properties.SetValueFromXmlElement(element);
            return properties;
        }

        public XmlElement ToXmlElement(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement(PropertiesElement);
            foreach (DictionaryEntry entry in _properties)
            {
                if (entry.Value == null)
                    continue;

                if (entry.Value is IXmlConvertable convertable)
                {
                    XmlElement property = CreateKeyed(doc, ConvertableElement, entry.Key);
                    property.AppendChild(convertable.ToXmlElement(doc));
                    element.AppendChild(property);
                }
                else if (entry.Value is XmlElement unread)
                {
                    // A value read from XML and never asked for is written back as it was.
                    element.AppendChild(doc.ImportNode(unread, true));
                }
                else
                {
                    XmlElement property = CreateKeyed(doc, PropertyElement, entry.Key);
                    property.SetAttribute("value", Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
                    element.AppendChild(property);
                }
            }
            return element;
        }

        /// <summary>
        /// Adds the values of a Properties element; nothing for null.
        /// </summary>
        protected void SetValueFromXmlElement(XmlElement element)
        {
            if (element == null)
                return;

            foreach (XmlNode node in element.ChildNodes)
            {
                if (!(node is XmlElement property))
                    continue;

                string key = property.GetAttribute("key");
                if (property.Name == PropertyElement)
                    _properties[key] = property.GetAttribute("value");
                else if (property.Name == ConvertableElement)
                    _properties[key] = property;
            }
        }

        private static XmlElement CreateKeyed(XmlDocument doc, string name, object key)
        {
            XmlElement element = doc.CreateElement(name);
            element.SetAttribute("key", Convert.ToString(key, CultureInfo.InvariantCulture));
            return element;
        }

        #endregion
    }
}
