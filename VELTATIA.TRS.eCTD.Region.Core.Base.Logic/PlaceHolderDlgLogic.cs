using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Base class for the region-specific logic of the placeholder dialog.
    /// </summary>
    public abstract class PlaceHolderDlgLogic
    {
        /// <summary>
        /// Retrieves folder path based on provided node's template id
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="templateNodeId"></param>
        /// <returns></returns>
        public abstract string CombineFolderPath(
            string folderPath,
            string templateNodeId);
    }
}
