/*
 * Runs against the services of the hosted Program through WebApplicationFactory, with one factory
 * shared by every test through the class fixture. Each test takes new service instances from the
 * container and derives names or keys from the clock's ticks, so separate runs do not share rows
 * or registry keys.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Testing;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Core.Logic;
using Xunit;

namespace Backend.Tests.Logic
{
    /// <summary>
    /// Common settings kept in PostgreSQL as the program's container gives them: the registry
    /// (RegistryFactory), whose keys and typed values read back in a fresh registry and whose
    /// deleted key tree leaves nothing, the installed products, and a validation profile's skipped
    /// rules.
    /// </summary>
    public class StoredSettingsTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public StoredSettingsTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        private IRegistry Registry(string name)
        {
            // Each call builds a new registry object. Reading through a second registry shows that
            // the values came from storage and not from the first object.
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

            // The key is opened through another registry name with "settings" in lowercase. The
            // saved key must be found regardless of case and regardless of the name used to create
            // it.
            IRegistryKey read = Registry(name + "x").System.OpenSubKey(name + "\\settings", true);

            // The value compares equal to the int 3, so its numeric type survived the save.
            Assert.Equal(3, read.GetValue("Count"));
            Assert.Equal(TypeCode.DateTime, read.GetValueTypeCode("Since"));
            // A value that does not exist returns the default that was passed in.
            Assert.Equal("fallback", read.GetValue("Missing", "fallback"));
        }

        [Fact]
        public void AProfilesSkippedRulesReadBackByNameWithoutTheDeletedOne()
        {
            long profileKey = DateTime.Now.Ticks;
            // The rules are inserted out of alphabetical order. GetSkippedRules returns them
            // sorted by name, so index 2 is "Rule C".
            foreach (string rule in new[] { "Rule B", "Rule A", "Rule C" })
            {
                var skipped = (ISkippedRule)_factory.Services.GetService(typeof(ISkippedRule));
                skipped.ProfileKey = profileKey;
                skipped.RuleName = rule;
                skipped.InsertDb();
            }
            var service = (ISkippedRule)_factory.Services.GetService(typeof(ISkippedRule));
            service.GetSkippedRules(profileKey)[2].DeleteDb();

            Assert.Equal(new[] { "Rule A", "Rule B" }, service.GetSkippedRules(profileKey).Select(r => r.RuleName).ToArray());
        }

        [Fact]
        public void AnInstalledProductIsFoundByNameIgnoringCaseAndAnUnknownOneIsNot()
        {
            string name = "Product" + DateTime.Now.Ticks;
            var product = (IProducts)_factory.Services.GetService(typeof(IProducts));
            product.Name = name;
            product.Version = "5.0";
            product.InsertDb();

            var products = (IProducts)_factory.Services.GetService(typeof(IProducts));

            // The lookup matches the name in uppercase, and the ID shows it found the same
            // product.
            Assert.Equal(product.ID, products.GetProductByName(name.ToUpperInvariant()).ID);
            Assert.Equal("5.0", products.GetProductById(product.ID).Version);
            Assert.Null(products.GetProductByName(name + "x"));
        }

        [Fact]
        public void ADeletedKeyTreeIsGoneAfterSave()
        {
            string name = "Tree" + DateTime.Now.Ticks;
            IRegistry registry = Registry(name);
            registry.System.CreateSubKey(name + "\\a\\b").SetValue("v", "x");
            registry.Save();

            // The whole tree, including a and b, is removed. Refresh reloads from storage, so the
            // null that follows shows the delete was saved.
            registry.System.DeleteSubKeyTree(name);
            registry.Save();
            registry.Refresh();

            Assert.Null(registry.System.OpenSubKey(name));
        }

        [Fact]
        public void APropertyValueSavedAsNullReadsBackAsTheDefault()
        {
            var root = ((Property)_factory.Services.GetService(typeof(VELTATIA.TRS.Common.Data.Interface.IProperty))).Create("Test");
            // The value is saved as null, and reading it later must give the caller's default.
            root.CreateSubKey("Options").SetValue("Alias", null);
            root.Save();

            // The root is opened again by the ID it got when saved.
            var read = ((Property)_factory.Services.GetService(typeof(VELTATIA.TRS.Common.Data.Interface.IProperty))).Open("Test", new System.Data.SqlTypes.SqlInt64(root.ID));

            Assert.Equal("fallback", read.OpenSubKey("Options").GetValue("Alias", "fallback"));
        }
    }
}
