/*
 * Wraps CollectionBase as an IModule list with lookup and removal by module number, deep copying
 * through each module's Clone, and sorting by number.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public class ModuleCollection: CollectionBase
	{
		public IModule this[int index]
		{
			get { return (IModule)this.List[index]; }
			set { this.List[index] = value; }
		}

		public int Add(IModule value){ return this.List.Add(value); }

		public int IndexOf(IModule value){ return this.List.IndexOf(value); }

		public void Insert(int index, IModule value){ this.List.Insert(index, value); }

		public void Remove(IModule value){ this.List.Remove(value); }

		/// <summary>
		/// Removes only the first module whose Number matches. The break is required because
		/// changing the list while the foreach is still running would throw
		/// InvalidOperationException on the next iteration. An unmatched number leaves the list
		/// unchanged.
		/// </summary>
		public void Remove(int moduleNumber) 
		{
			foreach (IModule module in this)
			{
                if (module.Number == moduleNumber)
				{
					List.Remove(module);
					break;
				}
			}
		}

		public bool Contains(IModule value){ return this.List.Contains(value); }

	    public bool Contains(int number)
	    {
	        foreach (IModule module in this)
	        {
	            if (module.Number == number)
	                return true;
	        }

	        return false;
	    }

		/// <summary>
		/// Each element is copied through its own Clone, so the new collection holds new module
		/// objects. Each copy depends on that module's injected factory.
		/// </summary>
		public CollectionBase Clone()
		{
			ModuleCollection result = new ModuleCollection();
			foreach (IModule module in this)
			{
				result.Add(module.Clone());
			}

			return result;
		}

		/// <summary>
		/// Sorts the underlying ArrayList in place by Number through ModuleComparer, which throws
		/// if any element is not an IModule.
		/// </summary>
		public void Sort()
		{
			InnerList.Sort(new ModuleComparer());
		}
	}
}
