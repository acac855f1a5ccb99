/*
 * Maps an index file path to its regional file path and names the region.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using System;
using log4net;

namespace VELTATIA.TRS.Viewer.Agents.Interface
{
    public interface IEctdRegionDetector
    {
        string GetRegionalFilePath(string indexFilePath);
        string GetRegionName();
    }
}
