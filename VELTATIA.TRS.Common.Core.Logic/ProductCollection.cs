using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Typed list of IProduct built on CollectionBase.
    /// </summary>
    public class ProductCollection : CollectionBase
    {
        // Gets or sets the Product at the specified index.
        public IProduct this[int index]
        {
            get { return ((IProduct)(List[index])); }
            set { List[index] = value; }
        }

        /// <summary>
        /// Adds a Product
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public int Add(IProduct product)
        {
            // The product also joins its own category's product list, so each category lists only its
            // own products. Insert and the indexer do not do this.
            if (product.Category != null && product.Category.Products != this) ((IList)product.Category.Products).Add(product);
            return (List.Add(product));
        }


        /// <summary>
        /// Returns index of product
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int IndexOf(IProduct value)
        {
            return (List.IndexOf(value));
        }


        /// <summary>
        /// Inserts a product at a specified index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void Insert(int index, IProduct value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes a referenced product
        /// </summary>
        /// <param name="value"></param>
        public void Remove(IProduct value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Returns true/false if product exists in the collection
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Contains(IProduct value)
        {
            return (List.Contains(value));
        }
        #region Additional Methods
        /// <summary>
        /// Returns a product with the specified id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IProduct GetProduct(long id)
        {
            // Linear scan that returns the first product with that ID, or null if there is none.
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ID == id) return this[i];
            }
            return null;
        }

        /// <summary>
        /// Returns true if another product in the collection already has newName
        /// </summary>
        /// <param name="prod"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public bool NameExists(IProduct prod, string newName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Entries with prod's own ID are skipped, so keeping a product's current name is
                // not a clash. The name match is exact and case-sensitive.
                if (this[i].ID == prod.ID) continue;    //Don't compare to self
                if (this[i].Name == newName) return true;
            }
            return false;
        }

        public void Sort()
        {
            ProductCollectionSorter comparer = new ProductCollectionSorter();
            // Sorts the inner list in place by Name through IProduct.CompareTo. Equal names can
            // end up in any order.
            this.InnerList.Sort(comparer);
        }
        #endregion
    }
    /// <summary>
    /// Represents a product collection sorter
    /// </summary>
    public class ProductCollectionSorter : IComparer
    {
        #region IComparer Members
        public int Compare(object x, object y)
        {
            // Casting throws if an element is not an IProduct.
            IProduct p = (IProduct)x;
            IProduct q = (IProduct)y;
            return p.CompareTo(q);
        }
        #endregion
    }
}
