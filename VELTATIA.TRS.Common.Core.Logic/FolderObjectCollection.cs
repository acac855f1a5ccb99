using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// FolderObjectCollection contains a collection of IFolderObject objects, in the order added.
	/// </summary>
	public class FolderObjectCollection : CollectionBase
	{
		public IFolderObject this[int index]
		{
			get { return (IFolderObject)List[index]; }
			set { List[index] = value; }
		}

		public int Add(IFolderObject value)
		{
			return List.Add(value);
		}

		/// <summary>
		/// Adds every folder of the sequence; an element that is not a folder throws
		/// InvalidCastException, leaving the earlier ones added.
		/// </summary>
		public void AddRange(IEnumerable folders)
		{
			foreach (IFolderObject folder in folders)
			{
				Add(folder);
			}
		}

		public IFolderObject[] ToArray()
		{
			var array = new IFolderObject[Count];
			List.CopyTo(array, 0);
			return array;
		}
	}
}
