using System;
using System.Collections.Specialized;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// This interface describes a file system utility service.
	/// </summary>
	public interface IFileUtilityService : IService, IDisposable
    {
        string RootPath { get; }

        /// <summary>
        /// The overload without the flag leaves subdirectory search to the implementation.
        /// </summary>
        StringCollection SearchDirectory(string directory, string filemask, bool searchSubdirectories);
        StringCollection SearchDirectory(string directory, string filemask);
        /// <summary>
        /// The base directory comes first, then the path to convert.
        /// </summary>
        string AbsoluteToRelativePath(string baseDirectoryPath, string absPath);
        string RelativeToAbsolutePath(string baseDirectoryPath, string relPath);
        bool IsValidFileName(string fileName);
        bool TestFileExists(string filename);
        bool IsDirectory(string filename);
        string GetDirectoryNameWithSeparator(string directoryName);
        /// <summary>
        /// Six overloads: a plain or named delegate, each with or without a message and error
        /// policy; shorter ones drop the message, then the policy.
        /// </summary>
        FileOperationResult ObservedSave(FileOperationDelegate saveFile, string fileName, string message, FileErrorPolicy policy);
        FileOperationResult ObservedSave(FileOperationDelegate saveFile, string fileName, FileErrorPolicy policy);
        FileOperationResult ObservedSave(FileOperationDelegate saveFile, string fileName);
        FileOperationResult ObservedSave(NamedFileOperationDelegate saveFileAs, string fileName, string message, FileErrorPolicy policy);
        FileOperationResult ObservedSave(NamedFileOperationDelegate saveFileAs, string fileName, FileErrorPolicy policy);
        FileOperationResult ObservedSave(NamedFileOperationDelegate saveFileAs, string fileName);
        /// <summary>
        /// The delegate parameters are named for saving but run the load here.
        /// </summary>
        FileOperationResult ObservedLoad(FileOperationDelegate saveFile, string fileName, string message, FileErrorPolicy policy);
        FileOperationResult ObservedLoad(FileOperationDelegate saveFile, string fileName, FileErrorPolicy policy);
        FileOperationResult ObservedLoad(FileOperationDelegate saveFile, string fileName);
        FileOperationResult ObservedLoad(NamedFileOperationDelegate saveFileAs, string fileName, string message, FileErrorPolicy policy);
        FileOperationResult ObservedLoad(NamedFileOperationDelegate saveFileAs, string fileName, FileErrorPolicy policy);
        FileOperationResult ObservedLoad(NamedFileOperationDelegate saveFileAs, string fileName);
	}
}
