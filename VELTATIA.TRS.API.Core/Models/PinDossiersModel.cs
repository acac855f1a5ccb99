/*
 * Records a pinned dossier by product id, application key and pin time. It is serialized under the
 * XML type name PinDossier, with one element for each property.
 */
using System;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.Core.Models
{
    [XmlType("PinDossier")]
    public class PinDossiersModel
    {
        [XmlElement("ProductId")]
        public int ProductId { get; set; }

        [XmlElement("ApplicationKey")]
        public int ApplicationKey { get; set; }

        [XmlElement("PinDate")]
        public DateTime PinDate { get; set; }
    }
}
