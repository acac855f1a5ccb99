/*
 * Regional folder type that adds nothing to the core XML folder beyond implementing the regional
 * folder interface.
 */
#region U s i n g

using VELTATIA.TRS.Common.Core.Logic;
using Unity;

#endregion U s i n g

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Xml
{
    public class Folder : eCTD.Core.Base.Xml.Folder, Interface.Xml.IFolder
    {
        #region C o n s t r u c t o r

        #endregion C o n s t r u c t o r
    }
}
