using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.DB.Interface.Tables;
using Xunit;

namespace Backend.Tests.Data
{
    public class StoredEnumValueTests
    {
        [Theory]
        [InlineData(DbProvider.POSTGRES)]
        [InlineData(DbProvider.POSTGRESQL)]
        [InlineData(DbProvider.Npgsql)]
        [InlineData(DbProvider.HyperSqlProvider)]
        public void EveryPostgreSqlSpellingMatchesTheDetectedProvider(DbProvider spelling)
        {
            Assert.Equal(DbProvider.PostgreSQL, spelling);
        }

        [Fact]
        public void DatabasesStayApart()
        {
            Assert.NotEqual(DbProvider.OracleProvider, DbProvider.MicrosoftSqlProvider);
            Assert.NotEqual(DbProvider.SYBASE, DbProvider.MSSQL);
            Assert.NotEqual(DbProvider.Oracle_ODBC, DbProvider.Oracle);
            Assert.Equal(0, (int)DbProvider.UNKNOWN);
        }

        [Fact]
        public void BookmarkActionsAndCoverPagesKeepTheirStoredNumbers()
        {
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { (int)BookmarkActionType.Page_all, (int)BookmarkActionType.Local_file, (int)BookmarkActionType.Named_Destination, (int)BookmarkActionType.Url });
            Assert.Equal(new[] { 1, 2, 3 }, new[] { (int)MasterPageType.FirstPage, (int)MasterPageType.MiddlePage, (int)MasterPageType.LastPage });
        }

        [Fact]
        public void ObjectTypeSpellingsNameTheSameStoredType()
        {
            // Groups are velvovo_usergroup rows of type Group, users of type User; ACL rows of
            // folders and leaves carry the Folder and Leaf types.
            Assert.Equal(ObjectType.Group, ObjectType.UserGroup);
            Assert.Equal(ObjectType.Group, ObjectType.TRS_CLASS_USERGROUP);
            Assert.Equal(ObjectType.User, ObjectType.TRS_CLASS_USER);
            Assert.Equal(ObjectType.Folder, ObjectType.FolderNode);
            Assert.Equal(ObjectType.Leaf, ObjectType.LeafNode);
            Assert.NotEqual(ObjectType.Product, ObjectType.Library);
        }
    }
}
