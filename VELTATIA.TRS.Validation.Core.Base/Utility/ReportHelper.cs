/*
 * Turns XML report text into HTML or into an XDocument by running an XSLT stylesheet supplied as a
 * string, and packs named byte arrays into an in-memory zip archive. The methods are independent
 * and keep no state between calls, and each transform compiles its stylesheet afresh.
 */
namespace VELTATIA.TRS.Validation.Core.Base.Utility
{
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Xsl;
    using VELTATIA.TRS.Validation.Core.Interface.Utility;

    /// <summary>
    /// This class helps to transform the xml.
    /// </summary>
    public class ReportHelper : IReportHelper
    {
        /// <summary>
        /// Transforms the XML to the HTML.
        /// </summary>
        /// <param name="inputXml">The formatted XML File.</param>
        /// <param name="xsltString">The Xslt.</param>
        /// <returns>The string of converted HTML.</returns>
        public string TransformXMLToHTML(string inputXml, string xsltString)
        {
            // hexadecimal001,2,3 failed on IIS
            Dictionary<string, string> replaceHex = new Dictionary<string, string>();
            // Maps each placeholder token to the character reference text it replaces; the map is
            // used forwards on the input before the transform and backwards on the output after
            // it.
            replaceHex.Add("hexadecimal001", "&#x1");
            replaceHex.Add("hexadecimal002", "&#x2");
            replaceHex.Add("hexadecimal003", "&#x3");

            // Records whether any reference was swapped out, so the output is scanned for tokens
            // only when the input actually held one.
            bool replaced = false;
            if (!string.IsNullOrEmpty(inputXml))
            {
                // Example: "&#x1;" in the input becomes "hexadecimal001;" here and is turned back
                // into "&#x1;" in the result.
                foreach (var keyPair in replaceHex)
                {
                    int pos = inputXml.IndexOf(keyPair.Value);
                    if (pos > -1)
                    {
                        inputXml = inputXml.Replace(keyPair.Value, keyPair.Key);
                        replaced = true;
                    }
                }
            }

            // The stylesheet is compiled from its string on every call, so malformed XSLT throws
            // here before the input XML is read.
            XslCompiledTransform myXslTrans = new XslCompiledTransform();
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xsltString)))
            {
                myXslTrans.Load(xmlReader);
            }

            StringWriter stringWriter = new StringWriter();
            // A null inputXml passes the swap above untouched but is rejected here by the
            // StringReader constructor.
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(inputXml)))
            {
                myXslTrans.Transform(xmlReader, null, stringWriter);
            }

            string result = stringWriter.ToString();
            // For .Net framework, it has to return the correct HTML to repalce.
            if (replaced && !string.IsNullOrEmpty(result))
            {
                // Only tokens found in the transformed output are restored; a token the stylesheet
                // dropped simply stays absent.
                foreach (var keyPair in replaceHex)
                {
                    int pos = result.IndexOf(keyPair.Key);
                    if (pos > -1)
                    {
                        result = result.Replace(keyPair.Key, keyPair.Value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Transforms the XML to Object.
        /// </summary>
        /// <param name="xml">The formatted XML File.</param>
        /// <param name="xsl">The Xsl</param>
        /// <returns></returns>
        public XDocument TransformXMLToObject(string xml, string xsl)
        {
            // The input is parsed first, so malformed XML throws before any stylesheet is
            // compiled.
            XDocument result = XDocument.Load(new StringReader(xml));

            // Create the output container
            XDocument stylesheet = new XDocument();

            // Apply the transform
            using (XmlWriter writer = stylesheet.CreateWriter())
            {
                XslCompiledTransform transform = new XslCompiledTransform();
                transform.Load(XmlReader.Create(new StringReader(xsl)));

                // No arguments are passed, so any stylesheet parameters keep their default values.
                XsltArgumentList arguments = null;
                transform.Transform(result.CreateReader(), arguments, writer);
            }

            // The writer was disposed at the end of the using block, which flushes all transformed
            // nodes into the returned document.
            return stylesheet;
        }

        /// <summary>
        /// Zips the files.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <returns></returns>
        public byte[] ZipFiles(Dictionary<string, byte[]> files)
        {
            using (var memor = new MemoryStream())
            {
                using (var archive = new ZipArchive(memor, ZipArchiveMode.Update))
                {
                    foreach (var pair in files)
                    {
                        // Dictionary keys become entry names, so each name appears in the archive
                        // once.
                        var zipEntry = archive.CreateEntry(pair.Key);

                        using (BinaryWriter writer = new BinaryWriter(zipEntry.Open()))
                        {
                            writer.Write(pair.Value);
                        }
                    }
                }

                // Read only after the archive is disposed, because the zip central directory is
                // written on disposal; MemoryStream.ToArray still works after the archive has
                // closed the stream.
                return memor.ToArray();
            }
        }
    }
}
