/*
 * Re-declares the eCTD core Xml ILeafElement in this namespace, adding no members.
 */
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Xml
{
    public interface ILeafElement : VELTATIA.TRS.eCTD.Core.Interface.Xml.ILeafElement
    {

    }
}
