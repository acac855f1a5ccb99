/*
 * Commands take string parameters, report privilege and visibility asynchronously, run, and are
 * disposable.
 */
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
	public interface ICommand : IDisposable
	{
		string Name { get; }

		void Initialize(params string[] parameters);

		Task<bool> HasPrivilege();
		
		Task<bool> IsVisible();

		Task<bool> Run();
	}
}
