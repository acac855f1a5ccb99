/*
 * Reads the region of an eCTD sequence from the index XML given at construction. It finds the
 * first module-1 leaf, takes its xlink:href, and derives either the regional file's full path or
 * the region name from that reference. Both public methods log any error and return an empty
 * string when the element is missing or an exception occurs.
 */
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Xml.Linq;
using System.Xml.XPath;


namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public class EctdRegionDetector : IEctdRegionDetector
    {
        private XDocument _indexXmlFile;
        private static ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        public EctdRegionDetector(XDocument indexXml)
        {
            _indexXmlFile = indexXml;
        }

        public string GetRegionalFilePath(string indexFilePath)
        {
            string regionalFilePath = string.Empty;

            try
            {

                // Only the first matching leaf is used.
                var m1NodeEle = _indexXmlFile.XPathSelectElement("//m1-administrative-information-and-prescribing-information/leaf");
                if (m1NodeEle != null)
                {
                    var m1PathAttribute = m1NodeEle.GetAttributeValueInXmlNode("xlink:href");
                    // The href is resolved against the directory that contains the index file,
                    // with trailing separators trimmed.
                    regionalFilePath = Path.Combine(Path.GetDirectoryName(indexFilePath).TrimEnd('\\', '/'), m1PathAttribute);
                }
                else
                {
                    _log.Warn("M1 element is not existing.");
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error in GetRegionalFilePath.", ex);
            }

            return regionalFilePath;
        }

        public string GetRegionName()
        {
            string regionName = string.Empty;

            try
            {
                var m1NodeEle = _indexXmlFile.XPathSelectElement("//m1-administrative-information-and-prescribing-information/leaf");
                if (m1NodeEle != null)
                {
                    var m1PathAttribute = m1NodeEle.GetAttributeValueInXmlNode("xlink:href");
                    // Example: the href "m1/eu/eu-regional.xml" has the directory "m1/eu", so the
                    // last folder "EU" becomes the region.
                    regionName = GetRegionFolderName(m1PathAttribute);

                    // The folder name has already been upper-cased, so "EU" matches here. An EU
                    // regional file whose name starts with lower-case "ba" is reported as region
                    // "BA".
                    if(regionName.ToLower() == "eu")
                    {
                        string fileName = Path.GetFileName(m1PathAttribute);
                        if (fileName.StartsWith("ba"))
                        {
                            regionName = "BA";
                        }
                    }    
                }
                else
                {
                    _log.Warn("M1 element is not existing.");
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error in GetRegionName.", ex);
            }

            return regionName;
        }

        private string GetRegionFolderName(string regionalIndex)
        {
            var result = string.Empty;

            if (!string.IsNullOrEmpty(regionalIndex))
            {
                // Empty segments are dropped. With no directory part, the result stays empty.
                var folders = Path.GetDirectoryName(regionalIndex).Split(Path.DirectorySeparatorChars, StringSplitOptions.RemoveEmptyEntries);

                if (folders.Length > 0)
                {
                    result = folders[folders.Length - 1].ToUpper();
                }
            }

            return result;
        }
    }
}
