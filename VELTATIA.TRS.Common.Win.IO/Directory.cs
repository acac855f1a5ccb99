/*
 * Routes each directory operation either to System.IO or, for long paths on Windows, to
 * Win32Native calls on a name passed through Convert.ToLongFileName. Win32 failures are read with
 * Marshal.GetLastWin32Error and turned into exceptions by Convert.ToException, except in the
 * listing methods, which report the code through an out parameter and return an empty array
 * instead.
 */
using System;
using Convert = VELTATIA.DRALEVO.Common.Win.IO.Convert;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Microsoft.Win32.SafeHandles;
using log4net;

namespace VELTATIA.TRS.Common.Win.IO
{
	/// <summary>
	/// Static directory helpers. Paths under 248 characters go to System.IO, and longer ones go
	/// through Win32Native with the extended-length prefix from Convert.ToLongFileName (on Windows;
	/// elsewhere System.IO serves every path).
	/// </summary>
	[DataContract]
	public class Directory
	{
		public static DirectoryInfo CreateDirectory(string path)
		{
			// 248 matches the length at which Convert.ToLongFileName starts adding its prefix.
			if(path.Length < 248 || !OperatingSystem.IsWindows()) return new DirectoryInfo(System.IO.Directory.CreateDirectory(path));

			DirectoryInfo info = new DirectoryInfo(path);
			if(!info.Exists)
			{
				// Only the immediate parent is checked here; DirectoryInfo.Create calls back into
				// this method for a long parent, so missing ancestors are created one level at a
				// time.
				if(!info.Parent.Exists) info.Parent.Create();
				if(!Win32Native.CreateDirectory(Convert.ToLongFileName(path), 0))
				{
					int lastError = Marshal.GetLastWin32Error();
					// A zero error code after a failed call is ignored and the method returns
					// normally; an existing directory skips the native call entirely.
					if(lastError != 0) throw Convert.ToException(lastError);
				}
			}

			return new DirectoryInfo(path);
		}

		public static void Delete(string path)
		{
			if(path.Length < 248 || !OperatingSystem.IsWindows())
			{
				// System.IO.Directory.Delete without the recursive flag throws if the directory
				// still has contents; RemoveDirectory on the long path also removes only an empty
				// directory.
				System.IO.Directory.Delete(path);
			}
			else if(!Win32Native.RemoveDirectory(Convert.ToLongFileName(path)))
			{
				int lastError = Marshal.GetLastWin32Error();
				if(lastError != 0) throw Convert.ToException(lastError);
			}
		}

		public static bool Exists(string path)
		{
			if(path.Length < 248 || !OperatingSystem.IsWindows()) {
				return System.IO.Directory.Exists(path);
			}
			// FindFirstFile matches any entry at the path, so a file with that name also makes
			// this return true.
			return File.ExistsLong(path);
		}

		/// <summary>
		/// This accessor and the ones through SetLastWriteTimeUtc go straight to System.IO whatever
		/// the path length.
		/// </summary>
		public static DateTime GetCreationTime(string path)
		{
			return System.IO.Directory.GetCreationTime(path);
		}

		public static DateTime GetCreationTimeUtc(string path)
		{
			return System.IO.Directory.GetCreationTimeUtc(path);
		}

		public static string GetCurrentDirectory()
		{
			return System.IO.Directory.GetCurrentDirectory();
		}

		public static DateTime GetLastAccessTime(string path)
		{
			return System.IO.Directory.GetLastAccessTime(path);
		}

		public static DateTime GetLastAccessTimeUtc(string path)
		{
			return System.IO.Directory.GetLastAccessTimeUtc(path);
		}

		public static DateTime GetLastWriteTime(string path)
		{
			return System.IO.Directory.GetLastWriteTime(path);
		}

		public static DateTime GetLastWriteTimeUtc(string path)
		{
			return System.IO.Directory.GetLastWriteTimeUtc(path);
		}

		public static void Move(string sourceFileName, string destFileName)
		{
			System.IO.Directory.Move(sourceFileName, destFileName);
		}

		public static void SetCreationTime(string path, DateTime creationTime)
		{
			System.IO.Directory.SetCreationTime(path, creationTime);
		}

		public static void SetCreationTimeUtc(string path, DateTime creationTimeUtc)
		{
			System.IO.Directory.SetCreationTimeUtc(path, creationTimeUtc);
		}

		public static void SetCurrentDirectory(string path)
		{
			System.IO.Directory.SetCurrentDirectory(path);
		}

		public static void SetLastAccessTime(string path, DateTime lastAccessTime)
		{
			System.IO.Directory.SetLastAccessTime(path, lastAccessTime);
		}

