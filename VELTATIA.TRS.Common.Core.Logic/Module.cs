/*
 * Represents a numbered module that can copy itself, build the standard set of modules 1 to 5, and
 * order itself by Number. New instances come from a factory delegate that Unity injects as a
 * property.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public class Module : IModule
	{
        public int Number { get; set; }

	    public Module()
	    {
	    }

        /// <summary>
        /// Property injection sets this factory after construction. Clone and CreateModules invoke
        /// it, so both throw NullReferenceException on an instance created without the container.
        /// </summary>
        [Dependency]
	    public Func<IModule> CreateModule { get; set; }

        public override string ToString()
		{
			return $"Module {Number.ToString()}";
		}

		public IModule Clone()
		{
			IModule result = CreateModule();
		    result.Number = Number;
			return result;
		}

		public CollectionBase CreateModules()
		{
			ModuleCollection result = new ModuleCollection();
			for (int i = 1; i <= 5; i++)
			{
				IModule mod = CreateModule();
			    mod.Number = i;
				result.Add(mod);
			}

			return result;
		}


		/// <summary>
		/// Orders modules by Number only, so two distinct modules with the same number compare as
		/// equal. A null argument or an object that is not an IModule throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			IModule other = obj as IModule;
			if (other == null)
                throw new ArgumentException("Trying to compare to an object that is not a module object");

			if (Number < other.Number)
				return -1;
			else if (Number > other.Number)
				return 1;

			return 0;
		}
	}
}
