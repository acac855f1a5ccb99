/*
 * Eight dialog outcomes and events; OK, the first member, is the default value.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public enum DialogMessage
    {
        OK,
        Cancel,
        Help,
        Next,
        Prev,
        Finish,
        Activated,
        Deactivated
    }
}
