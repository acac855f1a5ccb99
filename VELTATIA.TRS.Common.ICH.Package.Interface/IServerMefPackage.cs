using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;

namespace VELTATIA.TRS.Common.ICH.Package.Interface
{
    public interface IServerMefPackage : VELTATIA.TRS.Common.Package.Interface.IServerMefPackage
    {
        IXmlServices XmlServices { get; set; }
        VELTATIA.TRS.eCTD.ICH.Base.Interface.IServerIchDtd EctdIchDtd { get; set; }
        IIndication Indication { get; set; }
        IEctdTemplate EctdTemplate { get; set; }
        ILeafObject LeafObject { get; set; }
    }
}
