/*
 * Holds a single name string as a plain settable property, with no validation attributes on it.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    public class CheckValidDmsModel
    {
        public string Name { get; set; }
    }
}
