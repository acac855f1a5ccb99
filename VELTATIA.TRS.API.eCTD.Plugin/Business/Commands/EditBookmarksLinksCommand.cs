using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    ///  Command for update bookmarks & links
    /// </summary>
    public class EditBookmarksLinksCommand : BaseCommand
    {
        #region public methods and properties

        /// <summary>
        /// Gets command name
        /// </summary>
        public override string Name => "EditBookmarksLinksCommandService";

        /// <summary>
        /// Runs the service
        /// </summary>
        public override async Task<bool> Run()
        {
            // HasPrivilege is not overridden, so the base class alone decides access. Run does no
            // work and always reports success.
            return await Task.FromResult(true);
        }

        #endregion public methods and properties

     
    }
}
