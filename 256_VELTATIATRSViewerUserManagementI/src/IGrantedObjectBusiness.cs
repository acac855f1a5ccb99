using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.Interface
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    /// <summary>Which dossiers, submissions and modules a user (and the user's groups) is granted.</summary>
    public interface IGrantedObjectBusiness
    {
        /// <summary>
        /// The grants of the user on objects of this type (ObjectType.All for every type); with
        /// isCombined the grants of the user's groups are included.
        /// </summary>
        List<ObjectAccess> GetUserGrantedAccess(long userKey, long objectType, bool isCombined = false);

        bool HasAccessRight(List<ObjectAccess> accesses, long userKey, Dossier dossier, ObjectType objectType, bool isCombined = false);

        bool HasAccessRight(List<ObjectAccess> accesses, long userKey, Dossier dossier, Submission submission, bool isCombined = false);

        bool HasAccessRight(long userKey, ObjectType objectType, long objectKey, bool isCombined = false);

        List<ObjectAccess> FindUserGrantedAccessForSubmission(List<ObjectAccess> accesses, Dossier dossier, long submissionKey, long userKey, bool isCombined);

        ModulePrivilege GetModulePrivilege(List<ObjectAccess> accesses, ObjectAccess submissionAccess, Dossier dossier, bool isCombined);

        /// <summary>The privilege flags of the grants, combined; 0 means no access.</summary>
        long LoadViewerAccessPrivileges(List<ObjectAccess> accesses);

        /// <summary>The user's privilege flags on the object, replacing what the user had on it.</summary>
        bool SaveViewerAccessPrivilege(long objectKey, ObjectType objectType, long userKey, long privilegeFlag);
    }
}
