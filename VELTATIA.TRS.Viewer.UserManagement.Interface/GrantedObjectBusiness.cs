/*
 * Answers access questions from a list of ACL grants (ObjectAccess), which callers load once with
 * GetUserGrantedAccess and pass into the other methods, so one load serves many checks. Grants
 * filters that list by object type and key and, unless combined, by user. Decide turns the
 * filtered grants into true, false or null, and callers chain the null results to the parent level
 * with ??. GetModulePrivilege reads a submission's module grants as a bit mask, and the write
 * methods pass straight through to IAclEntryDBAccess.
 */
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;

namespace VELTATIA.TRS.Viewer.UserManagement.Logic
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    /// <summary>
    /// Access checks on the grants (ACL entries) of a user and, when combined, of the user's
    /// groups. A grant of Read or more allows, a grant of None denies, and Inherit (or no grant at
    /// all) hands the decision to the level above: submission, then dossier, then repository. With
    /// nothing granted at any level, access is denied. Of several grants on one object, a denial
    /// wins.
    /// </summary>
    public class GrantedObjectBusiness : IGrantedObjectBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// All reads and writes of grants go through this; the class holds no other instance state.
        /// </summary>
        private readonly IAclEntryDBAccess _aclEntryDBAccess;

        /// <summary>Module grants hold one bit a module: M1 = 1, M2 = 2, M3 = 4, M4 = 8, M5 = 16.</summary>
        private const long M1 = 1, M2 = 2, M3 = 4, M4 = 8, M5 = 16;

        public GrantedObjectBusiness(IAclEntryDBAccess aclEntryDBAccess)
        {
            _aclEntryDBAccess = aclEntryDBAccess;
        }

        public List<ObjectAccess> GetUserGrantedAccess(long userKey, long productKey, bool isCombined = false)
        {
            // productKey is not used; null asks for grants of every object type. A null result
            // becomes an empty list, so callers can filter without null checks.
            return _aclEntryDBAccess.GetAclEntries(userKey, null, isCombined) ?? new List<ObjectAccess>();
        }

        public bool HasAccessRight(List<ObjectAccess> accesses, long userKey, Dossier dossier, ObjectType objectType, bool isCombined = false)
        {
            if (dossier == null)
            {
                return false;
            }
            // A repository check looks only at the repository's own grants; a dossier without a
            // repository checks key 0.
            if (objectType == ObjectType.Repository)
            {
                // == true turns null (nothing decided) into a denial.
                return Decide(accesses, userKey, ObjectType.Repository, dossier.Repository?.Key ?? 0, isCombined) == true;
            }
            // Any other object type is decided at the dossier, falling back to its repository.
            return DossierDecision(accesses, userKey, dossier, isCombined) == true;
        }

        public bool HasAccessRight(List<ObjectAccess> accesses, long userKey, Dossier dossier, Submission submission, bool isCombined = false)
        {
            if (submission == null)
            {
                return false;
            }
            // A deciding submission grant wins; only when it inherits or is absent do the dossier
            // and then the repository decide. Example: submission grant Inherit and dossier grant
            // None give null, then false, so access is refused.
            return (Decide(accesses, userKey, ObjectType.Submission, submission.SubmissionKey, isCombined)
                    ?? DossierDecision(accesses, userKey, dossier, isCombined)) == true;
        }

        public bool HasAccessRight(long userKey, ObjectType objectType, long objectKey, bool isCombined = false)
        {
            // Loads the grants afresh on every call and checks only the object itself, with no
            // fallback to a parent level.
            var accesses = GetUserGrantedAccess(userKey, (long)ObjectType.All, isCombined);
            return Decide(accesses, userKey, objectType, objectKey, isCombined) == true;
        }

        public List<ObjectAccess> FindUserGrantedAccess(List<ObjectAccess> accesses, ObjectType objectType, long objectKey, long userKey, bool isCombined, long productKey)
        {
            // A productKey of 0 keeps grants of every product.
            return Grants(accesses, userKey, objectType, objectKey, isCombined).Where(a => productKey == 0 || a.ProductKey == productKey).ToList();
        }

        public List<ObjectAccess> FindUserGrantedAccessForDossier(List<ObjectAccess> accesses, Dossier dossier, ObjectType objectType, long userKey, bool isCombined)
        {
            if (dossier == null)
            {
                return new List<ObjectAccess>();
            }
            var own = Grants(accesses, userKey, objectType, dossier.DossierKey, isCombined);
            // Falls back to the repository only when every dossier grant is Inherit or there is
            // none; a deciding dossier grant, even None, is returned as it is.
            if (own.Any(a => a.Privilege != (long)Privilege.Inherit) || dossier.Repository == null)
            {
                return own;
            }
            return Grants(accesses, userKey, ObjectType.Repository, dossier.Repository.Key, isCombined);
        }

        public ObjectAccess GetUserAccess(long userKey, long objectKey, ObjectType objectType, long productId)
        {
            // Only the user's own grants of the given type count; the first match wins when
            // several exist, and null comes back when none does.
            return (_aclEntryDBAccess.GetAclEntries(userKey, (long)objectType, false) ?? new List<ObjectAccess>())
                .FirstOrDefault(a => a.UserKey == userKey && a.ObjectKey == objectKey && (productId == 0 || a.ProductKey == productId));
        }

        public long GetUserPrivilege(long userKey, ObjectType objectType, long objectKey, bool isCombined)
        {
            var accesses = _aclEntryDBAccess.GetAclEntries(userKey, (long)objectType, isCombined);
            // Inherit grants are dropped first, so an object with only Inherit grants yields 0 and
            // nothing is taken from a parent level.
            return LoadViewerAccessPrivileges(Grants(accesses, userKey, objectType, objectKey, isCombined).Where(a => a.Privilege != (long)Privilege.Inherit).ToList());
        }

        public bool RevokePrivileges(long aclEntryKey)
        {
            // Non-positive keys are refused without touching the database.
            return aclEntryKey > 0 && _aclEntryDBAccess.DeleteAclEntry(aclEntryKey) > 0;
        }

        public bool RevokeSubmissionPrivileges(Submission submission)
        {
            if (submission == null || submission.SubmissionKey <= 0)
            {
                return false;
            }
            // The module privilege type code is passed as the last argument; the number removed is
            // only logged.
            var removed = _aclEntryDBAccess.RevokeUserGrantAccess(submission.SubmissionKey, ObjectType.Submission, (int)ObjectType.ModulePrivilege);
            if (Log.IsDebugEnabled) Log.DebugFormat("{0} grant(s) of submission {1} revoked", removed, submission.SubmissionKey);
            // Returns true even when no grant was removed.
            return true;
        }

        /// <summary>The grants that decide for the submission: its own, or else the dossier's.</summary>
        public List<ObjectAccess> FindUserGrantedAccessForSubmission(List<ObjectAccess> accesses, Dossier dossier, long submissionKey, long userKey, bool isCombined)
        {
            var own = Grants(accesses, userKey, ObjectType.Submission, submissionKey, isCombined);
            if (own.Any(a => a.Privilege != (long)Privilege.Inherit))
            {
                return own;
            }
            // Unlike the dossier variant, there is no repository level here.
            return dossier == null ? new List<ObjectAccess>() : Grants(accesses, userKey, ObjectType.Dossier, dossier.DossierKey, isCombined);
        }

        /// <summary>
        /// The modules of the submission the user may open. Without a module grant every module is
        /// open; a module grant opens the modules whose bits it holds.
        /// </summary>
        public ModulePrivilege GetModulePrivilege(List<ObjectAccess> accesses, ObjectAccess submissionAccess, Dossier dossier, bool isCombined)
        {
            // A null submissionAccess gives user and object key 0, so only module grants on key 0
            // are considered.
            var userKey = submissionAccess?.UserKey ?? 0;
            // With isCombined, module grants of any user in the list count, not only those of
            // submissionAccess's user.
            var grants = Grants(accesses, userKey, ObjectType.ModulePrivilege, submissionAccess?.ObjectKey ?? 0, isCombined);
            // Without module grants the level comes from the list's dossier grants of every user,
            // whatever isCombined says; with module grants it is simply Read, since their
            // Privilege field holds module bits, not a level.
            var privilege = grants.Count == 0 ? (Privilege)LoadViewerAccessPrivileges(accesses?.Where(a => a.TypeCode == (long)ObjectType.Dossier && a.ObjectKey == dossier?.DossierKey).ToList())
                                              : Privilege.Read;
            if (grants.Count == 0)
            {
                return new ModulePrivilege { M1 = true, M2 = true, M3 = true, M4 = true, M5 = true, Privilege = privilege };
            }
            // ORs all module grants together. Example: grants 3 (M1|M2) and 16 (M5) give 19,
            // opening M1, M2 and M5 and closing M3 and M4.
            var mask = grants.Aggregate(0L, (m, g) => m | g.Privilege);
            return new ModulePrivilege
            {
                M1 = (mask & M1) != 0,
                M2 = (mask & M2) != 0,
                M3 = (mask & M3) != 0,
                M4 = (mask & M4) != 0,
                M5 = (mask & M5) != 0,
                Privilege = privilege
            };
        }

        /// <summary>The highest privilege of the grants when it is Read or more; otherwise 0.</summary>
        public long LoadViewerAccessPrivileges(List<ObjectAccess> accesses)
        {
            // A single None grant anywhere in the list gives 0, whatever the other grants hold.
            if (accesses == null || accesses.Count == 0 || accesses.Any(a => a.Privilege == (long)Privilege.None))
            {
                return 0;
            }
            var highest = accesses.Max(a => a.Privilege);
            // The largest single value is returned, not an OR of bits; a largest value below Read
            // gives 0.
            return highest >= (long)Privilege.Read ? highest : 0;
        }

        public bool SaveViewerAccessPrivilege(long objectKey, ObjectType objectType, long userKey, long privilegeFlag)
        {
            // Non-positive keys are refused; privilegeFlag is stored as given.
            if (objectKey <= 0 || userKey <= 0)
            {
                return false;
            }
            return _aclEntryDBAccess.SaveAclEntry(userKey, objectKey, (long)objectType, privilegeFlag);
        }

        private bool? DossierDecision(List<ObjectAccess> accesses, long userKey, Dossier dossier, bool isCombined)
        {
            if (dossier == null)
            {
                return null;
            }
            // The dossier decides first; only null (no deciding grant) moves on to the repository,
            // and a missing repository leaves null.
            return Decide(accesses, userKey, ObjectType.Dossier, dossier.DossierKey, isCombined)
                   ?? (dossier.Repository == null ? null : Decide(accesses, userKey, ObjectType.Repository, dossier.Repository.Key, isCombined));
        }

        /// <summary>True or false when a grant on the object decides; null when it inherits.</summary>
        private static bool? Decide(List<ObjectAccess> accesses, long userKey, ObjectType objectType, long objectKey, bool isCombined)
        {
            // Inherit grants are dropped, so they never decide.
            var grants = Grants(accesses, userKey, objectType, objectKey, isCombined).Where(a => a.Privilege != (long)Privilege.Inherit).ToList();
            if (grants.Count == 0)
            {
                return null;
            }
            // None denies even when another grant, for instance a group's under isCombined, would
            // allow.
            if (grants.Any(a => a.Privilege == (long)Privilege.None))
            {
                if (Log.IsDebugEnabled) Log.DebugFormat("User {0} is denied {1} {2}", userKey, objectType, objectKey);
                return false;
            }
            // Grants that are neither None nor at least Read give false, not null, so they stop
            // the fallback to the parent level.
            return grants.Any(a => a.Privilege >= (long)Privilege.Read);
        }

        private static List<ObjectAccess> Grants(List<ObjectAccess> accesses, long userKey, ObjectType objectType, long objectKey, bool isCombined)
        {
            // isCombined drops the user filter, so every grant on the object in the list counts,
            // whoever holds it.
            return (accesses ?? new List<ObjectAccess>())
                .Where(a => a.TypeCode == (long)objectType && a.ObjectKey == objectKey && (isCombined || a.UserKey == userKey))
                .ToList();
        }
    }
}
