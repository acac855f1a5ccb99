/*
 * Keeps an ordered list of products in which no two entries share name, manufacturer, dosage form
 * and dosage strength. Add calls Select to find an entry matching on those four fields, appends
 * the product if none exists, and otherwise merges the two into one entry. The merged entry keeps
 * the other's excipients and stays at the stored entry's position.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    public class ProductCollection
    {
        private readonly List<IProduct> _list = new List<IProduct>();

        public IProduct Add(IProduct product)
        {
            var siblingProduct = Select(product);
            if (siblingProduct == null)
            {
                _list.Add(product);
                return product;
            }

            // The new product replaces the stored one only when the stored entry has no folder
            // name and the new one has. It takes over the stored excipients and its index, so list
            // order is kept.
            if (StringHelper.IsNullOrEmpty(siblingProduct.FolderName, true) &&
                !StringHelper.IsNullOrEmpty(product.FolderName, true))
            {
                product.AddExcipients(siblingProduct.Excipients);
                int productIndex = _list.IndexOf(siblingProduct);
                _list.Remove(siblingProduct);
                _list.Insert(productIndex, product);
                return product;
            }

            // In every other case the stored entry wins and absorbs the new excipients, including
            // when both or neither have a folder name.
            siblingProduct.AddExcipients(product.Excipients);
            return siblingProduct;
        }

        public IProduct[] ToArray()
        {
            return _list.ToArray();
        }

        /// <summary>
        /// Returns the first entry whose four fields all match, or null when none does.
        /// </summary>
        public IProduct Select(IProduct product)
        {
            foreach (var item in _list)
            {
                if (!StringHelper.Equals(item.Name, product.Name, true, false, false)) { continue; }
                if (!StringHelper.Equals(item.Manufacturer, product.Manufacturer, true, false, false)) { continue; }
                if (!StringHelper.Equals(item.DosageForm, product.DosageForm, true, false, false)) { continue; }
                if (!StringHelper.Equals(item.DosageStrength, product.DosageStrength, true, false, false)) { continue; }
                return item;
            }
            return null;
        }
    }
}
