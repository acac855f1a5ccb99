/*
 * Holds an IModule, a UseAll flag and a UseModules collection, with Clone for copies and
 * CreateModuleRanges for building a collection.
 */
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Summary description for IModuleRange.
	/// </summary>
	public interface IModuleRange
	{
		IModule Module { get; set; }
		bool UseAll { get; set; }
        CollectionBase UseModules { get; set; }

		IModuleRange Clone();
        CollectionBase CreateModuleRanges();

        string GetUseModules();
		string ToString();

		void Initialize();
	}
}
