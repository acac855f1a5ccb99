
/*
 * Holds the name, type and version of an ICH template and of its matching regional template.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface ITemplate
    {
        string ICHTemplateName { get; set; }
        string ICHType { get; set; }
        string ICHVersion { get; set; }
        string RegionalTemplateName { get; set; }
        string RegionalType { get; set; }
        string RegionalVersion { get; set; }
    }
}
