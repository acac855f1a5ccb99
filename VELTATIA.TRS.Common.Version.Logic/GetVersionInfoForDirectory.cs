/*
 * Gathers FileVersionInfo for every file matching "*.dll" in a directory tree by recursing
 * depth-first. Each directory's own files come first, then each subdirectory's results in listing
 * order. The two listing methods are virtual, so a subclass can replace the file-system calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace VELTATIA.TRS.Common.Version.Logic
{
    public class GetVersionInfoForDirectory
    {
        private const string DllSearchPattern = "*.dll";

        public virtual List<string> GetDirectoriesList(string path)
        {
            return Directory.GetDirectories(path).ToList();
        }

        public virtual List<string> GetFileList(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern).ToList();
        }

        public IList<FileVersionInfo> GetFileVersionInfos(string path)
        {
            List<FileVersionInfo> fileVersionInfos = new List<FileVersionInfo>();
            List<string> dirList = GetDirectoriesList(path);
            // Subdirectories are listed up front but searched only after this directory's files
            // are added, which keeps the parent-first order.
            List<string> fileList = GetFileList(path, DllSearchPattern);
            foreach (string fileName in fileList)
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
                fileVersionInfos.Add(fileVersionInfo);
            }

            foreach (string dir in dirList)
            {
                IList<FileVersionInfo> infos = GetFileVersionInfos(dir);
                fileVersionInfos.AddRange(infos);
            }
            return fileVersionInfos;
        }
    }
}
