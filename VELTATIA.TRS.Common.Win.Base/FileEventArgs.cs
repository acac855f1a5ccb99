/*
 * Carries a file event's payload: a single file name, or a source and target pair, plus whether
 * the entry is a directory.
 */
using System;

namespace VELTATIA.TRS.Common.Win.Base
{
	public class FileEventArgs : EventArgs
	{
		private string fileName = null;
		private string sourceFile = null;
		private string targetFile = null;
		private bool isDirectory = false;

		public string FileName
		{
			get{ return fileName; }
		}

		public string SourceFile
		{
			get { return sourceFile; }
		}

		public string TargetFile
		{
			get { return targetFile; }
		}

		public bool IsDirectory
		{
			get{ return isDirectory; }
		}

		/// <summary>
		/// This single-path form leaves SourceFile and TargetFile null.
		/// </summary>
		public FileEventArgs( string fileName, bool isDirectory ) 
		{
			this.fileName = fileName;
			this.isDirectory = isDirectory;
		}

		/// <summary>
		/// This source-to-target form leaves FileName null, so handlers must read the properties
		/// that match the constructor used.
		/// </summary>
		public FileEventArgs( string sourceFile, string targetFile, bool isDirectory ) 
		{
			this.sourceFile = sourceFile;
			this.targetFile = targetFile;
			this.isDirectory = isDirectory;
		}
	}
}
