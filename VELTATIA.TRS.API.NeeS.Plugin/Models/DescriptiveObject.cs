/*
 * Name and description are required by data annotations, while version and OldType are optional
 * free text.
 */
using System.ComponentModel.DataAnnotations;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class DescriptiveObject
    {
        [Required]
        public string Name { get; set; }

        public string Version { get; set; }

        public string OldType { get; set; }

        [Required]
        public string Description { get; set; }
    }
}
