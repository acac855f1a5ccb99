/*
 * Turns a list of root directories into TrsVersionInfo records. Each root is scanned recursively
 * through GetVersionInfoForDirectory, and every file found is tagged with the same server, port
 * and source passed in.
 */
using VELTATIA.TRS.Common.Data.Version;
using VELTATIA.TRS.Common.Version.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace VELTATIA.TRS.Common.Version.Logic
{
    public class ScanDirectories : IScanDirectories
    {

        public List<TrsVersionInfo> GetTrsVersionInfos(string server, string port, string source, IList<string> dirList)
        {
            GetVersionInfoForDirectory getVersionInfoForDirectory = new GetVersionInfoForDirectory();
            List<TrsVersionInfo> trsVersionInfos = new List<TrsVersionInfo>();
            foreach (string dir in dirList)
            {
                // Results keep the root order: all records for one directory precede those of the
                // next, and a directory listed twice yields duplicate records.
                IList<FileVersionInfo> infos = getVersionInfoForDirectory.GetFileVersionInfos(dir);
                foreach (var fileVersionInfo in infos)
                {
                    TrsVersionInfo trsVersionInfo = new TrsVersionInfo(server, port, source, fileVersionInfo);
                    trsVersionInfos.Add(trsVersionInfo);
                }
            }
            return trsVersionInfos;
        }
    }
}
