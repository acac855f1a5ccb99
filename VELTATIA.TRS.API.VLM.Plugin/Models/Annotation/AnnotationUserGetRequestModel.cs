/*
 * Locates a document by Dms, Volume, InitialID, Version and ContentType within GroupName and names
 * the CurrentUser in place of the Owner field of AnnotationGetRequestModel; all fields are
 * Required.
 */
using System.ComponentModel.DataAnnotations;
using System;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Annotation
{
    public class AnnotationUserGetRequestModel
    {
        [Required]
        public string Dms {get; set;}
        [Required]
        public string Volume {get; set;}
        [Required]
        public string InitialID {get; set;}
        [Required]
        public string Version{get;set;}
        [Required]
        public string ContentType{get;set;}
        [Required]
        public string GroupName { get; set; }
        [Required]
        public string CurrentUser {get;set;}
    }
}
