using System;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// Serialized as a RecentDossier element; RecentDate keeps the time the dossier was last opened.
    /// </summary>
    [XmlType("RecentDossier")]
    public class RecentDossiersModel
    {
        [XmlElement("ProductId")]
        public int ProductId { get; set; }

        [XmlElement("ApplicationKey")]
        public int ApplicationKey { get; set; }

        [XmlElement("RecentDate")]
        public DateTime RecentDate { get; set; }
    }
}
