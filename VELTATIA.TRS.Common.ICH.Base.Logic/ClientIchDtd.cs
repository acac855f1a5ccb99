using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
	/// <summary>
	/// Interface for ICH Dtd base
	/// </summary>
	public abstract class ClientIchDtd : ClientIch, IClientIchDtd
	{
		/// <summary>
		/// Gets ICH DTD version
		/// </summary>
		public abstract string IchDtdVersion { get; }
	}
}
