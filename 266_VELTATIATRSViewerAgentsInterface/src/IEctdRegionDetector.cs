using System.Xml.Linq;
using System.Xml.XPath;
using System;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;

namespace VELTATIA.TRS.Viewer.Agents.Interface
{
    public interface IEctdRegionDetector
    {
        string GetRegionalFilePath(string indexFilePath);
        string GetRegionName();
    }
}
