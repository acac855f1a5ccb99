/*
 * Data classes that XmlSerializer turns into a RegistrationDossierDocDetails element, with one
 * child element per property. String properties become text elements, and null ones are omitted
 * under default serializer settings. DocBinary and DrugAttributeEnum implement IXmlSerializable so
 * they can put attributes and raw markup inside their element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>
    /// Root element name and namespace used when this class is the serialized object. Each property
    /// below sets its own namespace, so the children are not in the root's namespace.
    /// </summary>
    [Serializable]
    [XmlRoot("RegistrationDossierDocDetails",Namespace = "urn:EEC:M:HC:ComplexDataObjects:v1.0.3")]
    public class RegistrationDossierDocDetailsElement
    {
        [XmlElement("RegistrationFileIndicator", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public string RegistrationFileIndicator { get; set; }
        [XmlElement("DocId", Namespace = "urn:EEC:M:SimpleDataObjects:v0.4.6")]
        public string DocId { get; set; }
        [XmlElement("DocName", Namespace = "urn:EEC:M:SimpleDataObjects:v0.4.6")]
        public string DocName { get; set; }
        [XmlElement("DrugRegistrationDocCode", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public string DrugRegistrationDocCode { get; set; }
        [XmlElement("DrugRegistrationDocName", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public string DrugRegistrationDocName { get; set; }
        [XmlElement("DrugRegistrationFileCode", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public string DrugRegistrationFileCode { get; set; }
        [XmlElement("DrugRegistrationFileName", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public string DrugRegistrationFileName { get; set; }
        [XmlElement("DocCreationDate", Namespace = "urn:EEC:M:SimpleDataObjects:v0.4.6")]
        public string DocCreationDate { get; set; }
        [XmlElement("DocValidityDate", Namespace = "urn:EEC:M:SimpleDataObjects:v0.4.6")]
        public string DocValidityDate { get; set; }
        [XmlElement("BusinessEntityName", Namespace = "urn:EEC:M:SimpleDataObjects:v0.4.6")]
        public string BusinessEntityName { get; set; }
        /// <summary>
        /// The checksum and checksum type reuse the DrugAttributeEnum shape, so they also carry
        /// optional kind attributes and a raw value.
        /// </summary>
        [XmlElement("DrugAttributeEnumTextCheckSum", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public DrugAttributeEnum DrugAttributeEnumTextCheckSum { get; set; }
        [XmlElement("DrugAttributeEnumTextCheckSumType", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public DrugAttributeEnum DrugAttributeEnumTextCheckSumType { get; set; }
        /// <summary>
        /// XmlElement on a list makes each item its own DrugAttributeEnumText element directly
        /// under the root, with no wrapping element.
        /// </summary>
        [XmlElement("DrugAttributeEnumText", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public List<DrugAttributeEnum> DrugAttributeEnumText { get; set; }
        [XmlElement("DocCopyBinaryText", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public DocBinary DocCopyBinaryText { get; set; }
        [XmlElement("AnyDetails", Namespace = "urn:EEC:M:SimpleDataObjects:v0.4.6")]
        public string AnyDetails { get; set; }
        [XmlElement("SubmissionSequence", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public string SubmissionSequence { get; set; }
        [XmlElement("OperationAtribute", Namespace = "urn:EEC:M:HC:SimpleDataObjects:v1.0.3")]
        public string OperationAtribute { get; set; }
    }

    public class DocBinary: IXmlSerializable
    {
        public string MediaTypeCode { get; set; }
        public string Value { get; set; }
        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the mediaTypeCode attribute, then Value unescaped through WriteRaw, so Value must
        /// already be well-formed XML text, for example with '&amp;' written as '&amp;amp;'.
        /// XmlSerializer writes the enclosing DocCopyBinaryText element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("mediaTypeCode", MediaTypeCode);
            writer.WriteRaw(Value);
        }
    }

    public class DrugAttributeEnum : IXmlSerializable
    {
        public string DrugAttributeKindEnumCode { get; set; }
        public string AttributeKindName { get; set; }
        public string Value { get; set; }
        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Attributes are written only when non-empty, and they must come before WriteRaw, since an
        /// XmlWriter accepts attributes only before element content. Value goes out unescaped, as
        /// in DocBinary.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(DrugAttributeKindEnumCode))
            {
                writer.WriteAttributeString("DrugAttributeKindEnumCode", DrugAttributeKindEnumCode);
            }
            if (!string.IsNullOrEmpty(AttributeKindName))
            {
                writer.WriteAttributeString("AttributeKindName", AttributeKindName);
            }
            
            writer.WriteRaw(Value);
        }
    }
}
