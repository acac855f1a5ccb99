using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net;
using VELTATIA.TRS.Common.Win.IO;
using File = VELTATIA.TRS.Common.Win.IO.File;
using FileInfo = VELTATIA.TRS.Common.Win.IO.FileInfo;

namespace VELTATIA.TRS.WCF.DMS.Utilities
{
	/// <summary>
	/// File utilities for upload and download content file
	/// </summary>
	public class DmsFileUtils
	{
	    /// <summary>
	    /// -1 means the setting has not been read yet; it is read once per instance and then
	    /// cached.
	    /// </summary>
	    private int _packetsize = -1;

		public int PacketSize
		{
			get
			{
				try
				{
					if (_packetsize == -1)
					{
						var packetSize = ConfigurationManager.AppSettings["PacketSize"];
						// A missing setting gives 5242880 bytes (5 MiB). A non-numeric value
						// throws, and the catch applies the same default.
						_packetsize = packetSize != null ? System.Convert.ToInt32(packetSize) : 5242880;
					}
				}
				catch (Exception)
				{
					_packetsize = 5242880; // For backward compilation
				}
				return _packetsize;
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Downloads the current content.
		/// </summary>
		/// <param name="sourceFileName"></param>
		/// <param name="destFileName"></param>
		public void GetContentLocal(string sourceFileName, string destFileName)
		{
			try
			{
			var fsu = new Common.Win.Base.FileSystemUtil();
				// The destination is overwritten if it already exists.
				File.Copy(fsu.ConvertToLocalPath(sourceFileName), destFileName, true);
			}
			catch (Exception ex)
			{
				Log.Error("sourceFileName('" + sourceFileName + "'), destFileName('" + destFileName + "')", ex);
				throw;
			}
		}

		/// <summary>
		/// Checks the in local.
		/// </summary>
		/// <param name="sourceFileName">Name of the source file.</param>
		/// <param name="destFileName">Name of the dest file.</param>
		public void CheckInLocal(string sourceFileName, string destFileName)
		{
			// Converted before the try so that logging and the finally block use the local path.
			var fsu = new Common.Win.Base.FileSystemUtil();
			destFileName = fsu.ConvertToLocalPath(destFileName);
			try
			{
				if(Log.IsDebugEnabled)
      Log.Debug("Checkin local from Source:" + sourceFileName+" to Destination: "+destFileName);
				// Read-only is cleared first so the overwrite is not blocked by it.
				SetReadOnly(destFileName, false);
				File.Copy(sourceFileName, destFileName, true);
				// The copy may bring over the source's attributes; this is cleared again so the
				// write time can be set.
				SetReadOnly(destFileName, false);
				// The write time is stamped with now instead of keeping the copied file's time.
				File.SetLastWriteTime(VELTATIA.DRALEVO.Common.Win.IO.Convert.ToLongFileName(destFileName), DateTime.Now);
			}
			catch (Exception ex)
			{
				Log.Error("SourceFileName('" + sourceFileName + "'), destFileName('" + destFileName + "')", ex);
				throw;
			}
			finally{
				// Runs on success and on failure; whether protection is applied depends on
				// configuration in SetReadOnly.
				SetReadOnly(destFileName, true);
			}
		}

		/// <summary>
		/// Only setting read-only is gated: FileSystem.ReadOnly must be true and, if a pattern is
		/// set, the name must match it case-insensitively. A missing setting converts to false.
		/// Clearing is always attempted. Missing files are ignored, and errors are logged as
		/// warnings, never thrown.
		/// </summary>
		public void SetReadOnly(string fileName, bool readOnly){
			try{
				if(readOnly){
					var readOnlyConfig= System.Convert.ToBoolean(ConfigurationManager.AppSettings["FileSystem.ReadOnly"]);
					if(!readOnlyConfig)
						return;
					var readOnlyRegexPattern = ConfigurationManager.AppSettings["FileSystem.ReadOnly.RegexPattern"];
					if (!string.IsNullOrEmpty(readOnlyRegexPattern)){
						if(!Regex.IsMatch(fileName, readOnlyRegexPattern, RegexOptions.IgnoreCase))
						return;
					}
				}
				var fi = new FileInfo(fileName);
				if (!fi.Exists)
					return;

				fi.ReadOnly = readOnly;
			}
			catch(Exception exception){
				Log.Warn(string.Format("{0}, {1}", fileName, readOnly), exception);
			}
		}

        /// <summary>
        /// Uploads the content to DMS server
        /// </summary>
        /// <param name="tempFile">temporary file on DMS server</param>
        /// <param name="srcPath">file path on other server that want to upload</param>
        /// <param name="packetSize">buffer size while uploading</param>
		public void PutContent(TempFile tempFile, string srcPath, int packetSize)
		{
			FileStream fs = null;
			try
			{
				if (File.Exists(srcPath))
				{
					// FileShare.ReadWrite lets the source be read while other processes have it
					// open for writing.
					fs = File.Open(srcPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					var buffer = new byte[packetSize];
					while (true)
					{
						int actualReadBytes = fs.Read(buffer, 0, packetSize);
						if (actualReadBytes == 0)
						{
							break;
						}
						InternalPutFile(tempFile, buffer, actualReadBytes);
					}
				}

			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
		}

        /// <summary>
        /// Temporary files used to upload file to DMS server.
        /// Must create new instance of temporary file before uploading. After upload completely, call EndPutContent with the above temporary file for deleting the temporary file and more.
        /// </summary>
		public TempFile BeginPutContent()
		{
			try
			{
				return new TempFile();
			}
			catch (Exception ex)
			{
				Log.Info("BeginPutContent threw exception", ex);
				throw;
			}
		}


		private void InternalPutFile(TempFile tempFile, byte[] buffer, int length)
		{
			if(tempFile == null)
				 throw new ApplicationException("BeginPutContent has not been called yet");
			
			// Reopened per chunk and appended at the end, so chunks accumulate in order on top of
			// any existing content.
			using(var fs = File.Open(tempFile.FullName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
			{
				fs.Seek(0, SeekOrigin.End);
				fs.Write(buffer, 0, length);
			}
		}

        
        /// <summary>
        /// Complete upload, move contents from temporary location to right folder in DMS server.
        /// </summary>
        /// <param name="tempFile">temporary file on DMS server</param>
        /// <param name="fullPath">file path on DMS server</param>
		public void EndPutContent(TempFile tempFile, string fullPath)
		{
			if(tempFile == null)
				 throw new ApplicationException("BeginPutContent has not been called yet");
			// The temp file is disposed whether the check-in succeeds or throws.
			try{
				CheckInLocal(tempFile.FullName, fullPath);
			}finally{
				tempFile.Dispose();
			}
		}

		/// <summary>
		/// Replaces the invalid file name chars.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns></returns>
		public string ReplaceInvalidFileNameChars(string fileName){
			// Volume separators, invalid file-name characters and directory separators all become '-',
			// e.g. "a:b" becomes "a-b".
			fileName = fileName.Replace(System.IO.Path.VolumeSeparatorChar, '-');
			
			foreach(var invalidPathChar in System.IO.Path.GetInvalidFileNameChars())
        fileName = fileName.Replace(invalidPathChar, '-');
	
			foreach(var directorySeparatorChar in VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars)
        fileName = fileName.Replace(directorySeparatorChar, '-');
			
			return fileName;
		}

		// CreateTempFile is needed to convert stream object (like FileStreamWrapper) to actual file on filesystem
		public void CreateTempFile(Stream stream, string tempFileName, int packetSize)
		{
			// FileMode.Create truncates any existing file of that name.
			using (var fs = new FileStream(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				using (var bw = new BinaryWriter(fs))
				{
					try
					{
						// A non-seekable stream is copied from its current position.
						if (stream.CanSeek)
						{
							stream.Position = 0;
						}
						var br = new BinaryReader(stream);
						var bytes_to_read = packetSize;
						while (true)
						{
							byte[] bytes_buffer = br.ReadBytes(bytes_to_read);
							bw.Write(bytes_buffer);
							// A short read ends the loop. When the length is an exact multiple of
							// packetSize, a final pass reads zero bytes. Errors are logged and
							// rethrown; a partial file can remain.
							if (bytes_buffer.Length < bytes_to_read)
							{
								break;
							}
						}
					}
					catch (Exception ex)
					{
						Log.Error("Cannot write content to file:" + tempFileName, ex);
						throw;
					}
				}
			}
		}
		
		
	}	
}
