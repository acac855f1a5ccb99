/*
 * Resolves product data: a product's key looked up by name, and a product name chosen by the
 * runtime type of a node.
 */
using System;

using VELTATIA.TRS.Common.Core.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
	/// <summary>
	/// Summary description for VlmProducts.
	/// </summary>
	public class VlmProducts
	{
        [Dependency()]
        public Func<IProducts> CreateProducts { get; set; }

        [InjectionConstructor()]
        public VlmProducts()
		{

		}

        /// <summary>
        /// Returns -1 when GetProductByName finds no product of that name, otherwise that product's
        /// ID.
        /// </summary>
        public long GetProductKey(string productName, string version)
        {
            IProducts products = CreateProducts();

            products = products.GetProductByName(productName);
            if (products == null)
            {
                return -1; 
            }

            return products.ID;
        }

        public string GetProductNameByINode(INode node)
        {
            // ILeaf is tested first, so a node that implements both interfaces gets the leaf
            // product name; any other node falls back to the last name.
            if (node is ILeaf)
            {
                return "eCTDXPress";
            }

            if (node is IPubNode)
            {
                return "VELVOVOPublisher";
            }

            return "VLM";
        }
    }
}
