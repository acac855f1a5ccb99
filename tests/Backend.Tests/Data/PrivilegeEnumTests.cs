using System;
using System.Linq;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Xunit;

namespace Backend.Tests.Data
{
    public class PrivilegeEnumTests
    {
        [Fact]
        public void BoxedPrivilegesUnboxAsLongFlags()
        {
            // Security.Base.Privileges tests and sets a boxed member with (long)key.
            object read = AccessPrivileges.Read, admin = AdminPrivileges.PowerAdministration;
            Assert.Equal(1L, (long)read);
            Assert.True((long)admin > 0);
        }

        [Fact]
        public void EnabledGrantsEveryAccessPrivilegeAndDisabledNone()
        {
            foreach (AccessPrivileges p in Enum.GetValues(typeof(AccessPrivileges)))
            {
                Assert.Equal((long)p, (long)AccessPrivileges.Enabled & (long)p);
                Assert.Equal(0L, (long)AccessPrivileges.Disabled & (long)p);
            }
        }

        [Fact]
        public void EveryPrivilegeButTheSetsIsOneBit()
        {
            foreach (var p in Enum.GetValues(typeof(AccessPrivileges)).Cast<AccessPrivileges>()
                         .Where(p => p != AccessPrivileges.Disabled && p != AccessPrivileges.Enabled))
                Assert.Equal(1, BitCount((long)p));
            foreach (var p in Enum.GetValues(typeof(AdminPrivileges)).Cast<AdminPrivileges>().Where(p => p != AdminPrivileges.None))
                Assert.Equal(1, BitCount((long)p));
        }

        [Fact]
        public void ReadWriteDeleteAndPublicationAccessHoldTheirBits()
        {
            Assert.Equal(new[] { 1L, 2L, 4L }, new[] { AccessPrivileges.Read, AccessPrivileges.Write, AccessPrivileges.Delete }.Select(p => (long)p));
            Assert.Equal(AccessPrivileges.Read, AccessPrivileges.READ);
            Assert.Equal(1L << 48, (long)AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS);
            Assert.Equal(1L << 49, (long)AccessPrivileges.ACCESSPRIVILEGE_DELETE_ACCESS);
            Assert.Equal(1L << 50, (long)AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS);
        }

        [Fact]
        public void ModuleRangesThatCallersLoopOverAreContiguous()
        {
            Assert.Equal(Modules.Ectd + 1, Modules.Package);
            Assert.Equal(Modules.Applications + 1, Modules.Reports);
        }

        private static int BitCount(long v)
        {
            int n = 0;
            for (; v != 0; v &= v - 1) n++;
            return n;
        }
    }
}
