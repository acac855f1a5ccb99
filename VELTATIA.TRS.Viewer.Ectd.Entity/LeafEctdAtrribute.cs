/*
 * Attribute name strings for leaf entries, including operation, xlink:href, checksum and ID, kept
 * here so readers and writers share one spelling. Keep the case as given: LeafId is ID and
 * ContentType is capitalized, unlike the lower-case hyphenated names.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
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
        public const string DmsFileObjectId = "dms-object-id";
        public const string InitialID = "initial-id";
        public const string LatestVersionLabel = "latest-version-label";
        public const string ContentType = "ContentType";
    }
}
