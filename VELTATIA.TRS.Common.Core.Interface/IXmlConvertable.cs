/*
 * Converts an object to and from an XmlElement within a given document.
 */
using System.Xml;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IXmlConvertable
	{
		object FromXmlElement(XmlElement element);
		XmlElement ToXmlElement(XmlDocument doc);
	}
}
