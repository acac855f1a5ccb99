/*
 * ELNEREN folder object reusing the common implementation unchanged.
 */
namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class FolderObject : VELTATIA.TRS.Common.ELNEREN.Base.Logic.FolderObject
    {
        public FolderObject()
            : base()
        {
        }
    }
}
