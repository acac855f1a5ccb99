/*
 * Placeholder study with its version, template node, study ID, title and type, plus an array of
 * its leaves.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class PlaceholderElnerenModel
    {
        public string Version { get; set; }
        public string TemplateNodeId { get; set; }
        public string StudyId { get; set; }
        public string StudyTitle { get; set; }
        public string Type { get; set; }
        public PlaceholderElnerenLeafModel[] PlaceholderElnerenLeaf { get; set; }
    }
}
