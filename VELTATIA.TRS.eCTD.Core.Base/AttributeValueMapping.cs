using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	/// <summary>
	/// One translation pair: an VELVOVO value and the DMS value it becomes.
	/// </summary>
	public class AttributeValueMapping : IAttributeValueMapping
	{	
		protected Common.Core.Logic.AttributeValueMapping _mapping = null;
		
		public AttributeValueMapping(Common.Core.Logic.AttributeValueMapping mapping)
		{
			_mapping = mapping;
		}

		public virtual string VelvovoValue
		{
			get
			{
				return _mapping.DataModel.VelvovoValue;
			}
		}

		public virtual string DmsValue
		{
			get
			{
				return _mapping.DataModel.DmsValue;
			}
		}
	}	
}
