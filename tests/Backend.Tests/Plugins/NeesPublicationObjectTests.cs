/*
 * Round-trips the publication's document, table, tab and cover page objects through the TRS50
 * database, using objects resolved from the test host's Unity container. Each test builds an
 * object in memory and writes it with InsertDb or UpdateDb. It then reads the object back into a
 * fresh instance, either through the object's own lookup or by fetching the raw row with Row and
 * passing it to Data2Object. Row and Scalar open their own connections with the connection string
 * the host uses, so rows they write are visible to the objects and the other way round.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc.Testing;
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using Xunit;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The publication's document, table and tab objects the NeeS logics take through the program's
    /// container: stored, changed and read back as the publication load reads them.
    /// </summary>
    public class NeesPublicationObjectTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly IUnityContainer _container;
        private readonly string _connection;

        public NeesPublicationObjectTests(WebApplicationFactory<Program> factory)
        {
            // A child container resolves through the host's registrations, while anything
            // registered on the child stays with this test instance and does not reach the shared
            // host.
            _container = ((IUnityContainer)factory.Services.GetService(typeof(IUnityContainer))).CreateChildContainer();
            var settings = (Microsoft.Extensions.Configuration.IConfiguration)factory.Services.GetService(typeof(Microsoft.Extensions.Configuration.IConfiguration));
            // This is the same configuration key the host reads, so the raw SQL here and the
            // objects' own database calls reach one database.
            _connection = settings["ConnectionStrings:TRS50"];
        }

        private DataRow Row(string sql, long key)
        {
            using (var connection = new Npgsql.NpgsqlConnection(_connection))
            {
                var table = new DataTable();
                var command = new Npgsql.NpgsqlCommand(sql, connection);
                command.Parameters.AddWithValue("key", key);
                new Npgsql.NpgsqlDataAdapter(command).Fill(table);
                return table.Rows.Count == 0 ? null : table.Rows[0];
            }
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row. With an INSERT ... RETURNING
        /// statement that is the new row's key.
        /// </summary>
        private long Scalar(string sql)
        {
            using (var connection = new Npgsql.NpgsqlConnection(_connection))
            {
                connection.Open();
                return Convert.ToInt64(new Npgsql.NpgsqlCommand(sql, connection).ExecuteScalar());
            }
        }

        [Fact]
        public void ADocumentIsStoredChangedAndReadBackWithItsRendition()
        {
            // A bare rendition with no version and a page count of 9. The assertion on
            // PdfPageCount expects that count back through the stored document.
            long renditionKey = Scalar("INSERT INTO velvovo_dmsrendition (contenttype, isprimaryrendition, pagecount) VALUES ('application/pdf', 1, 9) RETURNING dmsrenditionkey");
            IDocument document = _container.Resolve<IDocument>();
            document.DmsRendition = _container.Resolve<IDmsRendition>().GetByRenditionKey(renditionKey);
            document.IsSplit = true;
            document.StartPage = 2;
            document.EndPage = 5;
            document.InsertDb();

            // EndPage moves from 5 to 7 after the insert, so reading back 7 proves that UpdateDb
            // wrote the change and not just that InsertDb did.
            document.EndPage = 7;
            document.UpdateDb();
            // A freshly resolved instance loads by ID, so the values come from the stored row
            // rather than from the object that was written.
            IDocument stored = _container.Resolve<IDocument>().GetDocument(document.ID);

            Assert.Equal(renditionKey, stored.DmsRendition.ID);
            Assert.True(stored.IsSplit);
            Assert.Equal(2, stored.StartPage);
            Assert.Equal(7, stored.EndPage);
            Assert.Equal(9, stored.PdfPageCount);
            // MasterPageType is never set above, so Volume is the value a stored document is
            // expected to read back with.
            Assert.Equal(MasterPageType.Volume, stored.MasterPageType);
        }

        [Fact]
        public void ADocumentSeesANewerStoreVersionThanItsBoundOne()
        {
            // Nothing touches the database here. The version → rendition → document chain exists
            // only in memory, and BindVersion follows it down to the version's label.
            IDmsVersion version = _container.Resolve<IDmsVersion>();
            version.VersionLabel = "1.0";
            IDmsRendition rendition = _container.Resolve<IDmsRendition>();
            rendition.Version = version;
            IDocument document = _container.Resolve<IDocument>();
            document.DmsRendition = rendition;

            Assert.Equal("1.0", document.BindVersion);
            // A store file marked latest with label 2.0 counts as newer than the bound 1.0. A file
            // with the same label 1.0 does not.
            Assert.True(document.CheckNewerVersionAvailable(new DmsFile { IsLatest = true, VersionLabel = "2.0" }));
            Assert.False(document.CheckNewerVersionAvailable(new DmsFile { IsLatest = true, VersionLabel = "1.0" }));
        }

        [Fact]
        public void ATableIsReadBackFromItsRowAsThePublicationLoadReadsIt()
        {
            ITable table = _container.Resolve<ITable>();
            table.TableType = TableType.Volume;
            table.TableContentType = TableContentType.TOF;
            table.FormatString = "{NN} {NT}";
            table.UseNodeNumber = true;
            // The chained assignment sets all four flags to true in one statement.
            table.AddParentNode = table.IncludeTableNodes = table.IgnoreEmptyOutlineNodes = table.UseShortNodeTitle = true;
            // One prefix rule is stored; loaded.MatchRulesString must equal the written object's
            // string, and exactly one rule must parse back from it.
            table.MatchRules = new TableMatchRules { new TableMatchRule(TableMatchRuleType.Prefix, TableMatchAction.Include, "3.2", true, true) };
            table.InsertDb();

            ITable loaded = _container.Resolve<ITable>();
            // The raw ipub_toc row is read by key and mapped into a fresh instance, the same way
            // the publication load fills a table.
            loaded.Data2Object(Row("SELECT * FROM ipub_toc WHERE tockey = @key", table.ID));

            Assert.Equal(TableType.Volume, loaded.TableType);
            Assert.Equal(TableContentType.TOF, loaded.TableContentType);
            // The display text is derived from TableContentType; TOF maps to "Table of Figures".
            Assert.Equal("Table of Figures", loaded.GetTableContentTypeString);
            Assert.Equal("{NN} {NT}", loaded.FormatString);
            Assert.True(loaded.UseNodeNumber);
            Assert.True(loaded.AddParentNode && loaded.IncludeTableNodes && loaded.IgnoreEmptyOutlineNodes && loaded.UseShortNodeTitle);
            // DoNotLinkExtraColumns and IsEnabled are never set, so both are expected to read back
            // as false.
            Assert.False(loaded.DoNotLinkExtraColumns);
            Assert.Equal(table.MatchRulesString, loaded.MatchRulesString);
            Assert.Single(loaded.MatchRules);
            Assert.False(loaded.IsEnabled);
        }

        [Fact]
        public void ATabIsStoredChangedAndDeleted()
        {
            ITab tab = _container.Resolve<ITab>();
            tab.IsFaceOut = true;
            tab.InsertDb();

            tab.UseNodeNumber = true;
            tab.UpdateDb();
            ITab loaded = _container.Resolve<ITab>();
            loaded.Data2Object(Row("SELECT * FROM ipub_tab WHERE tabkey = @key", tab.ID));
            Assert.True(loaded.IsFaceOut);
            Assert.True(loaded.UseNodeNumber);

            // Row returning null afterwards shows that DeleteDb removes the row itself.
            tab.DeleteDb();
            Assert.Null(Row("SELECT * FROM ipub_tab WHERE tabkey = @key", tab.ID));
        }

        [Fact]
        public void ACoverPageNodesCopyStoresItsOwnCoverAndLeavesTheNodesStoredCover()
        {
            // The cover page is written first, so it has a stored ID that the node's original
            // keeps after cloning.
            ICoverPage cover = _container.Resolve<ICoverPage>();
            cover.CountAsPage = true;
            cover.InsertDb();
            long stored = cover.ID;
            INodeCoverPageNode node = _container.Resolve<INodeCoverPageNode>();
            node.CoverPage = cover;

            // Cloning the node must give the copy a cover page with its own new ID while the
            // original keeps the stored one.
            var copy = (INodeCoverPageNode)node.Clone();

            Assert.Equal(stored, node.CoverPage.ID);
            Assert.NotEqual(stored, copy.CoverPage.ID);
            // The copy's cover page already exists as a row, so Clone writes it to the database
            // itself.
            Assert.NotNull(Row("SELECT * FROM ipub_coverpage WHERE coverpagekey = @key", copy.CoverPage.ID));
        }
    }
}
