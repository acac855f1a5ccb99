using System.Collections;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	public class AttributeValueMappingCollection : IAttributeValueMappingCollection
	{
		protected ArrayList _mappings = new ArrayList();
		
		public virtual void Add(IAttributeValueMapping mapping) 
		{
			_mappings.Add(mapping);
		}

		/// <summary>
		/// The first mapping whose VELVOVO value matches the value's string form wins. Null converts to
		/// an empty string. With no match the value is returned unchanged.
		/// </summary>
		public virtual object GetDmsValue(object value)
		{
			foreach (IAttributeValueMapping mapping in _mappings)
			{
				if (StringHelper.Equals(mapping.VelvovoValue, System.Convert.ToString(value), false, true, false))
					return mapping.DmsValue;
			}

			return value;
		}
    }
}
