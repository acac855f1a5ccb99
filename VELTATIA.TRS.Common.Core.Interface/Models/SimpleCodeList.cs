/*
 * XML root that holds code list rows, each read from a Row element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    
    public class SimpleCodeList
    {
        [XmlElement("Row")]
        public List<Row> Rows { get; set; }
    }
}
