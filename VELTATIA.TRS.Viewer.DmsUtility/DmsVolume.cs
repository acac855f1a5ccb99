/*
 * Names a DMS volume and the root folder path that its documents' full paths start with.
 */
namespace VELTATIA.TRS.Viewer.DmsUtility
{
    public class DmsVolume
    {
        public string Name { get; set; }
        public string RootFolderPath { get; set; }
    }
}
