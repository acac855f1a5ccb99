/*
 * Keeps the placeholder dialog's folder path exactly as given, ignoring the template node ID.
 */
namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    using VELTATIA.TRS.Common.Core.Interface;

    public class PlaceHolderDlgLogic : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.PlaceHolderDlgLogic
    {
        public override string CombineFolderPath(string folderPath, string templateNodeId)
        {
            return folderPath;
        }
    }
}
