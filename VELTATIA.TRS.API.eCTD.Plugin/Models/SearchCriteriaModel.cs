/*
 * Name and value search criterion in which only Name is required.
 */
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class SearchCriteriaModel : Core.Models.ModelBase
{
    /// <summary>
    /// Under data-annotation validation, a null, empty or whitespace-only Name fails.
    /// </summary>
    [Required]
    public string Name { get; set; }
    public string Value { get; set; }
}
