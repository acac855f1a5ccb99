/*
 * Declares a section as a pair of folder name and node name.
 */
namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface ISection
    {
        string FolderName { get; set; }

        string NodeName { get; set; }
    }
}
