/*
 * Copies first, then removes one equal element for each item in second.
 */
using System.Collections;

namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
	public class Enumerable
	{
		public IEnumerable Except(ICollection first, IEnumerable second)
		{
			ArrayList arrayList = new ArrayList(first);
			foreach (object obj in second)
				arrayList.Remove(obj);
			return arrayList;
		}
	}
}
