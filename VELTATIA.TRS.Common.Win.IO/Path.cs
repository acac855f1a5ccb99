// File: Path.cs
namespace VELTATIA.TRS.Common.Win.IO
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using VELTATIA.TRS.Common.Utility.Helper;

    /// <summary>
    /// 提供检查、更改路径的静态方法，支持长度达到或超过 MAX_PATH 的路径。
    /// </summary>
    [DataContract]
    public sealed class Path
    {
        /// <summary>
        /// 该常量指名路径长度最大为260字节。
        /// </summary>
        public const int MAX_PATH = 260;

        /// <summary>
        /// 该常量指名指定子目录的路径长度最大为248字节。
        /// </summary>
        public const int MAX_DIRECTORY_PATH = 248;

        /// <summary>
        /// 存储用于分割路径字符串中的目录名的字符的静态只读字段。
        /// </summary>
        public static readonly char DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;

        /// <summary>
        /// 存储用于分割路径字符串中的目录名的字符的静态只读字段。
        /// </summary>
        public static readonly char AltDirectorySeparatorChar = System.IO.Path.AltDirectorySeparatorChar;

        /// <summary>
        /// 存储用于分割路径字符串中的目录名的第一个字符和第二个字符的静态字段。该字段为只读。
        /// </summary>
        public static readonly char[] DirectorySeparatorChars = new char[] { DirectorySeparatorChar, AltDirectorySeparatorChar };

        /// <summary>
        /// 初始化<see cref="Path" /> <see cref="Path"/>类的新实例。
        /// </summary>
        /// <exception cref="System.NotSupportedException">总是抛出该异常</exception>      
        private Path()
        {
            // Always throws, so a call to this constructor never yields an instance.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 检索给定指定字符的所有路径的目录信息。
        /// </summary>
        /// <param name="path">路径</param>
        /// <exception cref="System.ArgumentException">参数里面是否含有非法字符?</exception>
        /// <returns>	
        /// 包含目录信息的路径字符串；如果 path 表示根目录或为 null，则返回 null。
        /// </returns>
        private static string GetDirectoryNameLong(string path)
        {
            if (path != null)
            {
                // Throws ArgumentException for a quote, '<', '>', '|' or control character before
                // any splitting is done.
                CheckInvalidPathChars(path);
                // The root is kept whole: for "C:\a" the root length is 3, so the result is "C:\"
                // and never cuts into the drive or a UNC \\server\share prefix.
                int num = GetRootLength(path);
                int length = path.Length;
                if (length > num)
                {
                    length = path.Length;
                    if (length == num)
                    {
                        return null;
                    }
                    // Walks back from the end to the last separator past the root, counting '\'
                    // even off Windows; for "C:\a\b" it stops at index 4 and returns "C:\a",
                    // without the separator.
                    while ((length > num) && !IsDirectorySeparator(path[--length]))
                    {
                    }
                    return path.Substring(0, length);
                }
            }
            // Reached for null and when the path is only its root, such as "C:\" or "\\srv\sh".
            return null;
        }

        /// <summary>
        /// 检索给定指定字符的所有路径的目录信息。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// 包含目录信息的路径字符串；如果 path 表示根目录或为 null，则返回 null。
        /// </returns>
        public static string GetDirectoryName(string path)
        {
            // Paths shorter than MAX_PATH go to System.IO.Path; those of 260 characters or more
            // use the Long variants, and so do paths with '\' off Windows, where System.IO.Path
            // does not split at '\'. GetFileName, GetFileNameWithoutExtension, GetExtension and
            // HasExtension split by length alone, with each '\' taken as '/'.
            if ((path == null) || ((path.Length < MAX_PATH) && (OperatingSystem.IsWindows() || (path.IndexOf('\\') == -1))))
            {
                string str = System.IO.Path.GetDirectoryName(path);
                // System.IO may give the result with DirectorySeparatorChar; when the input held
                // any '/', Alternate turns those back into '/', so "a/b/c" yields "a/b".
                return Alternate(str, IsAlternate(path));
            }
            // The long variant returns a plain substring, so the input's own separators are kept
            // and no Alternate step is needed.
            return GetDirectoryNameLong(path);
        }

        /// <summary>
        /// 检索指定的路径字符串的最后一段（包括文件扩展名）。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// path 的最后一段（包括文件扩展名）。
        /// </returns>
        private static string GetFileNameLong(string path)
        {
            if (path != null)
            {
                CheckInvalidPathChars(path);
                int startIndex = path.Length;
                int num2 = startIndex;
                // Scans backward for the last '/', platform separator or VolumeSeparatorChar; the
                // public caller has already turned each '\' into '/', so "x\y\name.txt" gives
                // "name.txt".
                while (--num2 >= 0)
                {
                    char ch = path[num2];
                    if (((ch == DirectorySeparatorChar) || (ch == AltDirectorySeparatorChar)) || (ch == System.IO.Path.VolumeSeparatorChar))
                    {
                        // Takes the characters after the separator; a path ending in a separator
                        // yields an empty string.
                        return path.Substring(num2 + 1, (startIndex - num2) - 1);
                    }
                }
            }
            // Returns the input unchanged when it is null or has no separator, the whole string
            // then being the file name.
            return path;
        }

        /// <summary>
        /// 检索指定的路径字符串的最后一段（包括文件扩展名）。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// path 的最后一段（包括文件扩展名）。
        /// </returns>
        public static string GetFileName(string path)
        {
            // Turning '\' into AltDirectorySeparatorChar makes '\' split segments on every
            // platform, since both System.IO and the long variant treat '/' as a separator.
            path = path?.Replace('\\', AltDirectorySeparatorChar);
            if ((path == null) || (path.Length < MAX_PATH))
            {
                return System.IO.Path.GetFileName(path);
            }
            return GetFileNameLong(path);
        }

        /// <summary>
        /// 检索指定的路径字符串的最后一段（不包括文件扩展名）。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// path 的最后一段（不包括扩展名）。
        /// </returns>
        private static string GetFileNameWithoutExtensionLong(string path)
        {
            path = GetFileNameLong(path);
            if (path != null)
            {
                int length;
                // Cuts at the last '.', so "archive.tar.gz" gives "archive.tar", ".profile" gives
                // an empty string and "readme" comes back whole.
                if ((length = path.LastIndexOf('.')) == -1)
                {
                    return path;
                }
                return path.Substring(0, length);
            }
            return null;
        }

        /// <summary>
        /// 检索指定的路径字符串的最后一段（不包括扩展名）。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// path 的最后一段（不包括扩展名）。
        /// </returns>
        public static string GetFileNameWithoutExtension(string path)
        {
            // Same '\' to '/' step as GetFileName, applied before the length test so both branches
            // see the same string.
            path = path?.Replace('\\', AltDirectorySeparatorChar);
            if ((path == null) || (path.Length < MAX_PATH))
            {
                return System.IO.Path.GetFileNameWithoutExtension(path);
            }
            return GetFileNameWithoutExtensionLong(path);
        }

        /// <summary>
        /// 组合两个路径字符串。
        /// </summary>
        /// <param name="path1">基础路径</param>
        /// <param name="path2">需要添加路径</param>
        /// <returns>	
        /// 组合后的路径。
        /// </returns>
        private static string CombineLong(string path1, string path2)
        {
            // Computed before the null check because IsAlternate accepts null; if either input has
            // '/', a separator added below is '/' as well.
            bool isAlternate = IsAlternate(path1) || IsAlternate(path2);
            if ((path1 == null) || (path2 == null))
            {
                // Null path1 is reported first when both are null.
                throw new ArgumentNullException((path1 == null) ? "path1" : "path2");
            }
            CheckInvalidPathChars(path1);
            CheckInvalidPathChars(path2);
            // An empty side returns the other unchanged, without adding a separator.
            if (path2.Length == 0)
            {
                return path1;
            }
            if (path1.Length == 0)
            {
                return path2;
            }
            // A rooted path2 (leading \\ or //, or a drive letter such as "D:x") replaces path1
            // entirely; a single leading separator does not count as rooted here.
            if (IsPathRootedLong(path2))
            {
                return path2;
            }
            // Leading separators of path2 are dropped, so on Windows "C:\a" plus "\b" gives
            // "C:\a\b" rather than a doubled separator.
            path2 = path2.TrimStart(DirectorySeparatorChars);
            char ch = path1[path1.Length - 1];
            // No separator is inserted after a trailing separator or VolumeSeparatorChar, so on
            // Windows "C:" plus "x" gives "C:x".
            if (((ch != DirectorySeparatorChar) && (ch != AltDirectorySeparatorChar)) && (ch != System.IO.Path.VolumeSeparatorChar))
            {
                // Example: "a/b" plus "c" gives "a/b/c" because path1 holds '/'; "a" plus "c"
                // joins them with DirectorySeparatorChar.
                return (path1 + (isAlternate ? AltDirectorySeparatorChar : DirectorySeparatorChar) + path2);
            }
            return (path1 + path2);
        }

        /// <summary>
        /// 组合两个路径字符串。
        /// </summary>
        /// <param name="path1">基础路径</param>
        /// <param name="path2">需要添加路径</param>
        /// <returns>	
        /// 组合后的路径。
        /// </returns>
        public static string Combine(string path1, string path2)
        {
            // When the IsNullOrEmpty helper, called with true, reports one side, the other is
            // returned as is and no character check runs on it.
            if (path1.IsNullOrEmpty(true))
            {
                return path2;
            }
            if (path2.IsNullOrEmpty(true))
            {
                return path1;
            }
            int num = (path1 == null) ? 0 : path1.Length;
            int num2 = (path2 == null) ? 0 : path2.Length;
            // Every length goes to CombineLong; unlike the other public methods there is no
            // MAX_PATH split and System.IO.Path.Combine is never called.
            return CombineLong(path1, path2);
        }

        /// <summary>
        /// 返回指定路径字符串的扩展名。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// 包括句点“.”的路径字符串的扩展名；如果 path 为 null，则为 null；如果 path 不包括扩展名，则为 String.Empty。
        /// </returns>
        private static string GetExtensionLong(string path)
        {
            if (path == null)
            {
                return null;
            }
            CheckInvalidPathChars(path);
            int length = path.Length;
            int startIndex = length;
            // Scans backward and stops at the first '.' or separator met, so only the last segment
            // is searched: "a.tar.gz" gives ".gz", "dir.d/file" gives an empty string.
            while (--startIndex >= 0)
            {
                char ch = path[startIndex];
                if (ch == '.')
                {
                    if (startIndex != (length - 1))
                    {
                        // The result includes the leading '.'.
                        return path.Substring(startIndex, length - startIndex);
                    }
                    // A trailing '.' counts as no extension, so "file." gives an empty string.
                    return string.Empty;
                }
                if (((ch == DirectorySeparatorChar) || (ch == AltDirectorySeparatorChar)) || (ch == System.IO.Path.VolumeSeparatorChar))
                {
                    break;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取路径的根目录的长度。
        /// </summary>
        /// <param name="path">指定路径</param>
        /// <exception cref="System.ArgumentException">参数里面是否含有非法字符?</exception>
        /// <returns>
        /// 路径的根目录的长度，如果path中不含根目录则为0.
        /// </returns>
        internal static int GetRootLength(string path)
        {
            // Requires a non-null path; for null the foreach in the character check throws
            // NullReferenceException.
            CheckInvalidPathChars(path);
            int num = 0;
            int length = path.Length;
            if ((length >= 1) && IsDirectorySeparator(path[0]))
            {
                num = 1;
                // Two leading separators mark a UNC root, which runs through the server and share
                // names.
                if ((length >= 2) && IsDirectorySeparator(path[1]))
                {
                    num = 2;
                    int num3 = 2;
                    // num3 counts separators after the opening pair: the first is stepped over,
                    // the second ends the root; for "\\srv\sh\x" the loop stops at index 8, so the
                    // root is "\\srv\sh".
                    while ((num < length) && (!IsDirectorySeparator(path[num]) || (--num3 > 0)))
                    {
                        num++;
                    }
                }
            }
            else if ((length >= 2) && (path[1] == System.IO.Path.VolumeSeparatorChar))
            {
                // A drive letter gives 2 for "C:", or 3 when a separator follows, as in "C:\".
                num = 2;
                if ((length >= 3) && IsDirectorySeparator(path[2]))
                {
                    num++;
                }
            }
            // A single leading separator gives 1; a relative path such as "a\b" gives 0.
            return num;
        }

        /// <summary>
        /// 判断路径是否路径分割线
        /// </summary>       
        /// <param name="c">路径</param>       
        /// <returns>
        /// 返回路径是否路径分割线
        /// </returns>
        internal static bool IsDirectorySeparator(char c)
        {
            // '\' separates as on Windows, also off Windows, where both fields are '/'.
            return ((c == DirectorySeparatorChar) || (c == AltDirectorySeparatorChar) || (c == '\\'));
        }

        /// <summary>
        /// 返回指定路径字符串的扩展名。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// 包括句点“.”的路径字符串的扩展名；如果 path 为 null，则为 null；如果 path 不包括扩展名，则为 String.Empty。
        /// </returns>
        public static string GetExtension(string path)
        {
            // Same '\' to '/' step as GetFileName, so an extension is never read from a directory
            // segment written with '\'.
            path = path?.Replace('\\', AltDirectorySeparatorChar);
            if ((path == null) || (path.Length < MAX_PATH))
            {
                return System.IO.Path.GetExtension(path);
            }
            return GetExtensionLong(path);
        }

        /// <summary>
        /// 获取该指定路径字符串是否包括文件的扩展名。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// 路径包括该扩展名，则为 true；否则为 false。
        /// </returns>
        private static bool HasExtensionLong(string path)
        {
            if (path != null)
            {
                CheckInvalidPathChars(path);
                int startIndex = path.Length;
                while (--startIndex >= 0)
                {
                    char ch = path[startIndex];
                    // Mirrors GetExtensionLong: true only when the last segment has a '.' that is
                    // not its final character, so "a.b" is true while "a." and "dir.x/a" are
                    // false.
                    if (ch == '.')
                    {
                        if (startIndex != (path.Length - 1))
                        {
                            return true;
                        }
                        return false;
                    }
                    if (((ch == DirectorySeparatorChar) || (ch == AltDirectorySeparatorChar)) || (ch == System.IO.Path.VolumeSeparatorChar))
                    {
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 获取该指定路径字符串是否包括文件的扩展名。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// 路径包括该扩展名，则为 true；否则为 false。
        /// </returns>
        public static bool HasExtension(string path)
        {
            path = path?.Replace('\\', AltDirectorySeparatorChar);
            if ((path == null) || (path.Length < MAX_PATH))
            {
                return System.IO.Path.HasExtension(path);
            }
            return HasExtensionLong(path);
        }

        /// <summary>
        /// 获取指定的编译的相对路径或绝对路径。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// 是绝对路径，判断为 true; 否则为 false。
        /// </returns>
        private static bool IsPathRootedLong(string path)
        {
            if (path != null)
            {
                CheckInvalidPathChars(path);
                int length = path.Length;
                // Only a double leading separator or a drive letter at index 1 counts; "\a" is not
                // rooted here, though System.IO.Path.IsPathRooted on Windows treats it as rooted,
                // so the answer for such a path depends on whether it reaches 260 characters.
                if ((path.StartsWith(@"\\") || path.StartsWith("//")) || ((length >= 2) && (path[1] == System.IO.Path.VolumeSeparatorChar)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取指定的编译的相对路径或绝对路径。
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>	
        /// 是绝对路径，判断为 true; 否则为 false。
        /// </returns>
        public static bool IsPathRooted(string path)
        {
            // Unlike the other public methods, '\' is not turned into '/' here, so off Windows a
            // leading '\' below 260 characters is judged by System.IO as it stands.
            if ((path == null) || (path.Length < MAX_PATH))
            {
                return System.IO.Path.IsPathRooted(path);
            }
            return IsPathRootedLong(path);
        }

        /// <summary>
        /// 检查路径中是否含有无效的字符
        /// </summary>
        /// <param name="path">路径</param>
        /// <exception cref="System.ArgumentException">参数 path 含有无效的字符会抛出该异常</exception>
        internal static void CheckInvalidPathChars(string path)
        {
            // Each char is read as its code; the cases reject '"', '<', '>' and '|', and the
            // default rejects any code below 0x20, such as tab or NUL.
            foreach (int num in path)
            {
                switch (num)
                {
                    case 0x22:
                    case 60:
                    case 0x3e:
                    case 0x7c:
                        // break leaves the switch and falls to the throw; continue in the default
                        // case skips the throw for allowed characters.
                        break;

                    default:
                        if (num < 0x20)
                        {
                            break;
                        }
                        continue;
                }
                // The message is this literal key, not a resolved resource text.
                throw new ArgumentException("Argument_InvalidPathChars");
            }
        }

        /// <summary>
        /// 判断路径中斜杠是否又右斜杠
        /// </summary>
        /// <param name="path">路径</param>      
        /// <returns>
        /// 路径是否右斜杠
        /// </returns>
        private static bool IsAlternate(string path)
        {
            if (path == null)
            {
                return false;
            }

            // Only '/' is looked for; a path using '\' alone returns false.
            return (path.IndexOf(AltDirectorySeparatorChar) != -1);
        }

        /// <summary>
        /// 将路径分割是反斜杠改为右斜杠
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="isAlternate">是否右斜杠</param>
        /// <returns>
        /// 路径
        /// </returns>
        private static string Alternate(string path, bool isAlternate)
        {
            if ((path == null) || !isAlternate)
            {
                return path;
            }

            // Turns each DirectorySeparatorChar into '/'; off Windows both are '/', so the result
            // equals the input.
            return path.Replace(DirectorySeparatorChar, AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Remove unnecessary .\, ./, and redundant separators from the path
        /// 去除多余路径
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="isAlternate">是否右斜杠</param>
        /// <returns>
        /// 过滤后的路径
        /// </returns>                
        public static string Canonicalize(string path, bool isAlternate = false)
        {
            if (path == null)
            {
                return null;
            }

            // Required in order to correctly evaluate the .. directory
            path = path.Replace(AltDirectorySeparatorChar, DirectorySeparatorChar);

            // get path prefix (one or two leading backslashes, or nothing)       
            string pathRegEx = @"^\\{1,2}";
            // The match is one or two leading '\' or empty; it is set aside and put back in front,
            // so "\\srv\a\..\b" keeps its "\\" and gives "\\srv\b".
            string prefix = Regex.Match(path, pathRegEx).ToString();
            path = path.Substring(prefix.Length);

            // Holds the kept segments; ".." entries stay only at the bottom, where nothing is left
            // for them to cancel.
            ArrayList stack = new ArrayList();

            foreach (string dir in path.Split(DirectorySeparatorChar))
            {
                switch (dir)
                {
                    // Empty segments from doubled separators and "." are dropped, so "a\\.\b"
                    // becomes "a\b".
                    case ".":
                    case "":
                        break;
                    case "..":
                        // A ".." removes the previous name, and with nothing to remove it is kept:
                        // "a\..\..\c" gives "..\c". A drive such as "C:" is an ordinary segment
                        // here, so "C:\.." gives ".".
                        if (stack.Count > 0 && !stack[stack.Count - 1].Equals(".."))
                            stack.RemoveAt(stack.Count - 1);
                        else
                            stack.Add("..");
                        break;
                    default:
                        stack.Add(dir);
                        break;
                }
            }

            // Joins with DirectorySeparatorChar, so on Windows the result uses '\' until Alternate
            // runs.
            string rPath = String.Join(DirectorySeparatorChar.ToString(), (string[])stack.ToArray(typeof(string)));

            // A result that cancels to nothing, such as "a\..", becomes "."; with a prefix, "\\"
            // alone is returned.
            rPath = (prefix == "" && rPath == "") ? "." : prefix + rPath;

            // preserve ending path separator since this is
            // semantic in some cases
            if (path.EndsWith(DirectorySeparatorChar.ToString()))
                rPath += DirectorySeparatorChar;

            // convert backslashes to forward slashes, if required
            return Alternate(rPath, isAlternate);
        }

        /// <summary>
        /// 解析相对路径
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>相对路径</returns>
        public static string ResolveRelativePaths(string path)
        {
            const string protocolPattern = "://";
            // A single placeholder character hides each "://" so the scheme's slashes are not
            // split; only the first resolved segment gets "://" back.
            const string protocolReplacement = "\u2028";

            if (string.IsNullOrWhiteSpace(path))
            {
                // Null, empty or whitespace-only input resolves to the current directory.
                return ".";
            }

            // The output separator is '/' if the input holds any '/', otherwise the platform
            // separator, so mixed input comes back all '/'.
            char separator = path.Contains(AltDirectorySeparatorChar.ToString()) ? AltDirectorySeparatorChar : DirectorySeparatorChar;

            // Replace any instances of '://' with a neutral character.
            if (path.Contains(protocolPattern))
            {
                path = path.Replace(protocolPattern, protocolReplacement);
            }

            // Trailing separators are dropped, so "a/b/" gives "a/b"; unlike Canonicalize no
            // trailing separator is kept.
            path = path.TrimEnd(DirectorySeparatorChars);

            // Resolve the relative path elements.
            string[] parts = path.Split(DirectorySeparatorChars);
            IList<string> resolved = new List<string>();
            foreach (string part in parts)
            {
                // A "." segment is always skipped, wherever it is.
                if (part.Equals("."))
                {
                    continue;
                }

                // While nothing is kept yet, a part is added as is: a leading empty part keeps the
                // root, as in "/a" giving ["", "a"], and a leading ".." is kept, as in "../x".
                if (resolved.Count > 0)
                {
                    if (part.Length == 0)
                    {
                        continue;
                    }

                    if (part.Equals(".."))
                    {
                        // A ".." removes the previous kept part unless it is itself ".."; that
                        // part may be the leading empty root, so "/a/../.." ends with nothing
                        // kept.
                        if (!resolved[resolved.Count - 1].Equals(".."))
                        {
                            resolved.RemoveAt(resolved.Count - 1);
                            continue;
                        }
                    }
                }

                resolved.Add(part);
            }

            // When every part cancels, as in "a/..", the result is ".".
            if (resolved.Count == 0)
            {
                resolved.Add(".");
            }
            else
            {
                if (resolved[0].Length == 0)
                {
                    // For a UNC start the second leading empty part was skipped in the loop, so
                    // one is put back and "//srv/a" joins to "//srv/a" again.
                    if (path.StartsWith(@"\\") || path.StartsWith("//"))
                    {
                        resolved.Insert(0, string.Empty);
                    }
                }
            }

            // Restore any protocol patterns.        
            resolved[0] = resolved[0].Replace(protocolReplacement, protocolPattern);
            return string.Join(separator.ToString(), resolved.ToArray());
        }
    }


}
