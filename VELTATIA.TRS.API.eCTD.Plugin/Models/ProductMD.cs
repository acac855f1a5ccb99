/*
 * One product record as MetaDataObject values, including ProductIndex, which Product32AMD lacks.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class ProductMD
{
	public MetaDataObject Product { get; set; }

	public MetaDataObject DosageForm { get; set; }

	public MetaDataObject DosageStrength { get; set; }

	public MetaDataObject Manufacturer { get; set; }

	public MetaDataObject FolderName { get; set; }

	public MetaDataObject ProductIndex { get; set; }
}
