/*
 * Data records for documents and their storage details. DmsInfoBase holds the fields every record
 * shares, and DmsInfo adds paths, keys, page data and flags. ProxyDmsInfo adds created and
 * modified dates as DateTime values, and DownloadDmsInfo pairs a base record with a folder record
 * and lists of folder and file names. The records are plain property bags with no checks.
 */
using Newtonsoft.Json;
using System;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    public class DmsInfoBase
    {
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string InitialId { get; set; }
        public string ContentType { get; set; }
        public string Version { get; set; }
        public string ReferencePath { get; set; }
        public string FileName { get; set; }
    }

    public class ProxyDmsInfo : DmsInfo
    {
        public DateTime ProxyModifiedDate { get; set; }
        public DateTime ProxyCreatedDate { get; set; }
    }

    public class DmsInfo : DmsInfoBase
    {
        public string CachedId { get; set; }
        public string StreamId { get; set; }
        public string FileId { get; set; }
        public string Authority { get; set; }
        public string LocalFilePath { get; set; }
        public string FilePath { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public long DmsRenditionKey { get; set; }
        public int IsPrimaryRendition { get; set; }
        public int PageCount { get; set; }
        public long DocumentKey { get; set; }
        public long LeafNodeKey { get; set; }
        public int PageType { get; set; }
        public bool IsCompiled { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationKey { get; set; }
        public string SubmissionNumber { get; set; }
        public string SubmissionKey { get; set; }
        public string GroupName { get; set; }
        public string SourceFileInitId { get; set; }
        public string SourceVolumne { get; set; }
        /// <summary>
        /// Zero-based in memory and one-based in JSON, through JsonConverterPageNumber.
        /// </summary>
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int PageNum { get; set; }
        public bool DownloadOnly { get; set; }
        public bool IgnoreLinearize { get; set; } = false;
        /// <summary>
        /// MemberwiseClone copies every field and keeps the runtime type, so cloning a ProxyDmsInfo
        /// gives a ProxyDmsInfo with its dates. Every member is a string or a value type, so the
        /// copy shares no mutable state with the source.
        /// </summary>
        public DmsInfo Clone()
        {
            return MemberwiseClone() as DmsInfo;
        }
    }

    public class DownloadDmsInfo : DmsInfoBase
    {
        public DmsInfo FolderInfo { get; set; }
        public string[] FolderList { get; set; }
        public string[] FileList { get; set; }
    }
}
