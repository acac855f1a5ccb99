/*
 * Builds the core objects by hand, such as node groups with metadata, folders with leaves, and
 * access-entry DataSets with the columns the privilege methods read. For tests that use the
 * database, it resolves them from DbTestSettings.ServiceContainer instead. Those database tests
 * pick random keys in high ranges or unique names, and remove the rows they add in finally blocks.
 * Privilege tests compare flags of AccessPrivileges read back through IPrivileges.GetPrivilege.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Backend.Tests.Db;
using Xunit;
using ObjectType = VELTATIA.TRS.DB.Interface.Tables.ObjectType;

namespace Backend.Tests.Logic
{
    /// <summary>
    /// Rules the base classes of Common.Core.Logic hold for the eCTD jobs: rights on applications, values a
    /// folder takes from its node groups, leaf paths, metadata inherited by a new sequence, and the
    /// descriptive metadata of a region's metadata file.
    /// </summary>
    public class CoreBaseClassTests
    {
        /// <summary>A sequence whose regional group the test sets, as loading it from the database would.</summary>
        public class SequenceWithRegionalGroup : Submission
        {
            public void SetRegionalNodeGroup(INodeGroup group)
            {
                RegionalNodeGroup = group;
            }
        }

        /// <summary>
        /// Makes a node group under parent whose Properties hold one MetaData per pair, numbered 1,
        /// 2, 3 in the order given and tied to the new group through SetProperties; with no pairs
        /// the collection is empty.
        /// </summary>
        private static NodeGroup GroupWith(INodeGroup parent, params (string Name, string Value)[] metadata)
        {
            var group = new NodeGroup { ParentGroup = parent };
            var properties = new MetaDataCollection();
            long order = 1;
            foreach (var (name, value) in metadata)
            {
                var md = new MetaData();
                md.SetProperties(group, name, value, order++);
                properties.Add(md);
            }
            group.Properties = properties;
            return group;
        }

        /// <summary>
        /// Puts a new leaf, with ICH naming checks switched on, into a folder whose node group
        /// belongs to submission and whose LeafPath is folderPath.
        /// </summary>
        private static LeafObject LeafIn(ISubmission submission, string folderPath)
        {
            var folder = new FolderObject { NodeGroup = new NodeGroup { OwnerSubmission = submission }, LeafPath = folderPath };
            var leaf = new LeafObject { EnableIchNamingCheck = true };
            folder.InsertLeaf(leaf);
            return leaf;
        }

        /// <summary>
        /// Builds a one-table DataSet with columns objecttype, objectkey, userkey and privilege,
        /// one row per tuple, with the enum values stored as numbers.
        /// </summary>
        private static DataSet AccessEntries(params (ObjectType Type, long ObjectKey, long UserKey, AccessPrivileges Privilege)[] entries)
        {
            var table = new DataTable();
            table.Columns.Add("objecttype", typeof(int));
            table.Columns.Add("objectkey", typeof(long));
            table.Columns.Add("userkey", typeof(long));
            table.Columns.Add("privilege", typeof(long));
            foreach (var entry in entries)
                table.Rows.Add((int)entry.Type, entry.ObjectKey, entry.UserKey, (long)entry.Privilege);
            var ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        /// <summary>
        /// User 7 has Read on region 5 and Read|Update on application 1. For application 1 the
        /// application's own entry applies, so Update is granted. Application 2 has no own entry,
        /// so the region's Read applies without Update. With no region, or for user 8 who has no
        /// entry, the result is null.
        /// </summary>
        [Fact]
        public void ApplicationRights_TheApplicationsOwnWinOverItsRegionsAndNoneRefuses()
        {
            var app = new EctdApplication();
            var eu = new VELTATIA.TRS.Common.Region.Core.Base.Logic.RegionalObject(5, "EU", "Europe");
            DataSet entries = AccessEntries(
                (ObjectType.Region, 5, 7, AccessPrivileges.Read),
                (ObjectType.Application, 1, 7, AccessPrivileges.Read | AccessPrivileges.Update));

            IPrivileges own = app.GetApplicationUserPrivilege(eu, entries, 1, 7);
            Assert.True(own.GetPrivilege(AccessPrivileges.Update));

            IPrivileges fromRegion = app.GetApplicationUserPrivilege(eu, entries, 2, 7);
            Assert.True(fromRegion.GetPrivilege(AccessPrivileges.Read));
            Assert.False(fromRegion.GetPrivilege(AccessPrivileges.Update));

            Assert.Null(app.GetApplicationUserPrivilege(null, entries, 2, 7));
            Assert.Null(app.GetApplicationUserPrivilege(eu, entries, 1, 8));
        }

        /// <summary>
        /// User and application get random keys in the 880000 and 770000 ranges. Read is refused
        /// without an entry, granted without Update once an application entry with Read alone is
        /// added, and refused again after that entry is deleted.
        /// </summary>
        [Fact]
        public void ApplicationRights_AreReadFromTheAccessEntriesInTheDatabase_AndRefusedWithoutOne()
        {
            IUnityContainer container = DbTestSettings.ServiceContainer();
            IDBAclEntryRepository entries = container.Resolve<IDBAclEntryRepository>();
            var random = new Random();
            var user = container.Resolve<VELTATIA.TRS.Common.Security.Base.TrsUser>();
            user.ID = 880000 + random.Next(100000);
            var app = container.Resolve<EctdApplication>();
            app.ID = 770000 + random.Next(100000);

            Assert.False(app.GetPrivileges(user).GetPrivilege(AccessPrivileges.Read));

            entries.AddNew(new VELTATIA.TRS.Common.Data.Domain.VelvovoAclentry
            {
                ProductKey = 1, ObjectType = (int)ObjectType.Application, ObjectKey = app.ID, UserKey = user.ID, Privilege = (long)AccessPrivileges.Read
            });
            try
            {
                IPrivileges granted = app.GetPrivileges(user);
                Assert.True(granted.GetPrivilege(AccessPrivileges.Read));
                Assert.False(granted.GetPrivilege(AccessPrivileges.Update));
            }
            finally
            {
                // The entry is matched for deletion by object type, object key and user key, and
                // is removed even when an assertion above fails.
                entries.DeleteDbObject(new VELTATIA.TRS.Common.Data.Domain.VelvovoAclentry { ObjectType = (int)ObjectType.Application, ObjectKey = app.ID, UserKey = user.ID });
            }
            Assert.False(app.GetPrivileges(user).GetPrivilege(AccessPrivileges.Read));
        }

        [Fact]
        public void GrantedApplications_ListOnlyTheApplicationsAUserHasRightsOn_WithThoseRights()
        {
            IUnityContainer container = DbTestSettings.ServiceContainer();
            IDBAclEntryRepository entries = container.Resolve<IDBAclEntryRepository>();
            var user = container.Resolve<VELTATIA.TRS.Common.Security.Base.TrsUser>();
            user.ID = 880000 + new Random().Next(100000);
            var app = container.Resolve<EctdApplication>();
            app.Name = "core078-" + Guid.NewGuid().ToString("N");
            app.DataModel.IsDeleted = 0;
            // The application is inserted so its ID can be the object key of the entry, and it is
            // deleted again in the finally block.
            app.InsertDb();
            try
            {
                // Finds this application's row by applicationkey and hands back its priv column, 0
                // when the application is not listed.
                bool Listed(DataSet ds, out long privileges)
                {
                    DataRow row = ds.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt64(r["applicationkey"]) == app.ID);
                    privileges = row == null ? 0 : Convert.ToInt64(row["priv"]);
                    return row != null;
                }
                long granted;

                // Before any entry exists, the application is left out of the granted list.
                Assert.False(Listed(app.GetGrantedApplicationDataSet(user, true, true), out granted));

                entries.AddNew(new VELTATIA.TRS.Common.Data.Domain.VelvovoAclentry
                {
                    ProductKey = 1, ObjectType = (int)ObjectType.Application, ObjectKey = app.ID, UserKey = user.ID, Privilege = (long)(AccessPrivileges.Read | AccessPrivileges.Update)
                });
                Assert.True(Listed(app.GetGrantedApplicationDataSet(user, true, true), out granted));
                // The listed rights are the stored bit mask, Read|Update.
                Assert.Equal((long)(AccessPrivileges.Read | AccessPrivileges.Update), granted);
            }
            finally
            {
                entries.DeleteDbObject(new VELTATIA.TRS.Common.Data.Domain.VelvovoAclentry { ObjectType = (int)ObjectType.Application, ObjectKey = app.ID, UserKey = user.ID });
                app.DeleteDb();
            }
        }

        /// <summary>
        /// An entry of type User whose object key equals the user key, with privilege Disabled,
        /// marks user 7 as refused everything, and IsNonePrivilege returns those privileges. User
        /// 8's only entry is Read on an application, so the result for user 8 is null.
        /// </summary>
        [Fact]
        public void UserRefusedEverything_IsFoundByTheEntryOnTheUserItself()
        {
            var app = new EctdApplication();
            DataSet entries = AccessEntries(
                (ObjectType.User, 7, 7, AccessPrivileges.Disabled),
                (ObjectType.Application, 1, 8, AccessPrivileges.Read));

            Assert.Equal((long)AccessPrivileges.Disabled, app.IsNonePrivilege(entries, 7).GetPrivilegeFlag(typeof(AccessPrivileges)));
            Assert.Null(app.IsNonePrivilege(entries, 8));
        }

        /// <summary>
        /// A GetLoginService that returns null means there is no logged-on user, and HasPrivilege
        /// then answers false even for Read.
        /// </summary>
        [Fact]
        public void SequenceRights_AreRefusedWithoutALoggedOnUser()
        {
            var submission = new Submission { GetLoginService = () => null };

            Assert.False(submission.HasPrivilege(1, 2, AccessPrivileges.Read));
        }

        /// <summary>
        /// The folder's own group holds only Manufacturer, so dosage form, strength and substance
        /// come from the parent group. DosageFormEquals matches 'tablet' and ' 10 mg' despite the
        /// letter case and the leading blank, fails on another strength, and fails when the
        /// strength is left out. GetMetadataFolderName replaces ${Substance} with 'aspirin' and
        /// drops the rest of the text; a pattern without a placeholder gives an empty string.
        /// </summary>
        [Fact]
        public void Folder_ReadsDosageAndFolderNameFromItsGroupAndTheGroupsAbove()
        {
            NodeGroup product = GroupWith(null, ("Dosage Form", "Tablet"), ("Dosage Strength", "10 mg"), ("Substance", "aspirin"));
            NodeGroup manufacturer = GroupWith(product, ("Manufacturer", "ACME"));
            var folder = new FolderObject { NodeGroup = manufacturer };

            Assert.True(folder.DosageFormEquals("tablet", " 10 mg"));
            Assert.False(folder.DosageFormEquals("Tablet", "20 mg"));
            Assert.False(folder.DosageFormEquals("Tablet"));
            Assert.Equal("aspirin", folder.GetMetadataFolderName("${Substance} (drug substance)"));
            Assert.Equal(string.Empty, folder.GetMetadataFolderName("Quality"));
        }

        /// <summary>
        /// RetsetProperties reads the template node's attributes: show='false' hides the folder,
        /// leafnode='1' allows leaves, nodeextension='true' allows node extensions, and
        /// keep-old-file-name='true' turns on KeepOldFileName. CanHaveLabel, set beforehand and
        /// named by no attribute, stays true.
        /// </summary>
        [Fact]
        public void FolderProperties_ComeFromTheTemplateNode()
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<m1-eu templatenodeid='eu-m1' title='Regional' show='false' leafnode='1' nodeextension='true' keep-old-file-name='true'/>");
            var folder = new FolderObject { Visible = true, CanHaveLabel = true };

            folder.RetsetProperties(doc.DocumentElement);

            Assert.False(folder.Visible);
            Assert.True(folder.CanHaveLeaf);
            Assert.True(folder.CanHaveNodeExtension);
            Assert.True(folder.CanHaveLabel);
            Assert.True(folder.KeepOldFileName());
            Assert.False(folder.ShowNameInFolder());
        }

        /// <summary>
        /// PrepareHref turns 'Quality Overall Summary.pdf' into a lower-case, hyphenated name under
        /// the folder's LeafPath. Seen from a leaf of sequence 2, the href is prefixed with
        /// '../0000/', the four-digit folder of sequence 0 that holds it. From another leaf of the
        /// same sequence it is unchanged.
        /// </summary>
        [Fact]
        public void LeafPath_ComesFromItsFolderAndReferencesFromOtherSequencesGoUpToTheirs()
        {
            var first = new Submission { ID = 10, SequenceNumber = 0 };
            var third = new Submission { ID = 12, SequenceNumber = 2 };
            LeafObject main = LeafIn(first, "m2/23-qos");
            main.PrepareHref("Quality Overall Summary.pdf");
            LeafObject otherSequence = LeafIn(third, "m2/23-qos");
            LeafObject sameSequence = LeafIn(first, "m2/25-clin-over");

            Assert.Equal("m2/23-qos/quality-overall-summary.pdf", main.HRef);
            Assert.Equal("../0000/m2/23-qos/quality-overall-summary.pdf", main.GetNewHrefForReferenceLeafs(main, otherSequence));
            Assert.Equal("m2/23-qos/quality-overall-summary.pdf", main.GetNewHrefForReferenceLeafs(main, sameSequence));
        }

        /// <summary>
        /// The clone's ID and its rendition's ID are negated, 7 to -7 and 9 to -9, while the target
        /// keeps 7 and 9, so the clone holds a rendition object of its own.
        /// </summary>
        [Fact]
        public void AStandInForAnUnresolvedLinkTarget_TakesNegatedIdsWithoutChangingTheTargetLeafOrItsRendition()
        {
            var target = new LeafObject { ID = 7, DmsRendition = new DmsRendition { ID = 9 } };

            // As a hyperlink copy makes its stand-in when the target has no counterpart.
            ILeaf standIn = target.ShallowClone();
            standIn.ID *= -1;
            standIn.DmsRendition.ID *= -1;

            Assert.Equal(7, target.ID);
            Assert.Equal(9, target.DmsRendition.ID);
            Assert.Equal(-9, standIn.DmsRendition.ID);
        }

        /// <summary>
        /// Makes a sequence's root node group, with a folder of template node m2-3 holding one
        /// leaf. The group's SubmissionKey is the sequence ID. modifiedFileId and modifiedFile name
        /// the leaf this one modifies; they are null and empty for a first version.
        /// </summary>
        private static LeafObject LeafOfSequence(Submission sequence, string leafId, string href, string modifiedFileId, string modifiedFile)
        {
            var group = new NodeGroup { OwnerSubmission = sequence };
            group.DataModel.SubmissionKey = sequence.ID;
            var folder = new FolderObject { NodeGroup = group, TemplateNodeID = "m2-3" };
            group.RootFolder = folder;
            sequence.RootNodeGroup = group;
            var leaf = new LeafObject { LeafID = leafId, HRef = href, LifeCycleOrigin = 100, ModifiedFileID = modifiedFileId, ModifiedFile = modifiedFile };
            folder.InsertLeaf(leaf);
            return leaf;
        }

        /// <summary>
        /// Leaf b of sequence 1 names leaf a of sequence 0 as the file it modifies. The root life
        /// cycle over both sequences has two folder versions, and the first ancestor of b is a. b
        /// reports '../0000/index.xml#a' as its modified file and a reports none. GetModifiedLeaf
        /// finds a from b, and the life cycle of sequence 0 alone has one folder version.
        /// </summary>
        [Fact]
        public void LifeCycle_JoinsTheSequencesFoldersAndLeadsAReplacementToTheLeafItModifies()
        {
            var first = new Submission { ID = 10, SequenceNumber = 0 };
            var second = new Submission { ID = 11, SequenceNumber = 1 };
            LeafObject original = LeafOfSequence(first, "a", "m2/23-qos/qos.pdf", null, string.Empty);
            LeafObject replacement = LeafOfSequence(second, "b", "m2/23-qos/qos-v2.pdf", "a", "../0000/index.xml#a");
            var app = new EctdApplication
            {
                Submissions = new SubmissionCollection { first, second },
                CreateLifeCycleFolderService = () => new LifeCycleFolder()
            };

            ILifeCycleFolder root = app.GetRootLifeCycle();

            Assert.Equal(2, root.FolderVersions.Count);
            Assert.Same(original, root.GetFirstAncestor(replacement));
            Assert.Equal("../0000/index.xml#a", replacement.GetModifiedFile(root));
            Assert.Equal(string.Empty, original.GetModifiedFile(root));
            Assert.Same(original, app.GetModifiedLeaf(replacement, false));
            Assert.Single(app.GetRootLifeCycle(first).FolderVersions.Cast<object>());
        }

        /// <summary>
        /// The file lists maa in versions 2.0 and 3.0, var-type1 disabled in 2.0, and closing with
        /// no version. Asking for the latest gives the 3.0 maa and closing by their titles, while
        /// asking for 2.0 gives maa, var-type1 and closing. The type is found both as 'Submission
        /// Type' and as 'submission-type'.
        /// </summary>
        [Fact]
        public void DescriptiveMetadata_TakesTheLatestVersionOrTheOneAskedFor()
        {
            string file = Path.Combine(Path.GetTempPath(), "core078-md-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, @"<metadata>
  <submission-type value='maa' title='Initial MAA' version='2.0'/>
  <submission-type value='var-type1' title='Variation Type I' version='2.0' enabled='false'/>
  <submission-type value='maa' title='Marketing authorisation application' version='3.0'/>
  <submission-type value='closing' title='Closing'/>
</metadata>");
            try
            {
                var metaData = new MetaData();

                var latest = metaData.GetDescriptiveMetaData("Submission Type", file, true).Cast<DescriptiveObject>().ToList();
                Assert.Equal(new[] { "Marketing authorisation application", "Closing" }, latest.Select(d => d.Description));

                var version2 = metaData.GetDescriptiveMetaData("submission-type", file, "2.0").Cast<DescriptiveObject>();
                Assert.Equal(new[] { "maa", "var-type1", "closing" }, version2.Select(d => d.Name));

                // The last version of maa is 3.0, and a value the file lacks gives an empty
                // string.
                Assert.Equal("3.0", metaData.GetLastVersionOfMetaData("submission-type", "maa", file));
                Assert.Equal(string.Empty, metaData.GetLastVersionOfMetaData("submission-type", "unknown", file));

                // With false and a list holding var-type1, only that entry comes back, as an
                // EnabledDescriptiveObject whose IsEnabled follows enabled='false'.
                ArrayList modes = metaData.GetDescriptiveMetaData("submission-type", file, false, new[] { "var-type1" });
                Assert.False(Assert.IsType<EnabledDescriptiveObject>(Assert.Single(modes.Cast<object>())).IsEnabled);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Sequence 2 holds only procedure-type. Its applicant must come from sequence 1, the
        /// latest, not from sequence 0, and its own procedure-type dcp stays. The inherited
        /// applicant is stored, read back by ID for its value and node group key, and deleted
        /// afterwards.
        /// </summary>
        [Fact]
        public void NewSequence_InheritsTheRegionalMetadataItLacksFromTheLatestSequence_IntoTheDatabase()
        {
            IUnityContainer container = DbTestSettings.ServiceContainer();
            // Registers concrete types so the container can create MetaData and NodeGroup for
            // these interfaces.
            container.RegisterType<IMetaData, MetaData>();
            container.RegisterType<INodeGroup, NodeGroup>();
            IDBEctdMetaDataRepository repository = container.Resolve<IDBEctdMetaDataRepository>();

            Submission Sequence(int number, params (string, string)[] regional)
            {
                var submission = container.Resolve<SequenceWithRegionalGroup>();
                submission.SequenceNumber = number;
                NodeGroup group = container.Resolve<NodeGroup>();
                // Each group gets a random key in the 900000 range.
                group.DataModel.NodeGroupKey = 900000 + new Random().Next(90000);
                group.Properties = GroupWith(null, regional).Properties;
                // GroupWith tied the MetaData to the group it made itself, so each is tied again
                // to the group this sequence will carry.
                foreach (IMetaData md in group.Properties)
                    md.NodeGroup = group;
                submission.SetRegionalNodeGroup(group);
                return submission;
            }

            Submission older = Sequence(0, ("applicant", "Old Pharma"), ("procedure-type", "mrp"));
            Submission latest = Sequence(1, ("applicant", "ACME Pharma"), ("procedure-type", "mrp"));
            Submission created = Sequence(2, ("procedure-type", "dcp"));

            created.InheritRegionalMetadata(new ISubmission[] { older, latest });

            var properties = (MetaDataCollection)created.RegionalNodeGroup.Properties;
            IMetaData applicant = properties.GetMetaData("applicant");
            try
            {
                Assert.Equal("ACME Pharma", applicant.Value);
                Assert.Equal("dcp", properties.GetMetaDataValue("procedure-type"));
                var stored = repository.Find(applicant.ID);
                Assert.Equal("ACME Pharma", stored.MetadataValue);
                Assert.Equal(created.RegionalNodeGroup.ID, stored.NodeGroupKey);
            }
            finally
            {
                // Only an applicant that was stored, with a positive ID, has a row to delete.
                if (applicant != null && applicant.ID > 0)
                    repository.Delete(applicant.ID);
            }
        }
    }
}
