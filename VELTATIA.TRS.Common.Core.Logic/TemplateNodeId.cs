//***** Must add Project Reference ***** 
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Identifiers of the nodes inside a Template.
    /// </summary>
    public partial class TemplateNodeId : ITemplateNodeId
    {
    }
}
