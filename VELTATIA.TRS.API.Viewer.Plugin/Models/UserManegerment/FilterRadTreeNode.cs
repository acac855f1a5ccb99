/*
 * Filter sent when asking for tree nodes for a user by dossier name, type and privilege text, with
 * a page number.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public class FilterRadTreeNode
    {
        public long UserKey { get; set; }

        public bool IsCombinedPrivileges { get; set; }

        public string DossierName { get; set; }

        public string DossierTypeName { get; set; }

        public string DossierPrivilege { get; set; }

        public int Page { get; set; }
    }
}
