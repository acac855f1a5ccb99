/*
 * Subclasses the shared folder object for this region without adding behaviour; it declares only a
 * parameterless constructor.
 */
using VELTATIA.TRS.Common.Core.Interface;
using Unity.Resolution;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class FolderObject : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.FolderObject
    {
        #region Constructor 

        public FolderObject()
        {
        }

        #endregion

    }
}
