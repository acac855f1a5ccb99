/*
 * Adds a combined name string alongside the inherited boolean Result flag.
 */
using System.Xml.Serialization;


namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class CombineFullNameResponse : BoolResponse
	{
		
		public string FullName { get; set; }

		public CombineFullNameResponse() : base()
		{
			
		}
	}
}
