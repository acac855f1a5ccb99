using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.WCF.DMS.Utilities
{
	/// <summary>
	/// This class provides a temporary folder to store files in.
	/// </summary>
	public class TempFile : IDisposable
	{
		#region Members
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private const string VELTATIAFolderName = "VELTATIA";
		private FileInfo _file = null;
		private static readonly TimeSpan _failed = TimeSpan.FromHours(1);
		private static readonly TimeSpan _expired = TimeSpan.FromDays(1);
		private static readonly TimeSpan _expiration = TimeSpan.FromDays(7);
		private static DateTime _nextFailed = DateTime.MinValue;
		private static DateTime _nextExpired = DateTime.MinValue;
		private static readonly DirectoryInfo _directory;
		private bool _disposed = false;
		#endregion

		#region Constructor/Destructor
		//constructor
		static TempFile()
		{
			NameValueCollection appsettings = ConfigurationManager.AppSettings;
			string failed = appsettings["TempFile.Failed"];
			string expired = appsettings["TempFile.Expired"];
			string expiration = appsettings["TempFile.Expiration"];
			// Values use TimeSpan format, e.g. "01:00:00" for one hour or "7.00:00:00" for seven
			// days. A badly formatted value throws here, and the type then cannot be initialised.
			if (!StringHelper.IsNullOrEmpty(failed, true)) _failed = TimeSpan.Parse(failed);
			if (!StringHelper.IsNullOrEmpty(expired, true)) _expired = TimeSpan.Parse(expired);
			if (!StringHelper.IsNullOrEmpty(expiration, true)) _expiration = TimeSpan.Parse(expiration);

			// If the machine TEMP variable is missing or the folder cannot be created, files go
			// under the application's base folder instead.
			try
			{
				//if this folder doesn't exist then create it
				string tempFolder = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
				DirectoryInfo di = new DirectoryInfo(tempFolder);     //use library DirectoryInfo so we have more properties and methods to work with files easily
				_directory = di.CreateSubdirectory(VELTATIAFolderName);		//create folder to store our files in
			}
			catch
			{
				string baseFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
				Directory.CreateDirectory(baseFolder);
				_directory = new DirectoryInfo(baseFolder);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// The folder that holds every temp file's own folder.
		/// </summary>
		public static string Folder => _directory.FullName;

		/// <summary>
		/// This method gets the full name of our temp file where we will store our document.
		/// </summary>
		/// <param name="fileName">Pass the document name</param>
		public string GetTempFileName(string fileName = null)
		{
			using (LogTimerFactory.FileSystemTimer(_log, "GetTempFileName"))
			{
				//check to see if another file was named
				if (_file != null)
				{
					// Each instance owns at most one file, so the previous file's folder is
					// removed before a new one is handed out.
					Delete();
				}

				// always create the directory:
				// starting with Windows 7, file names cannot exceed 256 chars
				// - random filename to keep the length at minimum
				// - no need to use document name since it has no impact and it will be checked for length on Complete

				// get new directory name		
				string directoryName = Guid.NewGuid().ToString();

				// check to see if docName is empty
				if (StringHelper.IsNullOrEmpty(fileName, true)) fileName = directoryName;

				// create new directory
				DirectoryInfo di = _directory.CreateSubdirectory(directoryName);

				// create a new file with the docName. Don't want to use file system info this time but a file
				// We use the special file library to work with files and folders
				_file = (FileInfo)di.Combine(fileName, true);

				//return the entire path name that we will use to save the requested document to
				return _file.FullName;
			}
		}

		/// <summary>
		/// Gets the full name of the temp file.
		/// </summary>
		public string FullName
		{
			get
			{
				// Reading this property before GetTempFileName creates a location named after a
				// new GUID.
				return _file == null ? GetTempFileName(null) : _file.FullName;
			}
		}

		/// <summary>
		/// Gets the text of the temp file.
		/// </summary>
		public string GetTempText()
		{
			return _file == null ? null : _file.Text;
		}

		/// <summary>
		/// Deletes the temp file as well as the entire temp directory we created when GetTempFileName executed
		/// </summary>
		public void Delete()
		{
			if (_file == null) return;

			using (LogTimerFactory.FileSystemTimer(_log,
			"Delete"))
			{
				DirectoryInfo di = _file.Directory;

				if (di.Exists)
				{
					try
					{
						di.Delete(true);
					}
					catch (Exception)
					{
						// If the folder cannot be deleted (for example, the file is still locked),
						// a ".remove" marker is left beside the file so a later sweep can delete
						// the whole folder.
						using (File.Create(_file.FullName + ".remove"))
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// sweep up the temp directory
		/// </summary>
		protected virtual void Sweep()
		{
			using (LogTimerFactory.FileSystemTimer(_log, "Sweep"))
			{
				RemoveFailedFiles();
				RemoveExpiredFiles();
			}
		}

		/// <summary>
		/// Removes the failed files.
		/// </summary>
		protected virtual void RemoveFailedFiles()
		{
			using (LogTimerFactory.FileSystemTimer(_log, "RemoveFailedFiles"))
			{
				// The schedule fields are static and shared by all instances. Starting at
				// DateTime.MinValue means the first sweep in the process always runs, and later
				// sweeps run at most once per interval (by default, once an hour).
				if (DateTime.Now > _nextFailed)
				{
					// Each marker sits inside its own GUID folder, so deleting the marker's parent
					// removes that document's whole folder.
					foreach (FileInfo fi in _directory.GetFiles("*.remove", true)) fi.Directory.Delete(true, true);

					_nextFailed = DateTime.Now.Add(_failed);
				}
			}
		}

		/// <summary>
		/// Removes the expired files.
		/// </summary>
		protected virtual void RemoveExpiredFiles()
		{
			using (LogTimerFactory.FileSystemTimer(_log, "RemoveExpiredFiles"))
			{
				if (DateTime.Now > _nextExpired)
				{
					foreach (DirectoryInfo di in _directory.Directories)
					{
						// A folder is removed once it is older than _expiration. With the default
						// of 7 days, a folder created on day 1 is removed at the first sweep after
						// day 8.
						if (DateTime.Now > di.CreationTime.Add(_expiration)) di.Delete(true, true);
					}

					_nextExpired = DateTime.Now.Add(_expired);
				}
			}
		}


		#endregion

		#region Dispose()
		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				try
				{
					// Delete runs first so this instance's own folder is either gone or marked
					// before the sweep. Errors are swallowed so Dispose never throws.
					Delete();
					Sweep();
				}
				catch (Exception)
				{
				}

				// The flag is set even after a failure, so repeated Dispose calls do nothing.
				_disposed = true;
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}
			}
		}
		#endregion
	}
}
