using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for ectd review
    /// </summary>
    public class EctdReviewCommand : BaseCommand
    {
        #region public methods and properties   

        /// <summary>
        /// Gets name of the command
        /// </summary>
        public override string Name => "EctdReviewCommandService";

        /// <summary>
        /// Runs the service
        /// </summary>
        public override async Task<bool> Run()
        {
            // HasPrivilege is not overridden here, so the base class alone decides access. Run
            // does no work and always reports success.
            return await Task.FromResult(true);
        }

        #endregion public methods and properties


    }
}
