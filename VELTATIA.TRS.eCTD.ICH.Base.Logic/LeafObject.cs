/*
 * Leaf object variant that changes only how a link to a leaf in another application is built: a
 * relative path up two folders into that application's submission index file.
 */
using System;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class LeafObject : VELTATIA.TRS.Common.ICH.Base.Logic.LeafObject
    {
        protected   override string GetLeafPathForNonPrimaryApplication(Common.Data.Interface.Enums.Modules module, string applicationNumber, string subName, string leafId)
        {
            // Lower-casing the number means application "ABC123", submission "0001" and leaf "x1"
            // give "../../abc123/0001/index.xml#x1". The module argument is not used.
            applicationNumber = applicationNumber.ToLower();
            return string.Format("../../{0}/{1}/index.xml#{2}", applicationNumber, subName, leafId);
        }
    }
}
