using System;
using Microsoft.AspNetCore.Mvc.Testing;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using Xunit;

namespace Backend.Tests.Logic
{
    /// <summary>
    /// The settings registry as the program's container gives it (RegistryFactory): keys and typed
    /// values saved to PostgreSQL read back in a fresh registry; a deleted key tree leaves nothing.
    /// </summary>
    public class RegistryTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public RegistryTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        private IRegistry Registry(string name)
        {
            return ((RegistryFactory)_factory.Services.GetService(typeof(RegistryFactory))).CreateRegistry(name);
        }

        [Fact]
        public void SavedKeysAndTypedValuesReadBackInAFreshRegistry()
        {
            string name = "Test" + DateTime.Now.Ticks;
            IRegistry registry = Registry(name);
            IRegistryKey key = registry.System.CreateSubKey(name + "\\Settings");
            key.SetValue("Count", 3);
            key.SetValue("Since", new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc));
            registry.Save();

            IRegistryKey read = Registry(name + "x").System.OpenSubKey(name + "\\settings", true);

            Assert.Equal(3, read.GetValue("Count"));
            Assert.Equal(TypeCode.DateTime, read.GetValueTypeCode("Since"));
            Assert.Equal("fallback", read.GetValue("Missing", "fallback"));
        }

        [Fact]
        public void ADeletedKeyTreeIsGoneAfterSave()
        {
            string name = "Tree" + DateTime.Now.Ticks;
            IRegistry registry = Registry(name);
            registry.System.CreateSubKey(name + "\\a\\b").SetValue("v", "x");
            registry.Save();

            registry.System.DeleteSubKeyTree(name);
            registry.Save();
            registry.Refresh();

            Assert.Null(registry.System.OpenSubKey(name));
        }
    }
}
