/*
 * Stores one table-of-contents row for a freshly inserted publication through the TOC repository.
 * It then follows the row through the template's "used by" lookup, a soft delete by update, and
 * two hard deletes. Sql writes fixture rows directly with one positional parameter and returns the
 * scalar result. The test removes its publication at the end.
 */
using System;
using System.Data;
using System.Linq;
using Npgsql;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Xunit;

namespace Backend.Tests.Db
{
    /// <summary>
    /// A publication's table of contents stored through the TOC repository (DBTocService over
    /// ipub_toc) and the "used by" lookup of a table template.
    /// </summary>
    public class TocRepositoryTests
    {
        private static long Sql(string sql, object value)
        {
            // The ConnectionStrings__TRS50 environment variable, when set, overrides the default
            // connection string.
            using var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("ConnectionStrings__TRS50") ?? DbTestSettings.DefaultConnectionString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            command.Parameters.Add(new NpgsqlParameter { Value = value });
            return Convert.ToInt64(command.ExecuteScalar());
        }

        [Fact]
        public void Toc_AddUpdateDelete_AndTheTemplatesUsers()
        {
            var tocs = DbTestSettings.ServiceContainer().Resolve<IDBTocRepository>();
            long publication = Sql("INSERT INTO ipub_publication (publicationname) VALUES ($1) RETURNING publicationkey", "pub-" + Guid.NewGuid());
            // A random template key between 100000 and int.MaxValue makes it unlikely that TOC
            // rows from earlier runs share it, so the lookup sees only this publication.
            int template = new Random().Next(100000, int.MaxValue);
            var toc = new IpubToc { PublicationKey = publication, TocTemplateKey = template, Type = 1, FormatString = "%n %t", Matchrules = "<rules/>" };

            long key = tocs.AddNew(toc).Value;
            DataTable users = tocs.GetReferencingPublicationsOnTOCTemplateKey(template).Tables[0];
            Assert.Equal(new[] { publication }, users.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["publicationkey"])));

            // Update finds the row by TocKey, which the toc object only gets here, after the
            // insert.
            toc.TocKey = key;
            // With Isdeleted set to 1, the row must drop out of the "used by" lookup, as the next
            // assert requires.
            toc.Isdeleted = 1;
            Assert.Equal(1, tocs.Update(toc));
            Assert.Empty(tocs.GetReferencingPublicationsOnTOCTemplateKey(template).Tables[0].Rows);

            Assert.Equal(1, tocs.Delete(key));
            // Deleting the same key again removes nothing and returns 0.
            Assert.Equal(0, tocs.Delete(key));
            // The publication is removed through a CTE that counts the deleted rows, so
            // ExecuteScalar has a value to return. That count is not checked.
            Sql("WITH d AS (DELETE FROM ipub_publication WHERE publicationkey = $1 RETURNING 1) SELECT count(*) FROM d", publication);
        }
    }
}
