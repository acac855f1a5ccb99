/*
 * Models one parent-child link, each side a nullable key plus a type, with free-text Info and an
 * optional status.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class VelvovoObjecttree
    {
        public long ObjectKey { get; set; }
        public long? ParentKey { get; set; } // ParentKey
        public long? ParentType { get; set; } // ParentType
        public long? ChildKey { get; set; } // ChildKey
        public long? ChildType { get; set; } // ChildType
        public string Info { get; set; } // Info (length: 255)
        public int? ObjectStatus { get; set; } // ObjectStatus
    }
}
