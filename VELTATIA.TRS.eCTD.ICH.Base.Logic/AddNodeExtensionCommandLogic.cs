using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// This class defines the base class for addition of node extensions.
    /// </summary>
    public class AddNodeExtensionCommandLogic : VELTATIA.TRS.eCTD.Core.Base.AddNodeExtensionCommandLogic
    {
        /// <summary>
        /// This function checks the ectd enable / disable
        /// this function will be overrite in individual regions.
        /// </summary>
        public override bool ExtensionMetaData(ISubmission submission)
        {
            // Extension metadata is disabled by default; regional subclasses override this.
            return false;
        }
    }
}
