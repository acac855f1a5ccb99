/*
 * Checks the typed DataSetProperty: a Key table whose rows form a tree through ParentId, and a
 * Value table of typed values hung on keys. Tree builds a root key, one child "Dms" and two values
 * under it, one of them null, and every test starts from that shape. The tests cover parent and
 * child navigation, negative ids on unsaved rows, filter expressions, the XML round trip, and
 * change tracking, cloning and merging that keep the typed classes.
 */
using System;
using System.IO;
using System.Xml;
using VELTATIA.TRS.Common.Data.Interface;
using Xunit;

namespace Backend.Tests.Data
{
    public class DataSetPropertyTests
    {
        /// <summary>
        /// The root is added through NewKeyRow and AddKeyRow(row), so it has no parent; the child
        /// uses the AddKeyRow(parent, name) overload, which links it to the root.
        /// </summary>
        private static DataSetProperty Tree(out DataSetProperty.KeyRow root, out DataSetProperty.KeyRow child)
        {
            var ds = new DataSetProperty();
            root = ds.Key.NewKeyRow();
            root.Name = "Root";
            ds.Key.AddKeyRow(root);
            child = ds.Key.AddKeyRow(root, "Dms");
            ds.Value.AddValueRow(child, "Volume", (int)TypeCode.String, "vol1");
            // A value stored as null reads back as null through IsValueNull.
            ds.Value.AddValueRow(child, "Empty", (int)TypeCode.Object, null);
            return ds;
        }

        [Fact]
        public void KeysFormATreeAndHoldTheirValues()
        {
            var ds = Tree(out var root, out var child);

            Assert.True(root.IsParentIdNull());
            Assert.Equal(root.Id, child.ParentId);
            // GetKeyRows lists only direct children; the root holds no values of its own, since
            // both sit on the child.
            Assert.Equal(new[] { "Dms" }, Array.ConvertAll(root.GetKeyRows(), k => k.Name));
            Assert.Empty(root.GetValueRows());
            var values = child.GetValueRows();
            Assert.Equal(2, values.Length);
            Assert.Equal("vol1", values[0].Value);
            Assert.True(values[1].IsValueNull());
            Assert.Same(child, ds.Key.FindById(child.Id));
        }

        [Fact]
        public void NewRowsGetNegativeIdsUntilTheDatabaseGivesRealOnes()
        {
            var ds = Tree(out var root, out var child);
            // Rows not yet saved get negative ids, and root and child never share one.
            Assert.True(root.Id < 0);
            Assert.NotEqual(root.Id, child.Id);
        }

        [Fact]
        public void FilterOnParentAndNameFindsTheSubKey()
        {
            var ds = Tree(out var root, out _);
            // The root id is negative, so the filter reads like "ParentId = -1 AND Name = 'Dms'";
            // Select still returns typed KeyRow objects.
            var rows = ds.Key.Select(string.Format("ParentId = {0} AND Name = '{1}'", root.Id, "Dms"));
            Assert.Single(rows);
            Assert.IsType<DataSetProperty.KeyRow>(rows[0]);
            Assert.Single(ds.Key.Select("ParentId IS NULL AND Name = 'Root'"));
        }

        [Fact]
        public void XmlRoundTripKeepsKeysAndValues()
        {
            var ds = Tree(out _, out _);
            var xml = ds.GetXml();
            // The XML carries the DataSetProperty root element in the schema's namespace.
            Assert.Contains("<DataSetProperty xmlns=\"http://www.vendor.example/DataSetProperty.xsd\">", xml);

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var copy = new DataSetProperty();
            // Reading into a new instance through an XmlNodeReader rebuilds both tables, the
            // parent link between keys and each value's TypeCode.
            copy.ReadXml(new XmlNodeReader(doc.DocumentElement));

            var root = (DataSetProperty.KeyRow)copy.Key.Select("ParentId IS NULL AND Name = 'Root'")[0];
            var child = root.GetKeyRows()[0];
            Assert.Equal("Dms", child.Name);
            Assert.Equal("vol1", child.GetValueRows()[0].Value);
            Assert.Equal((int)TypeCode.String, child.GetValueRows()[0].TypeCode);
        }

        [Fact]
        public void ChangesAndClonesStayTyped()
        {
            var ds = Tree(out _, out _);
            var changes = ds.Key.GetChanges();
            // Both unsaved key rows count as changes, and the changed table keeps the three
            // columns of the Key table.
            Assert.Equal(2, changes.Rows.Count);
            Assert.Equal(3, changes.Columns.Count);

            ds.AcceptChanges();
            Assert.False(ds.HasChanges());
            // Clone copies only the schema, so the copy is still a DataSetProperty but empty until
            // Merge brings in both tables' rows.
            var clone = ds.Clone() as DataSetProperty;
            Assert.NotNull(clone);
            Assert.Empty(clone.Key.Rows);
            clone.Merge(ds);
            Assert.Equal(2, clone.Key.Rows.Count);
            Assert.Equal(2, clone.Value.Rows.Count);
        }
    }
}
