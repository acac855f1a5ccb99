/*
 * Pairs a file name with its checksum, both held as strings.
 */
namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface IUtilChecksum
    {
        string FileName { get; set; }

        string Checksum { get; set; }
    }
}
