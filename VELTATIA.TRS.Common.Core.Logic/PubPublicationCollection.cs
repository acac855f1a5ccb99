using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// PubPublicationCollection contains a collection of IPubPublication objects, in the order added.
	/// </summary>
	public class PubPublicationCollection : CollectionBase
	{
		public IPubPublication this[int index]
		{
			get { return (IPubPublication)List[index]; }
		}

		public int Add(IPubPublication value)
		{
			return List.Add(value);
		}
	}
}
