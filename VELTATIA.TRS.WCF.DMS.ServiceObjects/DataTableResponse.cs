/*
 * Returns a System.Data DataTable as Result; the parameterless constructor leaves it null until
 * set.
 */
using System.Data;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DataTableResponse : ResponseBase
	{
		public DataTable Result	{ get; set; }

		public DataTableResponse() : base()
		{
			
		}

		public DataTableResponse(DataTable res) : this()
		{
			Result = res;
		}

	}
}
