/*
 * Ways a user connects; each member is marked EnumMember so data contracts carry it, and Null (0)
 * is the default value.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// User connection type
    /// </summary>
    [DataContract]
    public enum ConnectedUserType
    {
        [EnumMember]
        Null = 0,
        [EnumMember]
        WindowsUser = 1,
        [EnumMember]
        ServiceAccount = 2
    }
}
