
/*
 * Re-declares the eCTD core Xml IFolder here, adding no members.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Xml
{
    public interface IFolder : VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder
    {

    }
}
