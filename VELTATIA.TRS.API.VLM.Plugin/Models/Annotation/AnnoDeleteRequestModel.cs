/*
 * Request body for deleting an annotation. It locates the document by Dms, Volume, InitialID,
 * Version and ContentType, names the group, author and owner, and gives the leaf node key, whether
 * the record is the saved one, and the ContentHis keys. Every property carries Required.
 */
using System.ComponentModel.DataAnnotations;
using System;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Annotation
{
    public class AnnoDeleteRequestModel
    {
        [Required]
        public string Dms {get; set;}
        [Required]
        public string Volume {get; set;}
        [Required]
        public string InitialID { get; set; }
        [Required]
        public string Version {get; set;}
        [Required]
        public string ContentType {get; set;}
        [Required]
        public string GroupName { get; set; }
        [Required]
        public string Author {get; set;}
        [Required]
        public string Owner {get; set;}
        [Required]
        public long LeafNodeKey { get; set; }
        [Required]
        public bool IsFromSaved {get; set;}
        [Required]
        public AnoContentHis ContentHis {get; set;}
    }
}
