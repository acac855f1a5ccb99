/*
 * Presents one file as a FileSystemInfo, using either a wrapped System.IO.FileInfo or, when that
 * handle is null, the File helpers and Win32Native lookups on the normalized Path. Size,
 * extension, attributes and streams each check _fileInfo and choose the route. Checksum and
 * GetChecksum read the file through OpenRead, so they work on long paths too.
 */
using System;
using Convert = VELTATIA.DRALEVO.Common.Win.IO.Convert;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using VELTATIA.TRS.Common.Security.Cryptography;

namespace VELTATIA.TRS.Common.Win.IO
{
    /// <summary>
    /// File wrapper. On Windows the public string constructor passes a null handle, so every path goes
    /// through the long-path helpers; elsewhere (no kernel32) System.IO serves every path.
    /// </summary>
    [DataContract]
    public class FileInfo : FileSystemInfo
    {
        /// <summary>
        /// On Windows even a short path gets a null handle; elsewhere the System.IO object is built
        /// from the path.
        /// </summary>
        public FileInfo(string path) : this(OperatingSystem.IsWindows() ? null : new System.IO.FileInfo(path), path)
        {
        }

		/// <summary>
		/// Wrapping an existing System.IO.FileInfo keeps the System.IO route even on Windows.
		/// </summary>
		public FileInfo(System.IO.FileInfo file) : this(file, file.FullName)
		{			
		}

		private FileInfo(System.IO.FileInfo file, string path) : base(file, path)
		{
		}
        
		private System.IO.FileInfo _fileInfo
		{
			// The cast is exact because every constructor passes either null or a
			// System.IO.FileInfo.
			get { return (System.IO.FileInfo)this.Handle; }
		}

        public DirectoryInfo Directory
        {
            get 
            {
				// The parent directory is built from the normalized Path, so it is long-path aware
				// too.
				if(_fileInfo == null) return new DirectoryInfo(VELTATIA.TRS.Common.Win.IO.Path.GetDirectoryName(this.Path));
				return new DirectoryInfo(_fileInfo.Directory);
            }
        }

        public string RelativePathTo(FileInfo reference)
        {
            string relative = "";
            // Each segment after the first in the reference adds one "../"; for reference
            // "a\b\c.txt" (3 segments) the result is "../../" followed by this file's Path
            // unchanged.
            int depthReference = reference.Path.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars).Length;
            for (int i = 1; i < depthReference; i++)
                relative += "../";
            relative += this.Path;
            return relative;
        }
		
		public virtual string Checksum
		{
			get 
			{
				if(!this.Exists) return null;

				// Returns null for a missing file instead of throwing.
				return new Crypto().GetMD5(OpenRead());
			}
		}

		public virtual string GetChecksum(string hashName)
		{
			if(!this.Exists) return null;
			if(string.IsNullOrEmpty(hashName)) return null;

			// Dashes are removed from the name first, so "SHA-256" is looked up as "SHA256"; an
			// unknown name makes Create return null and the method returns null.
			using(System.Security.Cryptography.HashAlgorithm hasher = System.Security.Cryptography.HashAlgorithm.Create(hashName.Replace("-", "")))
			{
				if(hasher == null) return null;
				// Compute the hash of the fileStream.
				byte[] hash;
				// The stream is disposed right after hashing, before the hex string is built.
				using(FileStream stream = OpenRead()) hash = hasher.ComputeHash(stream);
				// Encode the hash as lowercase hexadecimals without dashes.
				return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
			}			
		}

        public string Text
        {
            get
            {
                // Reads the whole file into memory on every access.
                using(StreamReader sr = OpenText())
                {
                    return sr.ReadToEnd();
                }
            }
        }

        public long Length
        {
            get
            {
                if(_fileInfo == null)
                {
                    Win32Native.WIN32_FIND_DATA findFileData = new Win32Native.WIN32_FIND_DATA();
                    // FindFirstFile on the prefixed name reads the size without opening the file.
                    IntPtr findHandle = Win32Native.FindFirstFile(UNCPath, findFileData);
					if (findHandle == Win32Native.INVALID_HANDLE_VALUE)
					{
						int lastError = Marshal.GetLastWin32Error();
						if (lastError != 0) throw Convert.ToException(lastError);
					}
                    Win32Native.FindClose(findHandle);
                    // The size comes in two 32-bit halves: high 1 and low 16 combine to
                    // 4294967312.
                    return (((long)findFileData.nFileSizeHigh) << 32) | (findFileData.nFileSizeLow & 0xFFFFFFFF);
                }
                return _fileInfo.Length;
            }
        }

        public string Extension
        {
			get
			{
				if(_fileInfo == null) return VELTATIA.TRS.Common.Win.IO.Path.GetExtension(this.Path);
				return _fileInfo.Extension;
			}                
        }

        public StreamWriter CreateText()
        {
            // The folder is created if needed and an existing file is deleted before the new one
            // is created.
            if(!Directory.Exists) Directory.Create();
            if(this.Exists) Delete();
			if(_fileInfo == null) return File.CreateText(this.Path);
			return _fileInfo.CreateText();
        }

        public StreamReader OpenText()
        {
			if(_fileInfo == null) return File.OpenText(this.Path);
			return _fileInfo.OpenText();
        }

		public override bool Exists
		{
			get
			{
				// Long-path mode asks File.Exists, which picks System.IO or FindFirstFile by
				// length.
				if(Handle == null) return File.Exists(this.Path);
				return base.Exists;
			}
		}

		public override void Delete()
		{
			if(Handle == null)
			{
				File.Delete(this.Path);
			}
			else
			{
				base.Delete();
			}
		}

        public FileStream OpenRead()
        {
			if(_fileInfo == null) return File.OpenRead(this.Path);
			return _fileInfo.OpenRead();
        }

        public string FileNameWithoutExtension
        {
            get
            {
                return VELTATIA.TRS.Common.Win.IO.Path.GetFileNameWithoutExtension(FullName);
            }
        }

        public bool ReadOnly
        {
            get
            {
                // Only the ReadOnly bit is tested; the other attributes are masked away.
                return FileAttributes.ReadOnly == ((FileAttributes.ReadOnly) & (_fileInfo == null ? File.GetAttributes(this.Path) : _fileInfo.Attributes));
            }
            set
            {
				if(_fileInfo == null)
				{
					// Read-modify-write keeps every other attribute unchanged while only the
					// ReadOnly bit is toggled.
					FileAttributes attributes = File.GetAttributes(this.Path);
					if(value) attributes |= FileAttributes.ReadOnly;
					else attributes &= ~FileAttributes.ReadOnly; 
					File.SetAttributes(this.Path, attributes);
				}
				else
				{
					if(value) _fileInfo.Attributes |= FileAttributes.ReadOnly;
					else _fileInfo.Attributes &= ~FileAttributes.ReadOnly; 
				}
            }
        }

        public int Depth
        {
            get
            {
                // Counts path segments, so "C:\a\b.txt" has depth 3.
                return FullName.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars).Length;
            }
        }
    }
}
