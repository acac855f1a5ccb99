/*
 * Request to rename a DMS file or folder, identified by driver, volume, initial id and path,
 * together with its parent path and the new name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsRenameRequestModel
    {
        [Required]
        public string Driver { get; set; }

        [Required]
        public string Volume { get; set; }

        [Required]
        public string InitialID { get; set; }

        [Required]
        public string FullPath { get; set; }

        [Required]
        public string ParentFullPath { get; set; }

        public string ParentNativeObjectID { get; set; }

        public string Version { get; set; }

        public string ContentType { get; set; }

        [Required]
        public string NewName { get; set; }

        /// <summary>
        /// Required on a non-nullable bool never fails, because a missing value binds as false.
        /// </summary>
        [Required]
        public bool IsFolder { get; set; }
    }
}
