/*
 * Document view for ELNEREN that passes XmlDocType.Regional to GetXmlDocument for every XML leaf,
 * together with the session folder, and returns the target through sTarget.
 */
using log4net;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class DocViewDocument : global::VELTATIA.TRS.eCTD.Framework.Logic.DocViewDocument
    {
        public override void ProcessForXmlLeaves(ILeafObject leaf, string sessionFolder, ref string sTarget)
        {
            this.GetXmlDocument(leaf, VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType.Regional, sessionFolder, ref sTarget);
        }
    }
}
