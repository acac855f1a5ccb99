/*
 * Abstract region-level life-cycle folder with no behaviour of its own; both constructors pass
 * straight through to the eCTD core base class.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class LifeCycleFolder : VELTATIA.TRS.eCTD.Core.Base.LifeCycleFolder 
    {
        public LifeCycleFolder()
        {
            
        }

        public LifeCycleFolder( IFolderObject folder ) : base(folder)
        {
            
        }
    }
}
