using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Framework.Logic;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    /// <summary>
    /// Command service that decides whether the selected document can be split.
    /// </summary>
    public class SplitDocumentCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IPubNodeHelper> GetPubNodeHelper { get; set; }

        [Dependency]
        public Func<PubDragDrop> CreatePubDragDrop { get; set; }

        public override string Name
        {
            get
            {
                return "SplitDocumentCommandService";
            }
        }

        /// <summary>
        /// Gets or sets last selected node Id.
        /// </summary>
        protected long SelectedNodeId { get; set; }

        /// <summary>
        /// Gets or sets whether count page number for PDF files.
        /// </summary>
        protected bool EnabledPageCount { get; set; }

        /// <summary>
        /// Initialize needed parameters.
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            // Parameters are the node id, then the page-count flag. Missing values give 0 and
            // false. Text that cannot be converted throws here, outside any catch.
            SelectedNodeId = Parameters.Length > 0 ? Convert.ToInt64(Parameters[0]) : 0;
            EnabledPageCount = Parameters.Length > 1 ? Convert.ToBoolean(Parameters[1]) : false;
        }

        /// <summary>
        /// Overrided method, triggered when command user interface buttons are rendering.
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            bool hasPrivilege = false;
            try
            {
                var node = GetPubNodeHelper.Invoke().GetNode(SelectedNodeId);
                // A missing node or document means there is nothing to split, so the answer is no.
                if (node == null)
                {
                    return await Task.FromResult(hasPrivilege);
                }
                var document = node.Document;
                if (document == null)
                {
                    return await Task.FromResult(hasPrivilege);
                }
                int count = 0;
                // When the flag is set, pages are counted from the file through PubDragDrop.
                // Otherwise the stored PdfPageCount is trusted as it stands.
                if (EnabledPageCount)
                {
                    // Count the number of pages.
                    count = CreatePubDragDrop.Invoke().GetPageCount(document, true);
                }
                else
                {
                    // Get the number of pages.
                    count = document.PdfPageCount;
                }
                // Splitting needs at least one page. A count of zero or below gives no.
                if (count > 0)
                {
                    hasPrivilege = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("HasPrivilege throws exception", ex);
            }
            return await Task.FromResult(hasPrivilege);
        }

        /// <summary>
        /// Overrided method, is not base on this.
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> Run()
        {
            // Unlike the other commands, this returns true.
            return await Task.FromResult(true);
        }
    }
}
