/*
 * Identifies one document version by Dms, Volume, InitialID, Version and ContentType, plus a
 * GroupName, for a migration existence check; all six strings are Required.
 */
using System.ComponentModel.DataAnnotations;
using System;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Annotation
{
    public class AnnoMigrateCheckExistingRequestModel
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
    }
}
