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
    public interface IProducts : INamedObject, IWCFObject<VelvovoProduct>, IDisposable
    {
        /// <summary>
        /// DateTime value representing the last time the products list was updated.
        /// </summary>
        DateTime LastUpdated { get; set; }
        /// <summary>
        /// string value representing the sister version name.
        /// </summary>
        string Version { get; set; }
        /// <summary>
        /// string value representing the sister product name.
        /// </summary>
        string ProductName { get; set; }

        /// <summary>
        /// Patch level of the product, kept as a string.
        /// </summary>
        string PatchNumber { get; set; }

        /// <summary>
        /// Makes a new instance that is not yet saved.
        /// </summary>
        IProducts CreateProduct();
        /// <summary>
        /// gets all products list
        /// </summary>
        CollectionBase GetProductsList();

        /// <summary>
        /// get an object with the provided product name.
        /// </summary>
        IProducts GetProductByName(string productName);

        /// <summary>
        /// get an object with the provided product pid.
        /// </summary>
        IProducts GetProductById(long pid);

        /// <summary>
        /// Drops references held by this object so they are loaded again.
        /// </summary>
        void ResetReferences();
    }
}//end namespace
