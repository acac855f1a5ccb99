namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Folder object of a regional (m1) backbone; it adds nothing to the common region folder.
    /// </summary>
    public class FolderObject : VELTATIA.TRS.Common.Region.Core.Base.Logic.FolderObject
    {
        public FolderObject()
        {
        }
    }
}
