/*
 * Implements IPubAppSummary with a single get-only TemplateNodeId that nothing here assigns, so it
 * stays null unless a subclass overrides it.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public class PubAppSummaryLogic : IPubAppSummary
	{
		#region IPubAppSummary Members

        public virtual ITemplateNodeId TemplateNodeId
		{
			get;
		}

		#endregion
	}
}
