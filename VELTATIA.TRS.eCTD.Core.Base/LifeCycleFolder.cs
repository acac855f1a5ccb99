/*
 * Declares an abstract eCTD folder type that adds nothing to the shared LifeCycleFolder base and
 * passes both constructors straight through.
 */
namespace VELTATIA.TRS.eCTD.Core.Base
{
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Utility.Helper;

    public abstract class LifeCycleFolder : VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder
    {
        public LifeCycleFolder()
            : base()
        {
        }

        public LifeCycleFolder(IFolderObject folder)
            : base(folder)
        {
        }
    }
}
