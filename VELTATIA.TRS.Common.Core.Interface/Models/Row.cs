/*
 * One row of an XML-serialized code list. The serializer fills Values from Value elements, then
 * MapValuesToProperties copies known columns into the XmlIgnore properties. Those properties stay
 * null until that method runs, so it must be called after deserialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.Common.Core.Interface.Models
{ 
    public class Row
    {
        [XmlElement("Value")]
        public List<Value> Values { get; set; }

        // Properties to store mapped values for specific ColumnRef attributes, ignored during serialization
        [XmlIgnore]
        public string Code { get; set; }
        [XmlIgnore]
        public string DisplayNameEn { get; set; }
        [XmlIgnore]
        public string DisplayNameFr { get; set; }
        [XmlIgnore]
        public string Source { get; set; }
        [XmlIgnore]
        public string Status { get; set; }
        [XmlIgnore]
        public string LastUpdated { get; set; }

        // Method to map Values to their respective properties
        public void MapValuesToProperties()
        {
            // A null Values list throws here.
            foreach (var value in Values)
            {
                // Matching is exact and case-sensitive, and unknown ColumnRef values are ignored.
                // If a column repeats, the last one wins: code values A then B leave Code as B.
                switch (value.ColumnRef)
                {
                    case "code":
                        Code = value.SimpleValue;
                        break;
                    case "display_name_en":
                        DisplayNameEn = value.SimpleValue;
                        break;
                    case "display_name_fr":
                        DisplayNameFr = value.SimpleValue;
                        break;
                    case "source":
                        Source = value.SimpleValue;
                        break;
                    case "status":
                        Status = value.SimpleValue;
                        break;
                    case "last_updated":
                        LastUpdated = value.SimpleValue;
                        break;
                }
            }
        }
    }
}
