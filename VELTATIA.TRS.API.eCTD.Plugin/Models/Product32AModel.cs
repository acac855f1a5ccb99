/*
 * Flat string form of a 3.2.A product row: product, substance, dosage form and strength,
 * manufacturer, folder name, node group and ID.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class Product32AModel
    {
        public string Product { get; set; }
        public string Substance { get; set; }
        public string DosageForm { get; set; }
        public string DosageStrength { get; set; }
        public string Manufacturer { get; set; }
        public string FolderName { get; set; }
        public string NodeGroupID { get; set; }
        public string Id { get; set; }
    }
}
