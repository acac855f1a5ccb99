/*
 * Wraps crypto provider data typed by its interface, so any implementation can be returned; the
 * value constructor assigns it after base construction.
 */
using System.Xml.Serialization;
using cryptoData = VELTATIA.TRS.Common.Security.Interface.ICryptoProviderData;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class CryptoProviderDataResponse : ResponseBase
	{
		public cryptoData Result { get; set; }

		public CryptoProviderDataResponse() : base()
		{
			
		}

		public CryptoProviderDataResponse(cryptoData res) : this()
		{
			Result = res;
		}
	}
}
