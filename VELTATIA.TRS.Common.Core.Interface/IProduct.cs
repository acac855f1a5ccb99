using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Interface definition for VelvovoProduct which represents a
    /// non-publishable SISTERScan Product. The Product value is
    /// selectable from a drop-down in the SISTERScan validation 
    /// framework. Users will be able to add or remove new products
    /// to and from the list when they need.
    /// </summary>
    public interface IProduct : INamedObject, IComparable, IWCFObject<IpubExplorer>
    {
        /// <summary>
        /// Category the product belongs to; GetProductList filters on it.
        /// </summary>
        ICategory Category { get; set; }
        /// <summary>
        /// Explorer type of this product record.
        /// </summary>
        PubExplorerType PubExplorerType { get; }
        /// <summary>
        /// Products in one category; the overload without a category returns every product.
        /// </summary>
        CollectionBase GetProductList(ICategory category);

        CollectionBase GetProductList();

        /// <summary>
        /// Finds a product from both its name and its category name, since a name alone may be used
        /// in more than one category.
        /// </summary>
        IProduct GetProduct(string prodName, string ctgName);

        /// <summary>
        /// Publication types linked to this product.
        /// </summary>
        CollectionBase PublicationTypes { get; set; }
    }
}//end namespace
