/*
 * Describes a document for a publication node: its DMS location, version, type, name, paths, dates
 * and page data, plus a success flag and messages. The constructor creates an empty Messages list
 * so callers can add to it without a null check.
 */
using System.Collections.Generic;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class DocumentInfo
    {
        public string Dms { get; set; }

        public string Volume { get; set; }

        public string InitialId { get; set; }

        public string FileId { get; set; }

        public string Version { get; set; }

        public string ContentType { get; set; }

        public string FileName { get; set; }

        public string CacheId { get; set; }

        public string ReferencePath { get; set; }

        /// <summary>
        /// Dates are kept as strings, so no format or time zone is enforced here.
        /// </summary>
        public string CreatedDate { get; set; }

        public string ModifiedDate { get; set; }

        public string PublicationName { get; set; }
        
        public string PublicationKey { get; set; }

        public long SelectedNodeId { get; set; }

        /// <summary>
        /// An int here, unlike the bool? in DmsRenditionModel, so mapping between them needs a
        /// conversion.
        /// </summary>
        public int IsPrimaryRendition { get; set; }

        public int PageCount { get; set; }

        public string FullPath { get; set; }

        public bool IsSuccessed { get; set; }

        public string StreamId { get; set; }

        public List<string> Messages { get; set; }

        public DocumentInfo()
        {
            Messages = new List<string>();
        }
    }
}
