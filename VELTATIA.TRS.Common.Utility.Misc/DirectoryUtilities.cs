/*
 * Collects plugin assembly directories by listing the root's subdirectories that match a search
 * pattern and optionally descending into a fixed nested subdirectory of each. Paths that exist are
 * kept, and missing ones are logged as errors.
 */
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace VELTATIA.TRS.Common.Utility.Misc
{
  public class DirectoryUtilities
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public List<string> GetPluginDirectories(string PluginPath, string PluginDirPattern, string PluginDirNestedDir)
    {
      // All plugin assembly directories
      var pluginsDirList = new List<string>();

      List<string> pluginProductDirs = Directory.GetDirectories(PluginPath, PluginDirPattern).ToList();  // Product directories
      foreach(var productDir in pluginProductDirs)
      {
        // For example, a nested name "bin" turns product directory "P" into "P\bin". A null or
        // empty nested name keeps the product directory itself.
        var assemblyDir = string.IsNullOrEmpty(PluginDirNestedDir) ? productDir : Path.Combine(productDir, PluginDirNestedDir);
        if (Directory.Exists(assemblyDir))
        {
          pluginsDirList.Add(assemblyDir);
        }
        else
        {
          if (Log.IsErrorEnabled) Log.Error($"Directory does not exist: '{assemblyDir}'");
        }
      }

      // Callers get null rather than an empty list when no directory qualifies.
      return pluginsDirList.Any() ? pluginsDirList : null;
    }
  }
}
