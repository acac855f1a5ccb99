using VELTATIA.TRS.Common.ICH.Base.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
	/// <summary>
	/// needs to be implemented by each ich base implementation
	/// </summary>
	public class IchImportEctdLogic : IIchImportEctdLogic
	{
	}
}
