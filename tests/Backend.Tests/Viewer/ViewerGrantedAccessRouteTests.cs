using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The grants the viewer reads for a user through the program's host: the route names the
    /// product (the viewer's is 6), and the grants come back of every object type.
    /// </summary>
    public class ViewerGrantedAccessRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "viewer-granted-access-route-tests-signing-key-of-64-characters00";

        public ViewerGrantedAccessRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        private static long Value(JToken access, string name)
        {
            return access.Children<JProperty>().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value.Value<long>();
        }

        [Fact]
        public async Task TheUsersDossierAndSubmissionGrantsComeBackUnderTheViewerProductAndNoOneElses()
        {
            long dossier = 700000000 + new Random().Next(1, 99999999), submission = dossier + 1;
            long other = long.Parse(Db.DbTestSettings.NewUser());
            Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@u, @d, 114, 2), (@u, @s, 118, 2), (@o, @d, 114, 2)",
                ("u", long.Parse(_sid)), ("d", dossier), ("s", submission), ("o", other));

            var accesses = JArray.Parse(await Send(HttpMethod.Get, "/api/viewer/UserManagement/GetUserGrantedAccess/6/false"));

            Assert.Contains(accesses, a => Value(a, "objectKey") == dossier && Value(a, "typeCode") == 114);
            Assert.Contains(accesses, a => Value(a, "objectKey") == submission && Value(a, "typeCode") == 118);
            Assert.All(accesses, a => Assert.Equal(long.Parse(_sid), Value(a, "userKey")));
        }
    }
}
