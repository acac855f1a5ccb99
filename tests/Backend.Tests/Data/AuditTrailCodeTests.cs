using System;
using System.Linq;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using Xunit;

namespace Backend.Tests.Data
{
    public class AuditTrailCodeTests
    {
        private static readonly AuditTrailCode[] Codes = (AuditTrailCode[])Enum.GetValues(typeof(AuditTrailCode));

        [Fact]
        public void EveryCodeIsUnique()
        {
            Assert.Equal(Codes.Length, Codes.Select(c => (int)c).Distinct().Count());
        }

        [Fact]
        public void NodeActionsSitInTheNodeRange()
        {
            foreach (var code in Codes.Where(c => c.ToString().StartsWith("Node")))
                Assert.InRange((int)code, 3001, 5049);
        }

        [Fact]
        public void UserMappingCodesAreTheIdentityManagementCodes()
        {
            Assert.Equal(new[] { 5057, 5058, 5059 },
                new[] { AuditTrailCode.UserUserMappingAdded, AuditTrailCode.UserUserMappingModified, AuditTrailCode.UserUserMappingRemoved }.Select(c => (int)c));
        }

        [Theory]
        [InlineData("PublicationAdded")]
        [InlineData("VolumeCreated")]
        [InlineData("PUBCREATE")]
        public void PublishingCodesAreAbove7000(string name)
        {
            Assert.True((int)Enum.Parse<AuditTrailCode>(name) > 7000);
        }

        [Theory]
        [InlineData("UserModified")]
        [InlineData("SubmissionMetadataCreated")]
        [InlineData("FavoritesAdded")]
        public void EctdCodesAreBelow3000(string name)
        {
            Assert.InRange((int)Enum.Parse<AuditTrailCode>(name, true), 1001, 2999);
        }

        [Fact]
        public void ActionTypesPassedAsSubjectTypesReachTheirHistories()
        {
            // Callers hand (int)HistoryActionType.X to TrsHistory as the subject type.
            Assert.Equal(SubjectType.Submission, (SubjectType)(int)HistoryActionType.NodeGroupModified);
            Assert.Equal(SubjectType.INT_USER, (SubjectType)(int)HistoryActionType.Modified);
            Assert.Equal(SubjectType.INT_TREENODE, (SubjectType)(int)VELTATIA.TRS.Common.Data.Domain.HistoryType.Project);
            Assert.Equal(SubjectType.INT_USER, (SubjectType)(int)VELTATIA.TRS.Common.Data.Domain.HistoryType.Update);
            Assert.Equal(SubjectType.INT_PUBLICATION, (SubjectType)(int)VELTATIA.TRS.Common.Data.Domain.HistoryType.Publication);
        }
    }
}
