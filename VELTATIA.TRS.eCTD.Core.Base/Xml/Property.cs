/*
 * Wraps one XML attribute as a key/value property, using its name as the only key and alias, and
 * an optional metadata object to decide whether the attribute is mandatory.
 */
using System;
using System.Xml;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Exceptions;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    public class Property : Interface.IProperty
    {
        protected XmlAttribute Attribute;
        protected IMetaData Metadata;
        public Property(XmlAttribute attribute)
        {
            Attribute = attribute;
        }
        public Property(XmlAttribute attribute, IMetaData metadata)
        {
            Attribute = attribute;
            Metadata = metadata;
        }
        #region IProperty 成員
        public string Key
        {
            get { return Attribute.Name; }
        }
        public string Value
        {
            get { return Attribute.Value; }
        }
        public virtual string[] Aliases
        {
            get { return new string[] { Key }; }
        }
        public virtual bool IsCompatible(IProperty property)
        {
            // Another XML attribute is compared by value here, as the other side would hand the
            // call straight back.
            if (property is Property)
                return Common.Utility.Helper.StringHelper.Equals(Value, property.Value, false, true, true);
            return property.IsCompatible(this);
        }
        /// <summary>
        /// An xml:lang attribute outside a pi-doc element is never mandatory. Any other attribute
        /// is mandatory only when Metadata exists and reports it as an attribute, so with no
        /// metadata the answer is false.
        /// </summary>
        public virtual bool IsMandatory
        {
            get
            {
                if (IsExclusive())
                {
                    return false;
                }
                else
                {
                    return Metadata?.IsAttribute(Key) ?? false;
                }
            }
        }

        /// <summary>
        /// An attribute with no owner element is never exclusive, even if it is named xml:lang.
        /// </summary>
        private bool IsExclusive()
        {
            if (Attribute.OwnerElement != null &&
                Attribute.Name == "xml:lang" &&
                Attribute.OwnerElement.Name != "pi-doc")
                return true;
            else
                return false;
        }
        #endregion
    }
}
