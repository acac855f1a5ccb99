/*
 * Handles file operations for short and long paths. Most methods check the path length against 260
 * and on Windows send longer paths through Kernel32 or Win32Native calls using names from
 * Convert.ToLongFileName; the Open overloads fill in default access, sharing and buffer size step
 * by step until the private Open calls CreateFile. Native failures read Marshal.GetLastWin32Error
 * and throw what Convert.ToException builds. Several members always delegate to System.IO whatever
 * the length.
 */
using System;
using Convert = VELTATIA.DRALEVO.Common.Win.IO.Convert;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Serialization;
using Microsoft.Win32.SafeHandles;

namespace VELTATIA.TRS.Common.Win.IO
{
	[DataContract]
	public class File
	{
		/// <summary>
		/// 0x1000 is 4096 bytes, the buffer size used for streams over long-path handles.
		/// </summary>
		private const int DefaultBufferSize = 0x1000;

		public static StreamWriter AppendText(string path)
		{
			return System.IO.File.AppendText(path);
		}

		public static void Copy(string sourceFileName, string destFileName)
		{
			// Both names must be under 260 characters for System.IO; if either is longer, the
			// long-path overload runs with overwrite false.
			if((sourceFileName.Length < 260 && destFileName.Length < 260) || !OperatingSystem.IsWindows())
			{
				System.IO.File.Copy(sourceFileName, destFileName);
			}
			else
				Copy(sourceFileName, destFileName, false);
		}

		public static void Copy(string sourceFileName, string destFileName, bool overwrite)
		{
			if((sourceFileName.Length < 260 && destFileName.Length < 260) || !OperatingSystem.IsWindows())
			{
				System.IO.File.Copy(sourceFileName, destFileName, overwrite);
			}
			else if(!Kernel32.CopyFile(Convert.ToLongFileName(sourceFileName), Convert.ToLongFileName(destFileName), !overwrite))
			{
				int lastError = Marshal.GetLastWin32Error();
				if(lastError != 0) throw Convert.ToException(lastError);
			}
		}

		public static FileStream Create(string path)
		{
			// create folder if it doesn't already exists.
			string dir = Path.GetDirectoryName(path);
			// The parent folder is created first; System.IO.File.Create would otherwise fail on a
			// missing directory.
			if(!Directory.Exists(dir))
				Directory.CreateDirectory(dir);	

			if(path.Length < 260 || !OperatingSystem.IsWindows())
				return System.IO.File.Create(path);
			else
				return Create(path, DefaultBufferSize);
		}

		public static FileStream Create(string path, int bufferSize)
		{
			// create folder if it doesn't already exists.
			string dir = Path.GetDirectoryName(path);
			if(!Directory.Exists(dir))
				Directory.CreateDirectory(dir);	

			if(path.Length < 260 || !OperatingSystem.IsWindows())
				return System.IO.File.Create(path, bufferSize);
			else
				return Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None, bufferSize);
		}

		public static StreamWriter CreateText(string path)
		{
			// Unlike Create, this does not create a missing parent folder.
			if(path.Length < 260 || !OperatingSystem.IsWindows())
				return System.IO.File.CreateText(path);
			else
				return new StreamWriter(Open(path, FileMode.Create, FileAccess.Write, FileShare.Read));
		}

		public static void Delete(string path)
		{
			if(path.Length < 260 || !OperatingSystem.IsWindows())
			{
				System.IO.File.Delete(path);
			}
			else if(!Kernel32.DeleteFile(Convert.ToLongFileName(path)))
			{
				int lastError = Marshal.GetLastWin32Error();
				// A zero error code after a failed DeleteFile is ignored.
				if(lastError != 0) throw Convert.ToException(lastError);
			}
		}

		public static void Delete(string path, out Exception exception)
		{
			// This overload never throws: the exception is returned, or null on success.
			exception = null;
			try
			{
				Delete(path);
			}
			catch(Exception e)
			{
				exception = e;
			}
		}

		internal static bool ExistsLong(string path)
		{
			// -1 is the value FindFirstFile returns when nothing matches.
			IntPtr ptrInvalid = new IntPtr(-1);
			Win32Native.WIN32_FIND_DATA findData = new Win32Native.WIN32_FIND_DATA();
			IntPtr findHandle = Win32Native.FindFirstFile(Convert.ToLongFileName(path),findData);
			// Any matching entry counts, including a directory, and the search handle is closed
			// before returning.
			if(findHandle != ptrInvalid)
			{
				Win32Native.FindClose(findHandle);
				return true;
			}
			return false;
		}

		public static bool Exists(string path)
		{
			if(path.Length < 260 || !OperatingSystem.IsWindows())
			{
				return System.IO.File.Exists(path);
			}
			return ExistsLong(path);
		}

