using System.Collections;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The versions of a DMS document, oldest first.
    /// </summary>
    public class DmsVersionCollection : CollectionBase
    {
        public IDmsVersion this[int index]
        {
            get { return (IDmsVersion)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IDmsVersion value)
        {
            return List.Add(value);
        }

        public void Remove(IDmsVersion value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// An element of the given name holding each version's element, in order.
        /// </summary>
        public XmlElement GetXml(XmlDocument xmlDoc, string elemName)
        {
            XmlElement element = xmlDoc.CreateElement(elemName);
            foreach (IDmsVersion version in List)
            {
                element.AppendChild(version.GetXml(xmlDoc, "DmsVersion"));
            }
            return element;
        }
    }
}
