/*
 * Pairs a template type string with a path; both start null.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ImportTemplateModel
    {
        public string Type { get; set; }
        public string Path { get; set; }
    }
}
