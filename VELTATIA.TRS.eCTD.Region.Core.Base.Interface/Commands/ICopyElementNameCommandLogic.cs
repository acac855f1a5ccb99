/*
 * Returns the element name of a selected folder object as a string.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands
{
    public interface ICopyElementNameCommandLogic
    {
        string GetSelectedElementName(IFolderObject node);
    }
}
