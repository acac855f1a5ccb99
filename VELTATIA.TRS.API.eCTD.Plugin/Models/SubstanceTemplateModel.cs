/*
 * Record for a substance template: a name and short name, node group ids kept in one string, and
 * an application key and a submission key.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class SubstanceTemplateModel
{
    public string Name { get; set; }
    public string NodeGroupIDs { get; set; }
    public long ApplicationKey { get; set; }
    public long SubmissionKey { get; set; }
    public string ShortName { get; set; }
}
