using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
namespace VELTATIA.TRS.Common.Utility.Helper
{
    #region Class PathHelper
	/// <summary>
	/// Stateless apart from the separator fields; each method works only on its arguments, so one
	/// instance can be shared.
	/// </summary>
	public  sealed class PathHelper
	{
		/// <summary>
		/// Indicates the maximum lenght of a path that can be used
		/// with a filesystem where the path does not need to be
		/// a directory. This is a non-Unicode version with length 260.
		/// </summary>
		public const int MAX_PATH = 260;

		/// <summary>
		/// Indicates the maximum length of a path which is a directory. This
		/// is (MAX_PATH - 12), where 12 is the 8.3 file format length.
		/// This is now a non-Unicode version with length 248.
		/// </summary>
		public const int MAX_DIRECTORY_PATH = 248;
		private char DirectorySeparatorChar = Path.DirectorySeparatorChar;
		private char AltDirectorySeparatorChar =Path.AltDirectorySeparatorChar;
		/// <summary>
		/// Both separators, so trimming and splitting treat "\" and "/" the same.
		/// </summary>
		private char[] DirectorySeparatorChars= new []{Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar };

		public PathHelper()
		{
		
		}
		/// <summary>
		/// Combines two paths
		/// </summary>
		/// <param name="path1">path1</param>
		/// <param name="path2">path2</param>
		/// <param name="directorySeparatorChar">must be \\ or /</param>
		/// <returns></returns>
		public string Combine(string path1, string path2, char directorySeparatorChar)
		{
			// Only path1's trailing separators are trimmed, so "a\" + "b" gives "a\b" rather than
			// "a\\b"; a leading separator on path2 is kept.
			if (StringHelper.IsNullOrEmpty(path1, true))
				return path2;

			path1 = path1.TrimEnd(DirectorySeparatorChars);

			if (StringHelper.IsNullOrEmpty(path2, true))
				return path1;

			path2 = path2.TrimEnd(DirectorySeparatorChars);
			return string.Format("{0}{1}{2}", path1, directorySeparatorChar, path2);
		}

		/// <summary>
		/// Get the directory name from the path.
		/// Returns the directory path of a file path. This method effectively
		/// removes the last element of the given file path, i.e. it returns a
		/// fil path of the path of the paraent directory. Returns
		/// null if there is no last element.
		/// </summary>
		/// <param name="path">path</param>
		/// <returns></returns>
		private string GetDirectoryNameLong(string path)
		{
			if (path != null) 
			{
				CheckInvalidPathChars(path);

				// Positions before the root length are never scanned, so "C:\" or "\\server\share"
				// is not cut further.
				int root = GetRootLength(path);
				int i = path.Length;
				if (i > root) 
				{
					i = path.Length;
					if (i == root) return null;
					while (i > root && path[--i] != DirectorySeparatorChar && path[i] != AltDirectorySeparatorChar) ;
					return path.Substring(0, i);
				}
			}
			return null;
		}
		/// <summary>
		/// Get the directory name from the path.
		/// </summary>
		/// <param name="path">path</param>
		/// <returns></returns>
		public string GetDirectoryName(string path)
		{
			// Paths under MAX_PATH go to System.IO.Path; only longer ones use the hand-written
			// scan.
			if (path == null || path.Length < MAX_PATH)
			{
                // System.IO.Path returns backslashes; if the input used "/", the result is
                // switched back to "/".
                string directory = Alternate(System.IO.Path.GetDirectoryName(path), IsAlternate(path));
				return directory;
			}
			return GetDirectoryNameLong(path);
		}
		private string GetFileNameLong(string path) {
			if (path != null) {		  
				CheckInvalidPathChars(path);
				int i = path.Length;
				int length = i;
				while (--i >= 0) {
					char ch = path[i];
					// The volume separator also ends the name, so "C:file.txt" yields "file.txt".
					if (ch == DirectorySeparatorChar || ch == AltDirectorySeparatorChar || ch == Path.VolumeSeparatorChar)
						return path.Substring(i + 1, length - i - 1);  
				}
			}
			return path;
		}
		/// <summary>
		/// Get the filename (including extension) from a full path
		/// </summary>
		/// <param name="path">path</param>
		/// <returns></returns>
		public string GetFileName(string path)
		{
			if (path == null || path.Length < MAX_PATH)
			{
				return Path.GetFileName(path);
			}
			return GetFileNameLong(path);
		}
	
