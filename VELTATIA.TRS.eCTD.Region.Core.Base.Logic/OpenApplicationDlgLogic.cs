using VELTATIA.TRS.Common.Core.Interface;
using System.Data;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Base class for the region-specific logic of the open-application dialog.
    /// </summary>
    public abstract class OpenApplicationDlgLogic
    {
        /// <summary>
        /// Checks if text exists in field
        /// </summary>
        /// <param name="indexCompare"></param>
        /// <param name="dsAppMeta"></param>
        /// <returns></returns>
        public abstract string TextExistsInField(
            int indexCompare, 
            DataSet dsAppMeta);
    }
}
