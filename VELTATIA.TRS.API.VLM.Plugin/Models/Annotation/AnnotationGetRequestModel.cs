/*
 * Input for reading annotations: a document located by Dms, Volume, InitialID, Version and
 * ContentType, narrowed by Owner and GroupName, with each of the seven strings Required.
 */
using System.ComponentModel.DataAnnotations;
using System;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Annotation
{
    public class AnnotationGetRequestModel
    {
        [Required]
        public string Dms {get; set;}
        [Required]
        public string Volume {get; set;}
        [Required]
        public string InitialID { get; set; }
        [Required]
        public string Owner {get; set;}
        [Required]
        public string Version {get; set;}
        [Required]
        public string ContentType {get; set;}
        [Required]
        public string GroupName { get; set; }
    }
}
