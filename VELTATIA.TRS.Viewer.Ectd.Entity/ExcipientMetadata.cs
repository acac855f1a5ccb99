/*
 * Models one excipient entry as a Metadata. The parameterless constructor sets Name to excipient,
 * and the other two constructors chain to it.
 */
using System.Xml;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class ExcipientMetaData:Metadata
    {
        [DataMember]
        public string Excipient { get; set; }

        public ExcipientMetaData()
        {
            Name = "excipient";
        }

        public ExcipientMetaData(string excipient)
            : this()
        {
            Excipient = excipient;
            Value = excipient;
        }

        /// <summary>
        /// Only the attribute named excipient is used. Other attributes pass through
        /// SetMetaDataValue and are ignored, so a node without that attribute leaves Excipient and
        /// Value null.
        /// </summary>
        public ExcipientMetaData(XmlNode xmlNode)
           : this()
        {
            foreach (XmlAttribute attribute in xmlNode.Attributes)
            {
                SetMetaDataValue(attribute.Name,attribute.Value);
            }
        }

        /// <summary>
        /// For the name excipient it writes both Excipient and Value and returns true; any other
        /// name changes nothing and returns false.
        /// </summary>
        public bool SetMetaDataValue(string name,string value)
        {
            if (name == "excipient")
            {
                Excipient = value;
                Value = value;
                return true;
            }
            return false;
        }
    }
}
