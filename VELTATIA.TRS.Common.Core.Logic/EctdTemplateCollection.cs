using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// EctdTemplateCollection contains a collection of IEctdTemplate objects.
	/// </summary>
	public class EctdTemplateCollection : CollectionBase
	{
		public IEctdTemplate this[int index]
		{
			get { return (IEctdTemplate)List[index]; }
		}

		public int Add(IEctdTemplate value)
		{
			return List.Add(value);
		}
	}
}
