/*
 * Publishing-side subtype of the common template node identifier, adding no members.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public class TemplateNodeId : VELTATIA.TRS.Common.Region.Core.Base.Logic.TemplateNodeId
    {
    }
}
