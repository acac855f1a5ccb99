/*
 * Display modes numbered in declaration order, from ShowAllDocumentTypes at 0 to
 * ShowCurrentVersionJSONOnly at 9.
 */
namespace VELTATIA.TRS.API.Core.Models
{
	public enum DmsDisplayMode
	{
		ShowAllDocumentTypes = 0,
		ShowPDFOnly,
		ShowCurrentVersion,
		ShowCurrentVersionAndRenditions,
		ShowAllVersionsAndRenditions,
		ShowAllVersions,
		ShowCurrentPdfRendition,
		ShowAllPdfVersions,
		ShowJSONOnly,
		ShowCurrentVersionJSONOnly
	}
}
