/*
 * Maps one value name and its string value to display text and a file tag description, all
 * nullable except StringValue.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ElnerenFolderMappingModel
    {
        public string? ValueName { get; set; }
        public string StringValue { get; set; }
        public string? Text { get; set; }
        public string? FileTagDescription { get; set; }
    }
}
