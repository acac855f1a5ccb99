/*
 * Carries one file path string in its FullPath property.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
	public class FullPathRequest
	{
		public string FullPath { get; set; }
	}
}
