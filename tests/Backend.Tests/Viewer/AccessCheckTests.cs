/*
 * GrantedObjectBusiness is checked against an in-memory ACL store instead of a database. Each test
 * lists entries for the user (7) or the group (70), builds the business on that store, loads the
 * user's accesses and asks whether a dossier, submission or module is open. Together the tests
 * show the order of the checks. The nearest entry on submission, dossier or repository decides,
 * and Inherit or a missing entry defers to the level above. Group entries count only when combined
 * entries are asked for.
 */
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Logic;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// Dossier lists, searches and the outline tree show only what the user's grants (or the
    /// grants of the user's groups) allow.
    /// </summary>
    public class AccessCheckTests
    {
        /// <summary>
        /// The fake store treats Group's entries as the user's whenever combined entries are
        /// requested, and no real membership is looked up.
        /// </summary>
        private const long User = 7, Group = 70;

        private class Acl : IAclEntryDBAccess
        {
            public List<ObjectAccess> Entries { get; } = new List<ObjectAccess>();

            public List<ObjectAccess> GetAclEntries(long userKey, long? objectType, bool isCombined)
            {
                // A null objectType returns the user's entries of every type.
                return Entries.Where(e => (e.UserKey == userKey || (isCombined && e.UserKey == Group))
                                          && (objectType == null || e.TypeCode == objectType)).ToList();
            }

            public bool SaveAclEntry(long userKey, long objectKey, long objectType, long privilege)
            {
                // Any earlier entry of this user on the same object and type is dropped first, so
                // at most one remains.
                Entries.RemoveAll(e => e.UserKey == userKey && e.ObjectKey == objectKey && e.TypeCode == objectType);
                Entries.Add(new ObjectAccess { UserKey = userKey, ObjectKey = objectKey, TypeCode = objectType, Privilege = privilege });
                return true;
            }

            public int DeleteAclEntry(long aclEntryKey)
            {
                return Entries.RemoveAll(e => e.Key == aclEntryKey);
            }

            public int RevokeUserGrantAccess(long objectKey, ObjectType objectType, int permissionType)
            {
                // Removes the entries on the object whose type code matches either the object type
                // or the permission type.
                return Entries.RemoveAll(e => e.ObjectKey == objectKey && (e.TypeCode == (long)objectType || e.TypeCode == permissionType));
            }
        }

        private static ObjectAccess Grant(long user, ObjectType type, long key, Privilege privilege)
        {
            return new ObjectAccess { UserKey = user, TypeCode = (long)type, ObjectKey = key, Privilege = (long)privilege };
        }

        private static Dossier DossierInRepository(long dossierKey, int repositoryKey)
        {
            // Builds an eCTD dossier that carries only a dossier key and a repository key, so the
            // repository fallback can be tested by changing the repository alone.
            return new EctdApplication { DossierKey = dossierKey, Repository = new ArchiveRepository { Key = repositoryKey } };
        }

        [Fact]
        public void GrantedDossierIsShownAndUngrantedIsNot()
        {
            var acl = new Acl();
            acl.Entries.Add(Grant(User, ObjectType.Dossier, 1, Privilege.Read));
            var business = new GrantedObjectBusiness(acl);
            var accesses = business.GetUserGrantedAccess(User, (long)ObjectType.All, true);

            // Dossier 1 has a Read entry. Dossier 2 has none and its repository has no entry
            // either, so it is refused.
            Assert.True(business.HasAccessRight(accesses, User, DossierInRepository(1, 5), ObjectType.Dossier, true));
            Assert.False(business.HasAccessRight(accesses, User, DossierInRepository(2, 5), ObjectType.Dossier, true));
        }

        [Fact]
        public void DossierWithoutOwnGrantFollowsItsRepository()
        {
            var acl = new Acl();
            acl.Entries.Add(Grant(User, ObjectType.Repository, 5, Privilege.Read));
            acl.Entries.Add(Grant(User, ObjectType.Dossier, 2, Privilege.Inherit));
            var business = new GrantedObjectBusiness(acl);
            var accesses = business.GetUserGrantedAccess(User, (long)ObjectType.All, true);

            // Dossier 1 has no entry and dossier 2 has Inherit, so both take Read from repository
            // 5. Dossier 3 lies in repository 6, which has no entry.
            Assert.True(business.HasAccessRight(accesses, User, DossierInRepository(1, 5), ObjectType.Dossier, true));
            Assert.True(business.HasAccessRight(accesses, User, DossierInRepository(2, 5), ObjectType.Dossier, true));
            Assert.False(business.HasAccessRight(accesses, User, DossierInRepository(3, 6), ObjectType.Dossier, true));
        }

        [Fact]
        public void DenialOnTheDossierWinsOverTheRepositoryAndOverAGroupGrant()
        {
            var acl = new Acl();
            acl.Entries.Add(Grant(User, ObjectType.Repository, 5, Privilege.Modify));
            acl.Entries.Add(Grant(User, ObjectType.Dossier, 1, Privilege.None));
            acl.Entries.Add(Grant(Group, ObjectType.Dossier, 1, Privilege.Read));
            var business = new GrantedObjectBusiness(acl);
            var accesses = business.GetUserGrantedAccess(User, (long)ObjectType.All, true);

            // The user's own None on dossier 1 decides, even though the repository gives Modify
            // and the group gives Read on the same dossier.
            Assert.False(business.HasAccessRight(accesses, User, DossierInRepository(1, 5), ObjectType.Dossier, true));
        }

        [Fact]
        public void GroupGrantCountsOnlyWhenCombined()
        {
            var acl = new Acl();
            acl.Entries.Add(Grant(Group, ObjectType.Dossier, 1, Privilege.Read));
            var business = new GrantedObjectBusiness(acl);

            // This overload reads the entries itself, so only the combined flag brings in the
            // group's Read.
            Assert.True(business.HasAccessRight(User, ObjectType.Dossier, 1, true));
            Assert.False(business.HasAccessRight(User, ObjectType.Dossier, 1, false));
        }

        [Fact]
        public void SubmissionGrantOverridesTheDossierAndDecidesSearchHits()
        {
            var acl = new Acl();
            acl.Entries.Add(Grant(User, ObjectType.Dossier, 1, Privilege.Read));
            acl.Entries.Add(Grant(User, ObjectType.Submission, 11, Privilege.None));
            var business = new GrantedObjectBusiness(acl);
            var accesses = business.GetUserGrantedAccess(User, (long)ObjectType.All, true);
            var dossier = DossierInRepository(1, 5);

            // None on submission 11 hides it even though its dossier grants Read. Submission 12
            // has no entry and falls back to the dossier.
            Assert.False(business.HasAccessRight(accesses, User, dossier, new Submission { SubmissionKey = 11 }, true));
            Assert.True(business.HasAccessRight(accesses, User, dossier, new Submission { SubmissionKey = 12 }, true));
            // The same outcome as a number: the denied submission loads as 0, and the dossier's
            // Read gives a value above 0.
            Assert.Equal(0, business.LoadViewerAccessPrivileges(business.FindUserGrantedAccessForSubmission(accesses, dossier, 11, User, true)));
            Assert.True(business.LoadViewerAccessPrivileges(business.FindUserGrantedAccessForSubmission(accesses, dossier, 12, User, true)) > 0);
        }

        [Fact]
        public void ModuleGrantOpensOnlyItsModules()
        {
            var acl = new Acl();
            // The entry's value is 1 | 4 = 5, which is expected to open modules 1 and 3 and keep 2
            // and 4 closed.
            acl.Entries.Add(Grant(User, ObjectType.ModulePrivilege, 11, (Privilege)(1 | 4)));
            var business = new GrantedObjectBusiness(acl);
            var accesses = business.GetUserGrantedAccess(User, (long)ObjectType.All, true);
            var submissionAccess = new ObjectAccess { UserKey = User, ObjectKey = 11, TypeCode = (long)ObjectType.ModulePrivilege };

            var modules = business.GetModulePrivilege(accesses, submissionAccess, DossierInRepository(1, 5), true);

            Assert.True(modules.M1);
            Assert.False(modules.M2);
            Assert.True(modules.M3);
            Assert.False(modules.M4);
        }

        [Fact]
        public void SavedPrivilegeReplacesTheUsersEarlierGrantOnTheObject()
        {
            var acl = new Acl();
            acl.Entries.Add(Grant(User, ObjectType.Dossier, 3, Privilege.None));
            var business = new GrantedObjectBusiness(acl);

            // The earlier None entry on dossier 3 is replaced rather than joined, so one entry
            // remains and it grants Read.
            Assert.True(business.SaveViewerAccessPrivilege(3, ObjectType.Dossier, User, (long)ViewerAccessPrivilege.Read));
            var accesses = business.GetUserGrantedAccess(User, (long)ObjectType.All, true);

            Assert.Single(accesses);
            Assert.True(business.HasAccessRight(accesses, User, DossierInRepository(3, 5), ObjectType.Dossier, true));
            // Object key 0 is refused, and the save returns false.
            Assert.False(business.SaveViewerAccessPrivilege(0, ObjectType.Dossier, User, (long)ViewerAccessPrivilege.Read));
        }

        #region What the callers pass as the second argument of GetUserGrantedAccess
        [Fact]
        public void DossierManagersCheckWithTheViewerProductKeyPassesAGrantedDossierAndRefusesAnother()
        {
            var acl = new Acl();
            acl.Entries.Add(Grant(User, ObjectType.Dossier, 1, Privilege.Read));
            var business = new GrantedObjectBusiness(acl);
            // The second argument is the value the dossier managers pass, which the test name
            // calls the viewer product key. With it, dossier 1 is granted and dossier 2 is not.
            var accesses = business.GetUserGrantedAccess(User, 6L, true);

            Assert.True(business.HasAccessRight(accesses, User, DossierInRepository(1, 5), ObjectType.Submission));
            Assert.False(business.HasAccessRight(accesses, User, DossierInRepository(2, 5), ObjectType.Submission));
        }

        [Fact]
        public void GrantsReadUnderAnObjectTypeStillHoldTheOtherLevelsTheCheckFallsBackTo()
        {
            var acl = new Acl();
            acl.Entries.Add(Grant(User, ObjectType.Submission, 11, Privilege.Read));
            acl.Entries.Add(Grant(User, ObjectType.Repository, 5, Privilege.Read));
            var business = new GrantedObjectBusiness(acl);

            // Passing an object type here still yields the submission and repository entries: the
            // Read on submission 11 is found for a dossier in repository 6.
            var forDossiers = business.GetUserGrantedAccess(User, (long)ObjectType.DossierKey, true);
            Assert.True(business.HasAccessRight(forDossiers, User, DossierInRepository(1, 6), new Submission { SubmissionKey = 11 }, true));
            // Without the combined flag, the document check falls back from the dossier to its
            // repository. Repository 5 has Read, and repository 6 has nothing.
            var forDocuments = business.GetUserGrantedAccess(User, (long)ObjectType.DossierRepository);
            Assert.True(business.HasAccessRight(forDocuments, User, DossierInRepository(2, 5), ObjectType.NonEctdDossier));
            Assert.False(business.HasAccessRight(forDocuments, User, DossierInRepository(2, 6), ObjectType.NonEctdDossier));
        }
        #endregion
    }
}
