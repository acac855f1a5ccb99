/*
 * Collects TrsVersionInfo entries for a server, port and source across a list of directories.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Version;

namespace VELTATIA.TRS.Common.Version.Interface
{
    public interface IScanDirectories
    {
        List<TrsVersionInfo> GetTrsVersionInfos(string server, string port, string source, IList<string> dirList);
    }
}
