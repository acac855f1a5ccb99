/*
 * Declares a disposable contract that builds XML text for one section of a DmsFile and reports
 * through isXmlContent whether the result is XML. The target defaults to empty. It also exposes a
 * DMS repository and an object generator.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IXMLNode : System.IDisposable
    {
        string BuildXml(DmsFile xmlFile, string section, out bool isXmlContent, string target = "");
        IDmsMetaRepository DmsRepo { get; }
        IObjectGenerator ObjectGeneratorInstance { get; }
    }
}
