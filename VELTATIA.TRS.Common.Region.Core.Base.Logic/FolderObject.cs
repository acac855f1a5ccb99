using System.Collections;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class FolderObject : Common.Core.Logic.FolderObject
    {
        protected IElneren Elneren { get; set; }
        /// <summary>
        /// Resolves the ELNEREN for the leaf and returns every leaf under that ELNEREN's root folder.
        /// </summary>
        public override ArrayList GetLeafNodesOfElnerenFromRootFolder(ILeafObject leaf)
        {
            IElneren elneren = Elneren.GetElneren(leaf);

            return elneren.NodeGroup.RootFolder.GetLeafNodes();
        }
    }
}
