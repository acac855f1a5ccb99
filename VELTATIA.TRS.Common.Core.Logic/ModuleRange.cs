/*
 * Describes which modules a given module covers. Initialize fills the covered set from
 * Module.Number, and the class can also produce the standard five ranges and copies of itself.
 * Both module and range instances come from factory delegates that Unity injects, so CreateModule,
 * Clone and CreateModuleRanges need those delegates set.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public class ModuleRange: IModuleRange
	{
		#region Field(s)

		private CollectionBase _useModules;

		#endregion

		#region Property(s)

	    [Dependency]
	    public Func<Module> CreateModuleInstance { get; set; }

	    public Module CreateModule(int number)
	    {
	        Module result = CreateModuleInstance();
	        result.Number = number;
	        return result;
	    }

        [Dependency]
        public Func<IModuleRange> CreateModuleRange { get; set; }

        public IModule Module { get; set; }

        /// <summary>
        /// The setter stores the value through an "as" cast, so assigning any CollectionBase that
        /// is not a ModuleCollection sets the field to null.
        /// </summary>
        public CollectionBase UseModules
		{
			get { return _useModules; }
			set { _useModules = value as ModuleCollection; }
		}

		public bool UseAll { get; set; }

		#endregion

		#region Constructor(s)

		public ModuleRange()
		{
		}

		#endregion

		#region IModuleRange Members

		/// <summary>
		/// Always replaces the current set with a new empty collection. The coverage then depends
		/// on Module.Number: 1 sets UseAll and leaves the set empty; 2 covers modules 2 through 5;
		/// 3, 4 and 5 each cover only themselves. A null Module or any other number leaves an empty
		/// set and UseAll unchanged.
		/// </summary>
		public void Initialize()
		{
			_useModules = new ModuleCollection();
			ModuleCollection moduleCollection = UseModules as ModuleCollection;
			if(Module != null)
			{
				switch(Module.Number)
				{
				case 1:
					UseAll = true;
					break;
				case 2:
					moduleCollection.Add(CreateModule(2));
					moduleCollection.Add(CreateModule(3));
					moduleCollection.Add(CreateModule(4));
					moduleCollection.Add(CreateModule(5));
                    _useModules = moduleCollection;
                    break;
				case 3:
					moduleCollection.Add(CreateModule(3));
                    _useModules = moduleCollection;
                    break;
				case 4:
					moduleCollection.Add(CreateModule(4));
					_useModules = moduleCollection;
                    break;
				case 5:
					moduleCollection.Add(CreateModule(5));
					_useModules = moduleCollection;
                    break;
				}
			}
		}

		#endregion

		/// <summary>
		/// Requires Module to be set; for module 2 it returns "Module 2 Table(s)".
		/// </summary>
		public override string ToString()
		{
			return $"Module {Module.Number.ToString()} Table(s)";
		}

		/// <summary>
		/// Joins the covered module numbers with commas and trims the trailing one. For example,
		/// modules 2 to 5 give "2,3,4,5", and an empty set gives "". A null UseModules throws.
		/// </summary>
		public string GetUseModules()
		{
			string result = "";
            foreach (IModule module in UseModules)
            {
                result += module.Number + ",";
            }

            return result.Trim(',');
		}

		/// <summary>
		/// The copy shares the same Module object but gets a cloned module collection. If
		/// UseModules is null, the copy keeps whatever set its factory-created instance starts
		/// with.
		/// </summary>
		public IModuleRange Clone()
		{
			IModuleRange range = CreateModuleRange();
		    range.Module = Module;
			range.UseAll = UseAll;
			ModuleCollection collection = UseModules as ModuleCollection;
			if (collection != null)
			{
				range.UseModules = collection.Clone();
				UseModules = collection;
			}
			return range;
		}

		/// <summary>
		/// Builds five initialized ranges for modules 1 to 5, in that order, so range 1 has UseAll
		/// set and range 2 covers 2,3,4,5.
		/// </summary>
		public CollectionBase CreateModuleRanges()
		{
			ModuleRangeCollection result = new ModuleRangeCollection();
			for(int i = 1; i <= 5; i++)
			{
				IModuleRange tableRange = CreateModuleRange();
			    tableRange.Module = CreateModule(i);
				tableRange.Initialize();
				result.Add(tableRange);
			}

			return result;
		}
	}
}
