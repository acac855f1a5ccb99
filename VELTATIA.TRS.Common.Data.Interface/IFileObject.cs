/*
 * Declares the contract for a file record: its storage coordinates (BindVersion, Dms, Volume,
 * FileID, ReferencePath, FileLocator), timestamps, naming flags and page count. FileType and
 * FullName have only getters, so callers can read but not set them.
 */
using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> A file and where it is kept (DMS, volume, file ID). </summary>
    public interface IFileObject
    {
        string BindVersion { get; set; }
        string Dms { get; set; }
        string Volume { get; set; }
        string FileID { get; set; }
        string ContentType { get; set; }
        string ReferencePath { get; set; }
        string RetrievalMode { get; set; }
        FileLocator FileLocator { get; set; }
        DateTime CreationDate { get; set; }
        DateTime LastModifiedDate { get; set; }
        string FileTitle { get; set; }
        string FileName { get; set; }
        string FileType { get; }
        int PageCount { get; set; }
        bool AutoRenameFiles { get; set; }
        bool IgnoreUnderscores { get; set; }
        string FullName { get; }
        string RemoveInvalidXMLCharacters(string title, int maxLength);
    }
}
