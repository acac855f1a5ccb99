/*
 * Region-level leaf element that adds nothing of its own: it wraps an IXmlElement through the eCTD
 * core base LeafElement and exposes it as the region's ILeafElement.
 */
#region U s i n g

using VELTATIA.TRS.eCTD.Core.Interface.Xml;

using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
#endregion U s i n g

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Xml
{
    /// <summary>
    /// A single file.
    /// </summary>
    public class LeafElement : eCTD.Core.Base.Xml.LeafElement, Interface.Xml.ILeafElement
    {
        #region C o n s t r u c t o r

        public LeafElement(IXmlElement element) : base(element)
        {
        }
        #endregion C o n s t r u c t o r
    }
}
