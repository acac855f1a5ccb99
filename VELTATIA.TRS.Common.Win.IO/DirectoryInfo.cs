/*
 * Wraps a directory so that it can be handled the same way whether its path is short or long. When
 * a System.IO.DirectoryInfo exists, members delegate to it; when it is null, they fall back to the
 * static Directory helpers with the normalized Path kept by FileSystemInfo. Enumeration properties
 * such as Files, Directories and RecursiveFiles list the directory again on every access instead
 * of caching, and the recursive Delete overloads log failures through log4net instead of letting
 * each one stop the walk.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using log4net;

namespace VELTATIA.TRS.Common.Win.IO
{
	[DataContract]
	public class DirectoryInfo : FileSystemInfo
	{
		private readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// On Windows a path of 248 characters or more gets no System.IO object, which puts this
		/// instance in long-path mode.
		/// </summary>
		public DirectoryInfo(string path)
			: this(path.Length < 248 || !OperatingSystem.IsWindows() ? new System.IO.DirectoryInfo(path) : null, path)
		{
		}

		/// <summary>
		/// Wraps an existing System.IO object; its FullName becomes the stored path.
		/// </summary>
		internal DirectoryInfo(System.IO.DirectoryInfo directoryInfo)
			: this(directoryInfo, directoryInfo.FullName)
		{
		}

		private readonly System.IO.DirectoryInfo _directoryInfo = null;

		private DirectoryInfo(System.IO.DirectoryInfo directoryInfo, string path)
			: base(directoryInfo, path)
		{
			// Mirrors Handle with the concrete type; it is null exactly when the instance is in
			// long-path mode.
			_directoryInfo = Handle as System.IO.DirectoryInfo;
		}
        
        public DirectoryInfo Combine(string path)
        {
			
            path = path.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
            // Alternate separators become primary ones before joining, so "sub/dir" is joined as
            // "sub\dir" on Windows.
            return new DirectoryInfo(VELTATIA.TRS.Common.Win.IO.Path.Combine(FullName, path));
        }

        public FileSystemInfo Combine(string path, bool isFileName)
        {
			path = path.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
            // The flag alone decides the result type; nothing on disk is checked.
            if(isFileName) return new FileInfo(VELTATIA.TRS.Common.Win.IO.Path.Combine(FullName, path));
            return Combine(path);
        }

		public string GetRelativeName(DirectoryInfo baseDirectory)
		{
			// for security resons the absoulte path of a Uri is not contained in the URI
			// use FullName instead

			string mediaPath = this.FullName;
			string basePath = baseDirectory.FullName;

			string[] m = mediaPath.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
			string[] b = basePath.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
                      
			// get the lowest nummber of parts (min of m and b)
			int l = Math.Min(m.Length, b.Length);

			// search for similarities from left to right
			int i = 0;
            for(; i < l; i++)
            {
                // Segments are compared case-insensitively, and the loop stops at the first
                // mismatch, so i is the count of shared leading segments.
                if(string.Compare(m[i], b[i], true) != 0)
                {
                    break;
                }
            }

			// With no shared segment, or with a UNC path whose server differs (the two leading
			// empty segments match, then nothing else), the absolute path is returned.
			if(i == 0 || (i == 2 && mediaPath.StartsWith(@"\\"))) return mediaPath;

			string relativePath = "";
			// Example: this is "C:\a\b\c" and the base is "C:\a\x", so i is 2; one "../" for "x"
			// plus "b/c" gives "../b/c", always with forward slashes.
			for(int j = 0; j < b.Length - i; j++) relativePath += "../";
			relativePath += string.Join("/", m, i, m.Length - i);
			return relativePath;
            
        }        
        
        public DirectoryInfo Parent
        {
            get
            {
				if(_directoryInfo == null)
				{
					String shortPath = this.Path;

					//http://msdn.microsoft.com/library/default.asp?url=/library/en-us/fileio/fs/naming_a_file.asp
					int index = shortPath.LastIndexOfAny(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars,shortPath.Length-2);
					if(shortPath.EndsWith("\\")) index++;
					// Example: "C:\a\b" gives "C:\a", while "C:\a\b\" finds the separator at index
					// 4, then the increment keeps it, giving "C:\a\".
					shortPath = shortPath.Substring(0,index);
					return new DirectoryInfo(shortPath);
				}

				// At a root System.IO returns a null Parent, and the internal constructor then
				// throws when it reads FullName.
				return new DirectoryInfo(_directoryInfo.Parent);
            }
        }

        public FileInfo[] Files
        {
            get
            {
                ArrayList list = new ArrayList();
                // Directory.GetFiles reports errors through its out parameter, so a missing
                // directory yields an empty array here rather than an exception.
                foreach(string file in Directory.GetFiles(FullName))
                    list.Add(new FileInfo(file));

                return (FileInfo[])list.ToArray(typeof(FileInfo));
            }            
        }

        public FileSystemInfo[] FileSystemInfos
        {
            get
            {
                ArrayList list = new ArrayList();
                // Subdirectories come before files in the combined array.
                list.AddRange(Directories);
                list.AddRange(Files);
                
                return (FileSystemInfo[])list.ToArray(typeof(FileSystemInfo));
            }
        }

        public DirectoryInfo[] Directories
        {
            get
            {
                ArrayList dirs = new ArrayList();
                string[] path = Directory.GetDirectories(FullName);
				foreach(string d in path)
                    dirs.Add(new DirectoryInfo(d));
                return (DirectoryInfo[])dirs.ToArray(typeof(DirectoryInfo));
            }
        }

        public FileInfo[] RecursiveFiles
        {
            get
            {
                ArrayList files = new ArrayList();
                // Depth-first: files of this directory come before those of each subdirectory.
                files.AddRange(Files);

                foreach(DirectoryInfo d in Directories)
                    files.AddRange(d.RecursiveFiles);

                return (FileInfo[])files.ToArray(typeof(FileInfo));
            }
        }

		public void Create()
		{
			if(_directoryInfo == null)
			{
				// Long path: creating goes through the static helper, which also creates a missing
				// parent.
				Directory.CreateDirectory(this.Path);
			}
			else
			{
				_directoryInfo.Create();
			}
		}

        public void Delete(bool recursive)
        {
			if(recursive)
			{
				try
				{
					// Contents go first because the final Delete removes only an empty directory;
					// each failing file is logged and the loop continues.
					foreach (FileInfo fileInfo in Files)
					{
						try
						{
							fileInfo.Delete();
						}
						catch (Exception e)
						{
							_log.Error("Delete:recursive", e);
						}
					}
					foreach (DirectoryInfo directoryInfo in Directories)
						directoryInfo.Delete(recursive);
				}
				catch (Exception e)
				{
					_log.Error("Delete", e);
				}
			}
			
			// Runs even when the recursive pass failed, so a directory that is still non-empty
			// makes this call throw.
			Delete();
        }

		public void Delete(bool recursive, bool ignoreException)
		{
			if(recursive)
			{
				try
				{
					foreach (FileInfo fileInfo in Files)
					{
						try
						{
							// The read-only flag is cleared first so a read-only file can be
							// deleted.
							fileInfo.ReadOnly = false;
							fileInfo.Delete();
						}
						catch (Exception e)
						{
							_log.Error("Delete:recursive", e);
						}
					}
					foreach (DirectoryInfo directoryInfo in Directories)
						directoryInfo.Delete(recursive, ignoreException);
				}
				catch (Exception e)
				{
					_log.Error("Delete", e);
				}
			}

			try
			{
				// The Exists check skips a directory that is already gone, and any failure here is
				// logged, so this overload does not throw from the final delete.
				if (Exists) Delete();
			}
			catch (Exception e)
			{
				_log.Error("Delete:Exists", e);
			}
		}

		public override bool Exists
		{
			get
			{
				// Long-path mode asks the static helper, which on Windows uses FindFirstFile.
				if(Handle == null) return Directory.Exists(this.Path);
				return base.Exists;
			}
		}

		public override void Delete()
		{
			if(Handle == null)
			{
				Directory.Delete(this.Path);
			}
			else
			{
				base.Delete();
			}
		}

		/// <summary>
		/// Returns the system's temporary directory.
		/// </summary>
		public static DirectoryInfo GetTempDirectory()
		{
			string tempDirName = System.IO.Path.GetTempPath();			
			// A temp path that is 248 characters or longer on Windows would put this instance in
			// long-path mode.
			return new DirectoryInfo(tempDirName);
		}

        public DirectoryInfo CreateSubdirectory(string path)
        {
            path = path.Replace(VELTATIA.TRS.Common.Win.IO.Path.AltDirectorySeparatorChar, VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChar);
            // The result goes through Directory.CreateDirectory, which handles long paths and a
            // missing parent.
            path = VELTATIA.TRS.Common.Win.IO.Path.Combine(this.FullName, path);
            return Directory.CreateDirectory(path);
        }

        public FileInfo[] GetFiles(string searchPattern, bool recursive)
        {
            ArrayList list = new ArrayList();
            foreach (string file in Directory.GetFiles(FullName, searchPattern))
                list.Add(new FileInfo(file));

            if (recursive)
            {
                foreach (DirectoryInfo i in Directories)
                    list.AddRange(i.GetFiles(searchPattern,recursive));
            }

            return (FileInfo[])list.ToArray(typeof(FileInfo));
        }


	}
}