		/// <summary>
		/// From here to OpenWrite, and from SetAttributes to the end, calls go straight to
		/// System.IO whatever the path length.
		/// </summary>
		public static FileAttributes GetAttributes(string path)
		{
			return System.IO.File.GetAttributes(path);
		}

		public static DateTime GetCreationTime(string path)
		{
			return System.IO.File.GetCreationTime(path);
		}

		public static DateTime GetCreationTimeUtc(string path)
		{
			return System.IO.File.GetCreationTimeUtc(path);
		}

		public static DateTime GetLastAccessTime(string path)
		{
			return System.IO.File.GetLastAccessTime(path);
		}

		public static DateTime GetLastAccessTimeUtc(string path)
		{
			return System.IO.File.GetLastAccessTimeUtc(path);
		}

		public static DateTime GetLastWriteTime(string path)
		{
			return System.IO.File.GetLastWriteTime(path);
		}

		public static DateTime GetLastWriteTimeUtc(string path)
		{
			return System.IO.File.GetLastWriteTimeUtc(path);
		}

		public static void Move(string sourceFileName, string destFileName)
		{
			System.IO.File.Move(sourceFileName, destFileName);
		}

		public static FileStream Open(string path, FileMode mode)
		{
			if(path.Length < 260 || !OperatingSystem.IsWindows())
				return System.IO.File.Open(path, mode);
			else
				return Open(path, mode, (mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite));
		}
		
		public static FileStream Open(string path, FileMode mode, FileAccess access)
		{
			if(path.Length < 260 || !OperatingSystem.IsWindows())
				return System.IO.File.Open(path, mode, access);
			else
				return Open(path, mode, access, FileShare.None);
		}
		
		public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
		{
			if(path.Length < 260 || !OperatingSystem.IsWindows())
				return System.IO.File.Open(path, mode, access, share);
			else
				return Open(path, mode, access, share, DefaultBufferSize);
		}
		
		private static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize)
		{
			//http://msdn.microsoft.com/library/default.asp?url=/library/en-us/fileio/fs/createfile.asp

			int access_d = unchecked((int)0xC0000000);
			// 0x80000000 and 0x40000000 are CreateFile's generic read and write rights; ReadWrite
			// keeps the default with both set.
			switch (access)
			{
				case FileAccess.Read:
					access_d = unchecked((int)0x80000000);
					break;
				case FileAccess.Write:
					access_d = unchecked(0x40000000);
					break;
			}

			// CreateFile has no Append disposition. The file is opened or created at offset 0, so
			// the stream is moved to the end for appending.
			bool append = mode == FileMode.Append;
			if (append)
				mode = FileMode.OpenOrCreate;
			
			// The FileMode value is passed through as the CreateFile creation disposition, which
			// is why Append has to be mapped first.
			SafeFileHandle handle = Win32Native.CreateFile(Convert.ToLongFileName(path), access_d, 
				share, null, mode, Win32Native.FILE_ATTRIBUTE_NORMAL, Win32Native.NULL);
			
			if (handle.IsInvalid)
			{
				int lastError = Marshal.GetLastWin32Error();
				// If the handle is invalid but the error code is 0, no exception is thrown here
				// and the FileStream constructor receives the invalid handle.
				if(lastError != 0) throw Convert.ToException(lastError);
			}
			
			// The FileStream takes the handle, so disposing the stream closes the file.
			FileStream stream = new FileStream(handle, access, bufferSize);
			if (append)
				stream.Seek(0, SeekOrigin.End);
			return stream;
		}

		public static FileStream OpenRead(string path)
		{
			if(path.Length < 260 || !OperatingSystem.IsWindows())
				return System.IO.File.OpenRead(path);
			else
				return Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public static StreamReader OpenText(string path)
		{
			if(path.Length < 260 || !OperatingSystem.IsWindows())
				return System.IO.File.OpenText(path);
			else
				// return StreamReader on a file that has been opened for read with read sharing.
				return new StreamReader(OpenRead(path));
		}

		public static FileStream OpenWrite(string path)
		{
			return System.IO.File.OpenWrite(path);
		}

		public static void SetAttributes(string path, FileAttributes fileAttributes)
		{
			System.IO.File.SetAttributes(path, fileAttributes);
		}

		public static void SetCreationTime(string path, DateTime creationTime)
		{
			System.IO.File.SetCreationTime(path, creationTime);
		}

		public static void SetCreationTimeUtc(string path, DateTime creationTimeUtc)
		{
			System.IO.File.SetCreationTimeUtc(path, creationTimeUtc);
		}

		public static void SetLastAccessTime(string path, DateTime lastAccessTime)
		{
			System.IO.File.SetLastAccessTime(path, lastAccessTime);
		}

		public static void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc)
		{
			System.IO.File.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
		}

		public static void SetLastWriteTime(string path, DateTime lastWriteTime)
		{
			System.IO.File.SetLastWriteTime(path, lastWriteTime);
		}

		public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
		{
			System.IO.File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
		}
	}
}