		private string GetFileNameWithoutExtensionLong(string path) {
			path = GetFileNameLong(path);
			if ( path != null ) {
				int i;
				// Only the last dot counts, so "a.tar.gz" becomes "a.tar".
				if ( (i = path.LastIndexOf('.')) ==-1)
					return path; // No path extension found
				else
					return path.Substring(0, i);
			}	  
			return null;
		}
		/// <summary>
		/// Return the filename without extension from a path string
		/// </summary>
		/// <param name="path">path</param>
		/// <returns></returns>
		public string GetFileNameWithoutExtension(string path)
		{
			if (path == null || path.Length < MAX_PATH)
			{
				return Path.GetFileNameWithoutExtension(path);
			}
			return GetFileNameWithoutExtensionLong(path);
		}
		private string CombineLong(string path1, string path2) {
			// Measured before the null check, so a "/" in either part makes the joining separator
			// "/".
			bool isAlternate = IsAlternate(path1) || IsAlternate(path2);
		  
			if (path1 == null || path2 == null)
				throw new ArgumentNullException((path1 == null) ? "path1" : "path2");

			CheckInvalidPathChars(path1);
			CheckInvalidPathChars(path2);

			if (path2.Length == 0)
				return path1;

			if (path1.Length == 0) 
				return path2; 
  
			// A rooted second part replaces the first, as System.IO.Path.Combine does.
			if (IsPathRootedLong(path2))
				return path2; 	  

			string trimmedPath2 = path2.TrimStart(DirectorySeparatorChars);
			char ch = path1[path1.Length - 1];
  
			// No separator is added when path1 already ends with one or with the volume separator,
			// e.g. "C:" + "x" gives "C:x".
			if ( ch != DirectorySeparatorChar && ch != AltDirectorySeparatorChar && ch != Path.VolumeSeparatorChar)
				return path1 + (isAlternate ? AltDirectorySeparatorChar : DirectorySeparatorChar) + trimmedPath2; 
		
			return path1 + trimmedPath2;
		}
		/// <summary>
		/// Returns a file path string which is a result of the concatenation of 2 file path
		/// strings. This is similar to Path.Combine except that this method works with very
		/// long file path strings ( > 260 chars).
		/// </summary>
		/// <param name="path1">path1</param>
		/// <param name="path2">path2</param>
		/// <returns></returns>
		public string Combine(string path1, string path2)
		{
			// Blank parts are handled here, so CombineLong never sees null or whitespace-only
			// input.
			if (StringHelper.IsNullOrEmpty(path1, true))
				return path2;

			if (StringHelper.IsNullOrEmpty(path2, true))
				return path1;

        return CombineLong(path1, path2);
		}
		
		private string GetExtensionLong(string path) {
			if (path == null)
				return null;
			CheckInvalidPathChars(path);
			int length = path.Length;
			int i = length;
			while (--i >= 0) {
				char ch = path[i];
				if (ch == '.') {
					// A trailing dot gives an empty extension rather than ".".
					if ( i != length - 1 )
						return path.Substring(i, length - i);
					else return string.Empty;
				}
				else if (ch == DirectorySeparatorChar || ch == AltDirectorySeparatorChar || ch == Path.VolumeSeparatorChar)
					break;
			}
			return string.Empty;
		}

