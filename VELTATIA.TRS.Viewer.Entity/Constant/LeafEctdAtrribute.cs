/*
 * Attribute name strings for leaf entries. LeafId is the upper-case "ID" while the rest are
 * lower-case, so lookups must use the exact text.
 */
using System;

namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class LeafEctdAtrribute
    {
        public const string Operation = "operation";

        public const string XlinkHref = "xlink:href";

        public const string Checksum = "checksum";

        public const string LeafId = "ID";

        public const string Version = "version";

        public const string ModifiedFile = "modified-file";

        public const string ModuleNumber = "modulenumber";

    }
}
