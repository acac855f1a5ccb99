/*
 * Overrides the base dialog logic so that removing a selected submission does nothing.
 */
namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic;

using VELTATIA.TRS.Common.Core.Interface;
using Core.Base.Logic;

public class RemoveApplicatonDlgLogic : RemoveApplicationDlgLogic
{
	public override void RemoveSubmission(ISubmission selSubmission)
	{
		//Do nothing
	}
}
