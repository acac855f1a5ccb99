using System;
using System.Xml;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>
    /// This class holds an attribute that belongs to a element within the XML document
    /// </summary>
    public class Attribute : IAttribute
    {
        /// <summary>
        /// The base attribute class that is returned by System.Xml
        /// </summary>
        private readonly XmlAttribute _attribute = null;
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="attribute">Holds an attribute that belongs to a element within the XML document</param>
        public Attribute(XmlAttribute attribute)
        {
            // The wrapper keeps a reference to the node itself, so setting Value changes the
            // owning XML document.
            _attribute = attribute;
        }

        /// <summary>
        /// Value of the XML attribute
        /// </summary>
        public string Value
        {
            // Reads and writes go straight to the underlying attribute; a null attribute throws on
            // first access.
            get { return _attribute.Value; }
            set { _attribute.Value = value; }
        }
    }
}
