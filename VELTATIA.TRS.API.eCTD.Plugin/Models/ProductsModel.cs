/*
 * A product's numeric key and its name.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ProductsModel
    {
        public long ProductKey { get; set; }
        public string ProductName { get; set; }
    }
}
