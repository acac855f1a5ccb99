/*
 * Base for the file and directory wrappers. It holds an optional System.IO.FileSystemInfo handle
 * and a normalized path string: the constructor turns alternate separators into primary ones and
 * collapses "." and "..". Public members use the handle when present and otherwise read metadata
 * with FindFirstFile on UNCPath, which carries the extended-length prefix for long names.
 * Subclasses override Exists and Delete for the null-handle case.
 */
using System;
using Convert = VELTATIA.DRALEVO.Common.Win.IO.Convert;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Common.Win.IO
{
    [DataContract]
    public abstract class FileSystemInfo
    {
		/// <summary>
		/// Null means long-path mode; it is set once in the constructor and never replaced.
		/// </summary>
		protected readonly System.IO.FileSystemInfo Handle = null;

		protected readonly string Path = null;

		protected FileSystemInfo(System.IO.FileSystemInfo fileSystemInfo, string path)
		{
			Handle = fileSystemInfo;

			//resolving ".." & "."
			path = path.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
			// Collapses "." and "..". For example, "C:\a\.\b\..\c" becomes "C:\a\c". A ".." with
			// nothing before it is kept.
			string[] segments = path.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
			System.Collections.ArrayList buffer = new System.Collections.ArrayList(segments.Length);
			foreach (string segment in segments)
			{
				switch (segment)
				{
					case ".":
						continue;
					case "..":
						// A ".." that follows another kept ".." is also kept, so "..\..\a" stays
						// as it is.
						if (buffer.Count > 0 && (string)buffer[buffer.Count - 1] != "..")
						{
							buffer.RemoveAt(buffer.Count - 1);
							continue;
						}
						break;
				}
				buffer.Add(segment);
			}
			// A trailing separator leaves an empty last segment, so the rejoined path keeps it.
			this.Path = string.Join(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChar.ToString(),
				(string[])buffer.ToArray(typeof(string)));
		}

		public string FullName
		{
			get
			{
				// Without a handle this is the normalized path exactly as given, which may still
				// be relative.
				if (Handle == null) return this.Path;
				return Handle.FullName;
			}
		}

		public virtual bool Exists
		{
			get 
			{
				// Refresh is needed because System.IO caches state; with a null handle this base
				// version throws, which is why both subclasses check Handle first.
				this.Handle.Refresh();
				return this.Handle.Exists;
			}
		}
        
        private string NameLong
        {
            get
            {
                string[] s = Path.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
                string name = s[s.Length - 1];
                // With a trailing separator the last segment is empty, so "C:\a\b\" yields "b".
                if((name == null || name.Length == 0) && s.Length > 1) name = s[s.Length - 2];
                return name;
            }
        }

        public string Name
        {
            get 
            {
				if(Handle == null) return NameLong;
				return Handle.Name;
            }
        }

		public virtual void Delete()
		{
			Handle.Delete();
		}

		internal string UNCPath
		{
			get
			{
				return Convert.ToLongFileName(this.Path);
			}
		}

        private DateTime CreationTimeLong
        {
            get
            {
                Win32Native.WIN32_FIND_DATA findFileData = new Win32Native.WIN32_FIND_DATA();
                IntPtr findHandle = Win32Native.FindFirstFile(UNCPath, findFileData);
				// A failed find throws; after a failure with error code 0 the zeroed find data is
				// used.
				if (findHandle == Win32Native.INVALID_HANDLE_VALUE)
				{
					int lastError = Marshal.GetLastWin32Error();
					if (lastError != 0) throw Convert.ToException(lastError);
				}
                Win32Native.FindClose(findHandle);
				// Each half is cast through uint so the low 32 bits are not sign-extended; the
				// combined value is UTC file time, converted to local time.
				long fileTimeUtc = ((long)(uint)findFileData.ftCreationTime_dwHighDateTime << 32) | ((uint)findFileData.ftCreationTime_dwLowDateTime);
                return DateTime.FromFileTimeUtc(fileTimeUtc).ToLocalTime();
            }
        }

        public DateTime CreationTime
        {
            get 
            {
				if(Handle == null) return CreationTimeLong;
				return Handle.CreationTime;
            }
        }

        private DateTime LastWriteTimeLong
        {
            get
            {
                Win32Native.WIN32_FIND_DATA findFileData = new Win32Native.WIN32_FIND_DATA();
                IntPtr findHandle = Win32Native.FindFirstFile(UNCPath, findFileData);
				if (findHandle == Win32Native.INVALID_HANDLE_VALUE)
				{
					int lastError = Marshal.GetLastWin32Error();
					if (lastError != 0) throw Convert.ToException(lastError);
				}
                Win32Native.FindClose(findHandle);
				long fileTimeUtc = ((long)(uint)findFileData.ftLastWriteTime_dwHighDateTime << 32) | ((uint)findFileData.ftLastWriteTime_dwLowDateTime);
                return DateTime.FromFileTimeUtc(fileTimeUtc).ToLocalTime();
            }
        }
        public DateTime LastWriteTime
        {
            get 
            {
				if(Handle == null) return LastWriteTimeLong;
				return Handle.LastWriteTime;
            }
        }

        public string Volume
        {
            get
            {
                // The search starts at index 2 to skip a drive's "C:" or a UNC path's leading
                // backslashes: "C:\a\b" gives "C:", and "\\srv\share\x" gives "\\srv".
                int volumeEnd = FullName.IndexOfAny(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars, 2);
                return volumeEnd < 0 ? FullName : FullName.Substring(0, volumeEnd);
            }
        }

        public string FullNameWithoutVolume
        {
            // The remainder after the volume keeps its leading separator, e.g. "\a\b" for
            // "C:\a\b".
            get { return FullName.Substring(Volume.Length); }
        }
    }
}
