/*
 * Computes an MD5 string from either a stream or a path.
 */
using System.IO;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsMD5
    {
        string GetMD5(Stream inputStream);
        string GetMD5(string path);
    }
}
