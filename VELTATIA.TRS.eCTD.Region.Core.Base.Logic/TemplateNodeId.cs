#region Using Directives

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;

using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using Unity;
using Unity.Resolution;

#endregion Using Directives

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Model that represents list of Region that are needed on creating Admin-Id and Anda-Id
    /// </summary>
    public class TemplateNodeId : Common.Region.Core.Base.Logic.TemplateNodeId
    {
        #region Constructors

        #endregion Constructors
    }
}
