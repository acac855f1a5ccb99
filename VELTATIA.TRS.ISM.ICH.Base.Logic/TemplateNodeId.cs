/*
 * Reuses the common ICH TemplateNodeId under this namespace, adding no members.
 */
namespace VELTATIA.TRS.ISM.ICH.Base.Logic
{
    public class TemplateNodeId : VELTATIA.TRS.Common.ICH.Base.Logic.TemplateNodeId
    {
    }
}