		public static void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc)
		{
			System.IO.Directory.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
		}

		public static void SetLastWriteTime(string path, DateTime lastWriteTime)
		{
			System.IO.Directory.SetLastWriteTime(path, lastWriteTime);
		}

		public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
		{
			System.IO.Directory.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
		}

		/// <summary>
		/// Unlike the overloads below, the pattern overload uses System.IO on every platform.
		/// </summary>
		public static string[] GetDirectories(string path, string searchPattern)
		{
			return System.IO.Directory.GetDirectories(path, searchPattern);
		}

		public static string[] GetDirectories(string path)
		{
			int lastError;
			return GetDirectories(path, out lastError);
		}

		public static string[] GetDirectories(string path, out int lastError)
		{
			// Without kernel32 (not Windows) System.IO lists the folder; a missing folder is error 3.
			lastError = System.IO.Directory.Exists(path) ? 0 : 3;
			// Outside Windows a missing folder yields an empty array with lastError 3 instead of
			// an exception.
			if(!OperatingSystem.IsWindows()) return lastError == 0 ? System.IO.Directory.GetDirectories(path) : new string[0];

			Win32Native.WIN32_FIND_DATA findData = new Win32Native.WIN32_FIND_DATA();
			ArrayList directories = new ArrayList();

			// "\\*" is appended before the length check, so a 246-character path becomes 248
			// characters and gets the extended prefix.
			IntPtr find = Win32Native.FindFirstFile(Convert.ToLongFileName(path + "\\*"), findData);
			// On Windows the pre-check value is discarded; lastError is taken only from
			// FindFirstFile below.
			lastError = 0;
			if(find != Win32Native.INVALID_HANDLE_VALUE)
			{
				try
				{
					do
					{
						if((findData.dwFileAttributes & (int)FileAttributes.Directory) != 0)
						{
							if(findData.cFileName == "." || findData.cFileName == "..")
							{
								// In a do-while, continue jumps to the FindNextFile condition, so
								// skipping "." and ".." still advances the search.
								continue;
							}
							// Results keep the caller's form of the path: "C:\data" with entry "x"
							// yields "C:\data\x", and a relative input gives relative results.
							directories.Add(path + "\\" + findData.cFileName);
						}
					} while(Win32Native.FindNextFile(find, findData));
				}
				finally
				{
					// The find handle is closed in finally, so an exception inside the loop does
					// not leak it.
					Win32Native.FindClose(find);
				}
			}
			else
			{
				// On failure the method returns an empty array and the error code is in lastError.
				lastError = Marshal.GetLastWin32Error();
			}

			return directories.ToArray(typeof(string)) as string[];
		}

		public static string[] GetFiles(string path)
		{
			int lastError;
			return GetFiles(path, out lastError);
		}

		public static string[] GetFiles(string path, out int lastError)
		{
			return GetFiles(path, "*", out lastError);
		}

		public static string[] GetFiles(string path, string searchPattern)
		{
			int lastError;
			return GetFiles(path, searchPattern, out lastError);
		}

		public static string[] GetFiles(string path, string searchPattern, out int lastError)
		{
			lastError = System.IO.Directory.Exists(path) ? 0 : 3;
			if(!OperatingSystem.IsWindows()) return lastError == 0 ? System.IO.Directory.GetFiles(path, searchPattern) : new string[0];

			Win32Native.WIN32_FIND_DATA findData = new Win32Native.WIN32_FIND_DATA();
			ArrayList files = new ArrayList();

			string pattern = Path.Combine(path, searchPattern);
			IntPtr find = Win32Native.FindFirstFile(Convert.ToLongFileName(pattern), findData);
			lastError = 0;
			if(find != Win32Native.INVALID_HANDLE_VALUE)
			{
				try
				{
					// A single trailing backslash is added once so each result is path + name,
					// e.g. "C:\in" plus "a.txt" gives "C:\in\a.txt".
					if(path != null && !path.EndsWith("\\")) path += "\\";
					do
					{
						// Entries carrying the Directory attribute are skipped, so only files
						// matched by the pattern are returned.
						if((findData.dwFileAttributes & (int)FileAttributes.Directory) == 0)
						{
							files.Add(path + findData.cFileName);
						}
					} while(Win32Native.FindNextFile(find, findData));
				}
				finally
				{
					Win32Native.FindClose(find);
				}
			}
			else
			{
				lastError = Marshal.GetLastWin32Error();
			}

			return files.ToArray(typeof(string)) as string[];
		}
	}
}
