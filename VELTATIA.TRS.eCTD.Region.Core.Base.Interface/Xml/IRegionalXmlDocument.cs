/*
 * Re-declares the eCTD core IRegionalXmlDocument in the region base Xml namespace without adding
 * members. Implementers therefore meet only the inherited contract.
 */
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Xml
{
    public interface IRegionalXmlDocument : VELTATIA.TRS.eCTD.Core.Interface.Xml.IRegionalXmlDocument
    {

    }
}
