/*
 * Holds the storage and metadata of one stored file: volume, file ID, content type, dates, page
 * count and renaming flags. FullName builds a path from Volume and FileID, and FileType takes the
 * extension from FileName. RemoveInvalidXMLCharacters cleans a title using switches read from
 * application settings on every call.
 */
using System;
using System.IO;
using System.Configuration;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;


namespace VELTATIA.TRS.Common.Data.Logic
{
	public class FileObject : IFileObject
	{
		#region private memvars
		private	string		dms;
		private	string		volume;
		private	string		fileID;
		private	string		referencePath;
		private string      retrievalMode;
		private DateTime lastModifiedDate;
		private string fileTitle;

		/// <summary>
		/// Never null or empty: the setter below turns either into "CURRENT".
		/// </summary>
		private string _bindVersion = "CURRENT";
		string _contenttype = string.Empty;
		FileLocator _fileLocator = FileLocator.Unknown;
		/// <summary>
		/// Starts at DateTime.MaxValue, so a date that was never set can be told apart from a real
		/// one.
		/// </summary>
		DateTime creationDate = DateTime.MaxValue;
		string fileName = string.Empty;
		int _pageCount = 0;
		bool autoRenameFiles = false;
		bool ignoreUnderscores = false;
		#endregion //private memvars
	
		#region constructors

		public string BindVersion
		{
			get
			{
				return _bindVersion;
			}
			set
			{
				if(value == null || value == "")
				{
					_bindVersion = "CURRENT";
				}
				else
				{
					_bindVersion = value;
				}
			}
		}

		public FileObject()
		{

		}
		#endregion //constructors

		#region AttachementLookup4Web properties

		public string Dms
		{
			get{return dms;}
			set{dms = value;}
		}

		public string Volume
		{
			get{return volume;}
			set{volume = value;}
		}

		public string FileID
		{
			get{return fileID;}
			set{fileID = value;}
		}

		public string ContentType
		{
			get{return _contenttype;}
			set{_contenttype = value;}
		}

		public string ReferencePath
		{
			get{return referencePath;}
			set{referencePath = value;}
		}

		public string RetrievalMode
		{
			get{return retrievalMode;}
			set{retrievalMode = value;}
		}

		public FileLocator FileLocator
		{
			get{return _fileLocator;}
			set{_fileLocator = value;}
		}

		public DateTime CreationDate 
		{
			get { return creationDate; }
			set { creationDate = value; }
		}

		public DateTime LastModifiedDate
		{
			get { return lastModifiedDate; }
			set { lastModifiedDate = value; }
		}

		public string FileTitle { get { return fileTitle; } set { fileTitle = value; } }

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public string FileType
		{
			get
			{
				// Returns text from the last dot onward, including the dot: "report.pdf" gives
				// ".pdf" and "a.tar.gz" gives ".gz". Names of three characters or fewer, and names
				// with no dot, come back whole, so "a.b" stays "a.b".
				string raw = FileName;
				if(raw.Length > 3 && raw.LastIndexOf(".") >= 0)
				{
					string ext = raw.Substring( raw.LastIndexOf(".") );
					return ext;
				}
				else
					return raw;
			}
		}

		public int PageCount
		{
			get
			{
				return _pageCount;
			}
			set
			{
				_pageCount = value;
			}
		}

		public bool AutoRenameFiles
		{
			get { return autoRenameFiles; }
			set { autoRenameFiles = value; }
		}

		public bool IgnoreUnderscores
		{
			get
			{
				return ignoreUnderscores;
			}
			set
			{
				ignoreUnderscores = value;
			}
		}

		public string RemoveInvalidXMLCharacters(string title, int maxLength)
		{
			string newtitle = title;

			// Each of the five settings is read through ConvertHelper.ToBoolean, and each one that
			// is on replaces its character with a space. For example, "A<B>&C" with only LessThan
			// and Ampersand on becomes "A B> C".
			bool bRemoveXML = new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["RemoveXML.LessThan"]);
			if(bRemoveXML)
			{
				newtitle = title.Replace("<", " ");
			}

			bRemoveXML = new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["RemoveXML.GreaterThan"]);
			if(bRemoveXML)
			{
				newtitle = newtitle.Replace(">", " ");
			}

			bRemoveXML = new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["RemoveXML.Ampersand"]);
			if(bRemoveXML)
			{
				newtitle = newtitle.Replace("&", " ");
			}

			// This setting controls replacing the double quote character.
			bRemoveXML = new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["RemoveXML.Backslash"]);
			if(bRemoveXML)
			{
				newtitle = newtitle.Replace("\"", " ");
			}

			bRemoveXML = new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["RemoveXML.SingleQuote"]);
			if(bRemoveXML)
			{
				newtitle = newtitle.Replace("'", " ");
			}

			// Every replacement swaps one character for one space, so the length is unchanged
			// until this cut: "A B> C" with maxLength 4 becomes "A B>".
			if(newtitle.Length > maxLength)
				newtitle = newtitle.Substring(0, maxLength);

			return newtitle;
		}

		public string FullName
		{
			get
			{
				string volume = this.Volume;

				// A bare drive such as "C:" gets a backslash. Without it, Path.Combine("C:",
				// "docs\a.pdf") would give the drive-relative "C:docs\a.pdf" instead of
				// "C:\docs\a.pdf".
				if(volume.EndsWith(Path.VolumeSeparatorChar.ToString()))
				{
					volume = string.Format(@"{0}\", volume);
				}


				// Path.Combine drops the first path when the second starts with a backslash, so
				// such IDs are joined by plain concatenation. For example, "\\srv\share" +
				// "\x.pdf" gives "\\srv\share\x.pdf".
				if(FileID.StartsWith(@"\"))
				{
					return volume + FileID;
				}
				else
					return Path.Combine(volume, FileID);
			}
		}
		#endregion //AttachementLookup4Web properties
	}
}
