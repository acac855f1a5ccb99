/*
 * Tree node expand modes, with ClientSide as the default zero value.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public enum TreeNodeExpandMode
    {
        ClientSide,
        ServerSide,
        ServerSideCallBack,
        WebService
    }
}
