/*
 * Wraps CollectionBase as an IModuleRange list, adding lookup by module number and an
 * element-by-element copy that goes through each range's Clone.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public class ModuleRangeCollection: CollectionBase
	{
		public IModuleRange this[int index]
		{
			get { return (IModuleRange)this.List[index]; }
			set { this.List[index] = value; }
		}

		public int Add(IModuleRange value){ return this.List.Add(value); }

		public int IndexOf(IModuleRange value){ return this.List.IndexOf(value); }

		public void Insert(int index, IModuleRange value){ this.List.Insert(index, value); }

		public void Remove(IModuleRange value){ this.List.Remove(value); }

		public bool Contains(IModuleRange value){ return this.List.Contains(value); }

		/// <summary>
		/// Returns the first range whose module number matches, or null if none does. Every range
		/// in the list must have a non-null Module, or the comparison throws.
		/// </summary>
		public IModuleRange GetModuleRange(int moduleNumber)
		{
			foreach (IModuleRange range in this)
			{
                if (range.Module.Number == moduleNumber)
					return range;
			}

			return null;
		}

		public CollectionBase Clone()
		{
			ModuleRangeCollection result = new ModuleRangeCollection();
			foreach (IModuleRange range in this)
			{
				result.Add(range.Clone());
			}

			return result;
		}
	}
}
