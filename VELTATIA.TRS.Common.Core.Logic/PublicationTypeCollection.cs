/*
 * Typed list of publication types built on CollectionBase, with lookups by ID and by name and an
 * in-place sort through PublicationTypeCollectionSorter. Add also places a type into its product's
 * own list.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PublicationTypeCollection : CollectionBase
    {
        #region Methods

        public IPublicationType this[int index]
        {
            get
            {
                return (IPublicationType)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// The forward goes through CollectionBase's IList.Add, not this method, so it does not
        /// repeat. The != this check stops a type from being added twice to the product's own list.
        /// </summary>
        public int Add(IPublicationType publicationType)
        {
            // Adding a type that has a product also adds it to that product's own PublicationTypes,
            // so each product lists only its own types.
            if (publicationType.Product != null && publicationType.Product.PublicationTypes != this)
                ((IList)publicationType.Product.PublicationTypes).Add(publicationType);
            return List.Add(publicationType);
        }

        public int IndexOf(IPublicationType value)
        {
            return (List.IndexOf(value));
        }


        public void Insert(int index, IPublicationType value)
        {
            List.Insert(index, value);
        }

        public void Remove(IPublicationType value)
        {
            List.Remove(value);
        }


        public bool Contains(IPublicationType value)
        {
            return (List.Contains(value));
        }

        /// <summary>
        /// Linear search returning the first item with that ID, or null.
        /// </summary>
        public IPublicationType GetPublicationType(long id)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID == id) return this[i];
            }
            return null;
        }

        /// <summary>
        /// True when an item other than pubType, judged by ID, already has newName. The comparison
        /// is exact and case-sensitive, so "Guide" and "guide" differ.
        /// </summary>
        public bool NameExists(IPublicationType pubType,string newName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID == pubType.ID) continue;
                if (this[i].Name == newName) return true;
            }
            return false;
        }

        /// <summary>
        /// Sorts the inner list in place; the order comes from PublicationTypeCollectionSorter.
        /// </summary>
        public void Sort()
        {
            PublicationTypeCollectionSorter sorter = new PublicationTypeCollectionSorter();
            InnerList.Sort(sorter);
        }

        #endregion Methods
    }
}
