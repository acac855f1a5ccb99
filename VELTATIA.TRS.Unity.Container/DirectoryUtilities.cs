/*
 * Lists the plugin directories under a root whose names match a pattern, optionally stepping into
 * one fixed nested folder in each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace VELTATIA.TRS.Unity.Container
{
    public class DirectoryUtilities
    {
        public List<string> GetPluginDirectories(string PluginPath, string PluginDirPattern, string PluginDirNestedDir)
        {
            List<string> trsApiPluginPaths = new List<string>();

            try
            {
                // Only direct children of the root are matched.
                List<string> dirs = Directory.GetDirectories(PluginPath, PluginDirPattern).ToList();

                foreach (string dir in dirs)
                {
                    // With root plugins, pattern API* and nested bin, the match plugins/APIOrders
                    // becomes plugins/APIOrders/bin and is kept only if that folder exists.
                    string path = String.IsNullOrEmpty(PluginDirNestedDir) ? dir : Path.Combine(dir, PluginDirNestedDir);

                    if (Directory.Exists(path))
                    {
                        trsApiPluginPaths.Add(path);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Null, not an empty list, signals no matches.
            return trsApiPluginPaths.Any() ? trsApiPluginPaths : null;
        }
    }
}
