/*
 * Holds a parent node name and its child node names as plain settable data, with no logic of its
 * own.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class EnvironRiskSection : IEnvironRiskSection
    {

        public string ParentNodeName { get; set; }

        public string[] ChildNodeName { get; set; }

    }
}
