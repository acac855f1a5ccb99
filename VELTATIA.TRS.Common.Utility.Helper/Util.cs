/*
 * Helpers for URI and file paths, assembly-name checks, cached type lookup and removal of aged
 * files. GetType memoises GetTypeByName in a per-instance concurrent dictionary. GetTypeByName
 * tries Type.GetType first, then the base-directory DLLs that ReferenceAssemblyPaths lists once,
 * and it loads a DLL only when no loaded assembly has that location. RemoveExpriedFile deletes old
 * files, recurses depth-first and removes subdirectories left without files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Configuration;
using System.Collections.Concurrent;

namespace VELTATIA.TRS.Common.Utility.Helper
{
    public class Util
    {

        public bool IsAbsoluteUri(string path)
        {
            try
            {
                Uri uri;
                return Uri.TryCreate(path, UriKind.Absolute, out uri);
            }
            catch
            {

                return false;
            }
        }

        public string UriCombine(string path, string file)
        {
            Uri uri = new Uri(path);

            if (uri.IsFile)
                return Path.Combine(uri.LocalPath, file);
            else
            {
                Uri uri2 = new Uri(uri, file);
                return uri2.AbsoluteUri;
            }

        }


        public string GetUriPath(string absolutepath)
        {
            string path = "";
            Uri uri = new Uri(absolutepath);
            // A file URI yields its parent folder, and any other absolute URI comes back
            // unchanged.
            if (uri.IsFile)
            {
                path = Path.GetDirectoryName(uri.LocalPath);
            }
            else
            {
                path = (absolutepath);
            }


            return path;
        }


        /// <summary>
        /// 判断程序集名称是否是强命名的
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        public bool IsStrongAssembly(string assemblyName)
        {
            //Version, Culture,PublicKeyToken
            if (assemblyName.IndexOf("Version") < 0)
                return false;
            if (assemblyName.IndexOf("Culture") < 0)
                return false;
            if (assemblyName.IndexOf("PublicKeyToken") < 0)
                return false;

            // Reached only when all three keys occur as case-sensitive substrings; their values
            // are not checked.
            return true;

        }

        /// <summary>
        /// Keyed by the exact type name. Null results are stored too, so this instance never
        /// searches again for a name it failed to find.
        /// </summary>
        private ConcurrentDictionary<string, Type> _typeDictionary = new ConcurrentDictionary<string, Type>();

        public Type GetType(string typeName)
        {
            return _typeDictionary.GetOrAdd(typeName, GetTypeByName);
        }

        protected Type GetTypeByName(string typeName)
        {

            Type typea = Type.GetType(typeName); //表示查找当前装配程序集内的类型。
            if (typea != null)
                return typea;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.IsDynamic == false).ToList();//获取当前应用程序域中已加载的非动态程序集
            var refAssemblyPaths = ReferenceAssemblyPaths;

            // A DLL is a candidate when its file name without extension is a prefix of typeName,
            // so "A.B.dll" is tried for "A.B.C".
            var types = refAssemblyPaths.Where(r => typeName.StartsWith(Path.GetFileNameWithoutExtension(r)));
            foreach (var path in types)
            {

                var assem = assemblies.Where(a => a.Location.Equals(path)).FirstOrDefault();
                //大ASSEMBLY中的TYPE
                if (assem != null)
                    typea = assem.GetType(typeName);
                else//基目录下加载装配程序集dll
                {
                    assem = AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(path));
                    typea = assem.GetType(typeName);
                }
                if (typea != null) return typea;
            }
            return null;
        }

        private IEnumerable<string> _referencedPaths;
        /// <summary>
        /// The list is built on first access and then reused, so DLLs added to the folder later are
        /// not seen.
        /// </summary>
        protected IEnumerable<string> ReferenceAssemblyPaths
        {
            get
            {
                if (_referencedPaths == null)
                {
                    _referencedPaths = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").ToList();
                }
                return _referencedPaths;
            }
        }

        public void RemoveExpriedFile(string directory)
        {
            try
            {
                if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                    return;
                var files = Directory.GetFiles(directory);
                TimeSpan expired = TimeSpan.FromDays(1);
                // The default age is one day. The setting is parsed as a TimeSpan such as
                // "02:00:00"; a bad value is caught, and this directory's files are then skipped.
                var setting = ConfigurationManager.AppSettings["TempFile.Expired"];
                if (!string.IsNullOrEmpty(setting))
                    expired = TimeSpan.Parse(setting);
                // With one day, a file last written at 10:00 is deleted after 10:00 the next day.
                var expiredFiles = files.Select(f => new FileInfo(f)).Where(fi => fi.LastWriteTime.Add(expired) < DateTime.Now);
                foreach (var f in expiredFiles)
                {
                    f.Delete();
                }

            }
            catch (Exception)
            {

            }
            // This step is outside the try, so subdirectories are visited even if the file pass
            // above failed.
            var dirs = Directory.GetDirectories(directory);
            foreach (var dir in dirs)
            {
                try
                {
                    RemoveExpriedFile(dir);
                    // A subdirectory is removed only if no files remain anywhere inside it after its
                    // own cleanup; the recursive delete also clears any empty folders nested inside it.
                    if (Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length == 0)
                        Directory.Delete(dir, true);
                }
                catch (Exception)
                {

                }
            }
        }

    }
}
