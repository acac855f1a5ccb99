/*
 * Wraps a Word table row and gives access to its cells, its height and its can't-split flag.
 * Height and HeightRule are read once in the constructor from the first row height element and are
 * not refreshed if the XML changes later. Cells is a snapshot built on first read and never
 * rebuilt. CloneNode returns a wrapper around a copy of the row that is not attached to any table.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using System;
using System.Linq;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLTableRow
    {
        public TableRow Handle = null;
        private OpenXMLTableCell[] _cells = null;
        public int Height { get; private set; } = -1;
        public WordTableRowHeightRule HeightRule { get; private set; } = WordTableRowHeightRule.wdRowHeightAuto;

        public OpenXMLTableRow(TableRow row)
        {
            Handle = row;
            GetHeightValues(row);
        }

        public OpenXMLTableCell[] Cells
        {
            get
            {
                if (_cells == null)
                {
                    // Descendants also reaches cells of tables nested inside this row, so they
                    // appear in the array too.
                    _cells = Handle.Descendants<TableCell>().Select(c => new OpenXMLTableCell(c)).ToArray();
                }

                return _cells;
            }
        }

        public OpenXMLTableRow CloneNode(bool deep)
        {
            TableRow n = Handle.CloneNode(deep) as TableRow;
            return new OpenXMLTableRow(n);
        }

        private void GetHeightValues(TableRow row)
        {
            TableRowHeight height = row.Descendants<TableRowHeight>().FirstOrDefault();

            // A height of -1 with the auto rule means the row has no height element. When one
            // exists, a missing height type counts as absolute and a stated type is mapped to the
            // matching rule.
            if (height == null)
            {
                Height = -1;
                HeightRule = WordTableRowHeightRule.wdRowHeightAuto;
            }
            else
            {
                var heightType = height.HeightType;
                var value = height.Val;

                Height = Convert.ToInt32(value.Value);
                // The SDK height type maps as follows: absent or Exact becomes absolute, Auto
                // stays auto, and any other value such as AtLeast becomes at-least. For example, a
                // height element of 400 with no type gives Height 400 with the absolute rule.
                HeightRule = heightType == null || heightType.Value == HeightRuleValues.Exact ? WordTableRowHeightRule.wdRowHeightAbsolute
                    : heightType.Value == HeightRuleValues.Auto ? WordTableRowHeightRule.wdRowHeightAuto : WordTableRowHeightRule.wdRowHeightAtLeast;
            }
        }

        public bool CantSplit
        {
            get => Handle.Descendants<CantSplit>().FirstOrDefault() != null;
            set
            {
                CantSplit cantSplit = Handle.Descendants<CantSplit>().FirstOrDefault();

                if (value)
                {
                    // Setting true adds a new element only when none exists; setting false removes
                    // just the first one found. The new element is appended directly to the row.
                    if (cantSplit == null) Handle.Append(new CantSplit());
                }
                else
                {
                    if (cantSplit != null) cantSplit.Remove();
                }
            }
        }
    }
}
