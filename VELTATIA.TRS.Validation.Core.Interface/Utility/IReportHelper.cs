/*
 * Contract for report helpers: XSLT transforms of XML into HTML text or into an XDocument, and
 * zipping a map of entries to bytes into one byte array.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace VELTATIA.TRS.Validation.Core.Interface.Utility
{
    public interface IReportHelper
    {
        string TransformXMLToHTML(string inputXml, string xsltString);
        XDocument TransformXMLToObject(string xml, string xsl);
        byte[] ZipFiles(Dictionary<string, byte[]> files);
    }
}
