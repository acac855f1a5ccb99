/*
 * Stores raw bitmap bytes together with optional object, object type, user, privilege and product
 * keys, none of which are checked here.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class VelvovoAclBitmap
    {
        public long AclBitmapKey { get; set; }
        public long? ObjectKey { get; set; }
        public int? ObjectType { get; set; }
        public long? UserKey { get; set; }
        public long? Privilege { get; set; }
        public int? ProductKey { get; set; }
        public byte[] BitmapData { get; set; }
    }
}
