/*
 * Copies file and directory data between the Common.Win.IO types and the DMS domain types, one
 * property at a time. Converting a file also converts its directory, but without that directory's
 * parent. ConvertToDomainDirectory follows Parent at most one level. ConvertToIOFileInfo works the
 * other way and also writes the domain Text through CreateText on the file at FullName, so it
 * changes the file on disk.
 */
using System.IO;
using VELTATIA.TRS.WCF.DMS.Domain;

using VELTATIA.TRS.Common.Win.IO;
namespace VELTATIA.TRS.WCF.DMS.Utilities
{
	public class FileSystemInfoUtils
	{
		public VELTATIA.TRS.WCF.DMS.Domain.FileInfo ConvertToDomainFileInfo(Common.Win.IO.FileInfo fileInfo)
		{
			var result = new VELTATIA.TRS.WCF.DMS.Domain.FileInfo
			{
				Checksum = fileInfo.Checksum,
				CreationTime = fileInfo.CreationTime,
				Depth = fileInfo.Depth,
				Directory = ConvertToDomainDirectory(fileInfo.Directory, false),
				Exists = fileInfo.Exists,
				Extension = fileInfo.Extension,
				FullName = fileInfo.FullName,
                FullNameWithoutVolume = fileInfo.FullNameWithoutVolume,
				LastWriteTime = fileInfo.LastWriteTime,
				Length = fileInfo.Length,
				Name = fileInfo.Name,
				ReadOnly = fileInfo.ReadOnly,
				Text = fileInfo.Text,
				Volume = fileInfo.Volume
			};
			return result;
		}

		public VELTATIA.TRS.Common.Win.IO.FileInfo ConvertToIOFileInfo(VELTATIA.TRS.WCF.DMS.Domain.FileInfo fileInfo)
		{
			var result = new VELTATIA.TRS.Common.Win.IO.FileInfo(fileInfo.FullName);
			// The writer writes Text, so the returned FileInfo's file gets that Text as its
			// content.
			using (StreamWriter sw = result.CreateText())
			{
				sw.Write(fileInfo.Text);
				sw.Close();
			}
			return result;
		}

		public VELTATIA.TRS.WCF.DMS.Domain.DirectoryInfo ConvertToDomainDirectory(Common.Win.IO.DirectoryInfo directoryInfo, bool getParent)
		{
			// The recursive call passes false, so the parent gets no Parent of its own.
			var parent = getParent ? ConvertToDomainDirectory(directoryInfo.Parent, false) : null;
			var result = new VELTATIA.TRS.WCF.DMS.Domain.DirectoryInfo
						 {
							 CreationTime = directoryInfo.CreationTime,
							 Exists = directoryInfo.Exists,
							 FullName = directoryInfo.FullName,
                             FullNameWithoutVolume = directoryInfo.FullNameWithoutVolume,
							 LastWriteTime = directoryInfo.LastWriteTime,
							 Name = directoryInfo.Name,
							 Parent = parent,
							 Volume = directoryInfo.Volume
						 };
			return result;
		}
	}
}