		/// <summary>
		/// Length of the root: 1 for "\x", 3 for "C:\x", 2 for "C:x", and for "\\server\share\x"
		/// the index of the separator after "share".
		/// </summary>
		internal int GetRootLength(string path) {
			CheckInvalidPathChars(path);
			int i = 0;
			int length = path.Length;
			if (length >= 1 && IsDirectorySeparator(path[0])) {
				// handles UNC names and directories off current drive's root.
				i = 1;
				if (length >= 2 && IsDirectorySeparator(path[1])) {
					i = 2;
					int n = 2;
					while (i < length && (path[i] != DirectorySeparatorChar && path[i] != AltDirectorySeparatorChar || --n > 0)) i++;
				}
			}
			else if (length >= 2 && path[1] == Path.VolumeSeparatorChar) 
			{
				// handles A:\foo.
				i = 2;
				if (length >= 3 && IsDirectorySeparator(path[2])) i++;
			}

			return i;
		}

		internal bool IsDirectorySeparator(char c) {
			return c == DirectorySeparatorChar || c == AltDirectorySeparatorChar;
		}

		/// <summary>
		/// Returns the extension of a path string. This method
		/// is similar to Path.GetExtension except for the
		/// following: It returns String.Empty if the path ends with a period.
		/// It  works with long file path strings.
		/// </summary>
		/// <param name="path">path</param>
		/// <returns></returns>
		public string GetExtension(string path)
		{
			if (path == null || path.Length < MAX_PATH)
			{
				return Path.GetExtension(path);
			}
			return GetExtensionLong(path);
		}
		private bool HasExtensionLong(string path) {
			if (path != null) {
				CheckInvalidPathChars(path);
				int i = path.Length;
				while (--i >= 0) {
					char ch = path[i];
					if (ch == '.') {
						if (i != path.Length - 1)
							return true;
						else return false;
					}
					else if (ch == DirectorySeparatorChar || ch == AltDirectorySeparatorChar || ch == Path.VolumeSeparatorChar)
						break;
				}
			}
			return false;
		}
		/// <summary>
		/// Return true if a file path has an extension. This methods works
		/// with very long long file paths.
		/// </summary>
		/// <param name="path">path</param>
		/// <returns></returns>
		public bool HasExtension(string path)
		{
			if (path == null || path.Length < MAX_PATH)
			{
				return Path.HasExtension(path);
			}
			return HasExtensionLong(path);
		}
		private bool IsPathRootedLong(string path) {
			if (path != null) {
				CheckInvalidPathChars(path);
				int length = path.Length;
				// Only UNC-style and drive paths count as rooted here; a single leading separator
				// does not.
				if (path.StartsWith(@"\\") || path.StartsWith("//") ||
					(length >= 2 && path[1] == Path.VolumeSeparatorChar))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Return true a file path is rooted. A path is rooted if
		/// it is a UNC path or contains a drive path. This method accepts
		/// long file path strings above MAX_PATH (260) character limit
		/// and does invalid path character checks.
		/// </summary>
		/// <param name="path">path</param>
		/// <returns></returns>
		public bool IsPathRooted(string path)
		{
			if (path == null || path.Length < MAX_PATH)
			{
				return Path.IsPathRooted(path);
			}

			return IsPathRootedLong(path);
		}
		internal void CheckInvalidPathChars(string path) {
			for (int i = 0; i < path.Length; i++) {
				int ch =  path[i]; 
				// Rejects double quote, less-than, greater-than, pipe and control characters below
				// 32; throws on the first one found.
				if (ch == 34 || ch == 60 || ch == 62 || ch == 124 || ch < 32)
					throw new ArgumentException("Argument_InvalidPathChars");
			}
		}
		private bool IsAlternate(string path) {
			if (path == null)
				return false;
			return (path.IndexOf(AltDirectorySeparatorChar) != -1);
		}
		private string Alternate(string path, bool isAlternate) {
			// With isAlternate false the path is returned unchanged, not converted to "\".
			if (path == null || !(isAlternate)) return path;
			return path.Replace(DirectorySeparatorChar, AltDirectorySeparatorChar);
		}
		/// <summary>
		/// Performs a DOS-style File Path Canonicalization
		/// 
		/// This function will properly handle POSIX-style paths as well.  It will
		/// convert all "../" parts of the path and put it in the DOS standard
		/// directory separator
		/// 
		/// For example:
		///		x:\foo\bar\..\..\foobar\file.txt will become:
		///     x:\foobar\file.txt
		///     
		///     or
		///     
		///     x:/foo/bar/../../foobar/file.txt will become:
		///     x:\foobar\file.txt
		///     
		/// </summary>
		/// <param name="path">The path to Canonicalize</param>
		/// <param name="isAlternate">true if the resulting string uses / otherwise false</param>
		/// <returns>Canonicalized path</returns>
		public string Canonicalize(string path, bool isAlternate)
		{
			if (path == null)
				return null;

			//change all / to \
			path = path.Replace(AltDirectorySeparatorChar, DirectorySeparatorChar);
        
			// extract and store the initial slash, if it exists
			string pattern = @"^\\{1,2}"; 
			// Up to two leading separators are kept as the root, so UNC paths keep "\\" after the
			// empty segments are dropped.
			Match match = Regex.Match(path, pattern);
			string root = match.ToString();
			path = path.Substring(root.Length);
			
			ArrayList pathItems = new ArrayList();
			foreach (string pathItem in path.Split(DirectorySeparatorChar))
			{
				switch (pathItem)
				{
					case ".":	// skip .
					case "":	// skip empty
						continue;
					case "..":
						// A ".." is kept when nothing is left to remove or the last kept item is
						// itself "..", so "..\..\a" stays as it is.
						if (pathItems.Count > 0 && !Object.Equals(pathItems[pathItems.Count - 1], ".."))
							pathItems.RemoveAt(pathItems.Count - 1);
						else
							pathItems.Add("..");
						break;
					default:	// normal folder
						pathItems.Add(pathItem);
						break;
				}
			}

			string newPath = string.Join(DirectorySeparatorChar.ToString(), (string[]) pathItems.ToArray(typeof(string)));

            // An empty result becomes "." unless there was a root, e.g. "a\.." gives ".".
            newPath = (root == "" && newPath == "") ? "." : root + newPath;

            // keep the trailing DirectorySeparatorChar of a folder
		    if (path.EndsWith(DirectorySeparatorChar.ToString()))
		        newPath += DirectorySeparatorChar.ToString();
            
            return Alternate(newPath,isAlternate);
		}
		/// <summary>
		/// Resolves "." and ".." segments of a folder path on any platform and with either
		/// separator, without touching the file system. The result has one leading "\" and no
		/// trailing one, e.g. "\\Public\..\Restricted\" gives "\Restricted".
		/// </summary>
		public string NormalizeFolderPath(string path)
		{
			var segments = new List<string>();
			foreach (var segment in (path ?? string.Empty).Split('\\', '/'))
			{
				if (segment == "..")
				{
					if (segments.Count > 0) segments.RemoveAt(segments.Count - 1);
				}
				else if (segment.Length > 0 && segment != ".")
				{
					segments.Add(segment);
				}
			}
			return "\\" + string.Join("\\", segments);
		}
		/// <summary>
		/// Resolve the relative path in the path.
		/// Given Path: C:/Projects/DotNet/Tools/NAnt/.\..\Xml/../changes\..
		/// Output:     C:/Projects/DotNet/Tools
		/// </summary>
		/// <param name="path">path</param>
		/// <returns></returns>
        public string ResolveRelativePaths(string path)
        {
            // Null, empty or whitespace-only input gives ".".
            if (string.IsNullOrWhiteSpace(path))
            {
                return ".";
            }

            // Detect the alternate separator and use it in the result, if present. It's doesn't matter if
            // there is a mix of the normal and alternate separator, since NTC must support that anyway.
            char replaceChar = path.Contains(AltDirectorySeparatorChar.ToString()) ? AltDirectorySeparatorChar : DirectorySeparatorChar; 
            
            // Replace "://" with a temporary delimiter char "\u2028" to properly process UNC paths
            if (path.Contains("://"))
            {
                path = path.Replace("://", "\u2028");
            }

            // We trim the end to avoid creating an empty segment if a trailing DirectorySeparatorChar or AltDirectorySeparatorChar is appended to the end
            path = path.TrimEnd(DirectorySeparatorChars);

            string[] segments = path.Split(DirectorySeparatorChars);
            IList<string> segmentCollector = new List<string>();

            foreach (var segment in segments)
            {
                // We must skip single-period segments, as they equate to the current directory
                if (segment.Equals("."))
                {
                    // Skip single instances of "."
                    continue;
                }

                // If we've already collected at least one segment, let's look to see if we need to drop
                // a segment.
                if (segmentCollector.Count > 0)
                {
                    // Skip empty string segments. This loop does not take into account UNC paths, which are handled in the next section
                    if (segment.Length == 0)
                    {
                        // Empty segments after the first are dropped, so "a//b" becomes "a/b"; a
                        // first empty segment stays to keep a leading separator.
                        continue;
                    }

                    // If this is a double-period segment, then we need to try to remove a previous segment, as these equate 
                    // to the parent directory
                    if (segment.Equals(".."))
                    {
                        // Check to see that the previously collected segment isn't also a collected double-period segment.
                        // We don't want to remove any collected double-period segments, as those will inform any subsequent
                        // double-period segments that the preceding segment must be kept. If this double-period segments is 
                        // found, we skip adding this segment to the collector as well, as it is removing the previous
                        // segment
                        if (!segmentCollector[segmentCollector.Count - 1].Equals(".."))
                        {
                            // The removed segment and this ".." cancel out, e.g. "a/b/../c" gives
                            // "a/c".
                            segmentCollector.RemoveAt(segmentCollector.Count - 1);
                            continue; 
                        }
                    }
                }

                segmentCollector.Add(segment);
            }

            if (segmentCollector.Count == 0)
            {
                segmentCollector.Add(".");
            }
            else if (segmentCollector[0].Length == 0 && (path.StartsWith(@"\\") || path.StartsWith("//")))
            {
                // Inserts a blank segment to the front of the array in order to keep the UNC backslashes.
                segmentCollector.Insert(0, String.Empty);
            }

            // Replace our temp UNC delimiter with its preceding backslashes
            segmentCollector[0] = segmentCollector[0].Replace("\u2028", "://");

            // All separators in the output become one kind, "/" if the input had any.
            return String.Join(replaceChar.ToString(), segmentCollector.ToArray());
        }

        /// <summary>
        /// Get stream id from sourceFilePath
        /// </summary>
        /// <param name="sourceFilePath"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public string GetStreamId(string sourceFilePath, string version = "")
        {
            string streamId = string.Empty;
            try
            {
                using (System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create())
                {
                    // UTF-8 keeps every character distinct and gives the same bytes as ASCII for
                    // ASCII-only paths.
                    byte[] bufSource = Encoding.UTF8.GetBytes(sourceFilePath);
                    byte[] bufResult = md5Hash.ComputeHash(bufSource);
                    Guid fileID = new Guid(bufResult);
                    if (String.IsNullOrEmpty(version))
                        streamId = fileID.ToString() + System.IO.Path.GetExtension(sourceFilePath);
                    else
                        streamId = fileID.ToString() + "_" + version.Replace('.', '_') + System.IO.Path.GetExtension(sourceFilePath);
                }
            }
            catch { }
            return streamId;
        }

        /// <summary>
        /// Check if string is URL encoded
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public bool IsUrlEncoded(string input)
        {
            if (String.IsNullOrEmpty(input)) return false;
            // True if any "%" is followed by two hex digits anywhere in the input, e.g. "a%20b";
            // it does not check that the whole string decodes.
            return Regex.IsMatch(input, @"%[0-9A-Fa-f]{2}");
        }
	}
	#endregion
}
