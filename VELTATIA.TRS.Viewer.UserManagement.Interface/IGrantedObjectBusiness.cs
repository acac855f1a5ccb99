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
        /// The user's grants in the product (the viewer's: every grant it stores, of all object
        /// types; the callers pick by type and key); with isCombined the grants of the user's groups
        /// are included.
        /// </summary>
        List<ObjectAccess> GetUserGrantedAccess(long userKey, long productKey, bool isCombined = false);

        bool HasAccessRight(List<ObjectAccess> accesses, long userKey, Dossier dossier, ObjectType objectType, bool isCombined = false);

        bool HasAccessRight(List<ObjectAccess> accesses, long userKey, Dossier dossier, Submission submission, bool isCombined = false);

        bool HasAccessRight(long userKey, ObjectType objectType, long objectKey, bool isCombined = false);

        /// <summary>
        /// The grants among the accesses on the object of the type, of the user (and with isCombined
        /// of anyone listed, the user's groups); of the product unless productKey is 0.
        /// </summary>
        List<ObjectAccess> FindUserGrantedAccess(List<ObjectAccess> accesses, ObjectType objectType, long objectKey, long userKey, bool isCombined, long productKey);

        /// <summary>The grants that decide for the dossier: its own of the type, or else its repository's.</summary>
        List<ObjectAccess> FindUserGrantedAccessForDossier(List<ObjectAccess> accesses, Dossier dossier, ObjectType objectType, long userKey, bool isCombined);

        /// <summary>The user's own grant on the object (of the product unless productId is 0); null when there is none.</summary>
        ObjectAccess GetUserAccess(long userKey, long objectKey, ObjectType objectType, long productId);

        /// <summary>The privilege flags the user (with isCombined, and the user's groups) holds on the object; 0 for no access.</summary>
        long GetUserPrivilege(long userKey, ObjectType objectType, long objectKey, bool isCombined);

        /// <summary>Removes the grant; false when there was none.</summary>
        bool RevokePrivileges(long aclEntryKey);

        /// <summary>Removes every grant on the submission and its module grants.</summary>
        bool RevokeSubmissionPrivileges(Submission submission);

        List<ObjectAccess> FindUserGrantedAccessForSubmission(List<ObjectAccess> accesses, Dossier dossier, long submissionKey, long userKey, bool isCombined);

        ModulePrivilege GetModulePrivilege(List<ObjectAccess> accesses, ObjectAccess submissionAccess, Dossier dossier, bool isCombined);

        /// <summary>The privilege flags of the grants, combined; 0 means no access.</summary>
        long LoadViewerAccessPrivileges(List<ObjectAccess> accesses);

        /// <summary>The user's privilege flags on the object, replacing what the user had on it.</summary>
        bool SaveViewerAccessPrivilege(long objectKey, ObjectType objectType, long userKey, long privilegeFlag);
    }
}
