using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Template model
    /// </summary>
    public class TemplateModel
    {
        /// <summary>
        /// Set ICH template name
        /// </summary>
        [Required]
        public string ICHTemplateName { get; set; }

        /// <summary>
        /// Set ICH type like M1,M2,M3 ....
        /// </summary>
        [Required]
        public string ICHType { get; set; }

        /// <summary>
        /// Set ICH version default is empty
        /// </summary>
        [Required]
        public string ICHVersion { get; set; }

        /// <summary>
        ///  Set regional Template name
        /// </summary>
        [Required]
        public string RegionalTemplateName { get; set; }

        /// <summary>
        /// Regional type
        /// </summary>
        [Required]
        public string RegionalType { get; set; }

        /// <summary>
        /// RegionalVersion
        /// </summary>
        [Required]
        public string RegionalVersion { get; set; }
    }
}
