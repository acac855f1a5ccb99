/*
 * Plain record for one group. IsDeleted and Status are ints, not bools, and their values are not
 * defined here.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public class Group
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public bool IsSystem { get; set; }

        public int Status { get; set; }

        public string Description { get; set; }

        public int IsDeleted { get; set; }

        public int UserGroupType { get; set; }
    }
}
