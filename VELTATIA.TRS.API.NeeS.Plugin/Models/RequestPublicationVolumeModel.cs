/*
 * Wraps data of any type with a user-created flag and the caller's current ViewMode.
 */
using VELTATIA.TRS.Pub.Framework.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class RequestPublicationVolumeModel<T>
    {
        public T Data { get; set; }
        public bool IsUserCreated { get; set; }
        public ViewMode CurrentView { get; set; }
    }
}
