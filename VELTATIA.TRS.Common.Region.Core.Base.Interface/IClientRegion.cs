/*
 * Declares what client code asks of a region: its file name and paths, its name and metadata
 * variables, a message, and checks on an application number and on selecting a region version.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IClientRegion
    {
        string FileName { get; }
        string FileNameWithoutExtension { get; }
        string FilePath { get; }
        string FolderPath { get; }
        string Name { get; }
        IMetadataVariable MetadataVariable { get; }
        /// <summary>
        /// validFormat is an out parameter, so every implementation must assign it on each path;
        /// seqNumber may be left out and is then null.
        /// </summary>
        bool IsValidApplicationId(string napplication, out string validFormat, string seqNumber = null);
        string GetMessage();
        bool EnableSelectRegion(string region, string version);
    }
}
