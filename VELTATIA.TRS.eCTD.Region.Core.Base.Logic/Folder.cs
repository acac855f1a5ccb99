/*
 * A region-level Folder with no behaviour of its own; both constructors pass straight to the eCTD
 * core Folder.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
	public class Folder : VELTATIA.TRS.eCTD.Core.Base.Folder
	{
		public Folder()
			: base()
		{
		}

		public Folder(IFolderObject rawFolder, VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase submission)
			: base(rawFolder, submission)
		{
		}
	}
}
