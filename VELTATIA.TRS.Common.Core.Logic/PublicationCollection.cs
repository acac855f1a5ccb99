/*
 * Keeps an ordered list of IPublication items on top of CollectionBase, with lookup by ID,
 * membership tests and in-place sorting through PublicationCollectionSorter. Adding a publication
 * also links its PublicationType back to this collection, so the collection that adds an item last
 * becomes that type's Publications.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Summary description for PublicationCollection.
    /// </summary>
    public class PublicationCollection : CollectionBase
    {
        public IPublication this[int index]
        {
            get { return (IPublication)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IPublication publication)
        {
            // Only a publication with a PublicationType gets the back-link; the item itself is
            // stored either way.
            if (publication.PublicationType != null)
                publication.PublicationType.Publications = this;

            return List.Add(publication);
        }

        public int IndexOf(IPublication value)
        {
            return List.IndexOf(value);
        }

        public IPublication GetPublication(long id)
        {
            // Linear scan that returns the first item with a matching ID, or null when none
            // matches or the list is empty.
            foreach (IPublication item in this)
            {
                if (item.ID == id)
                    return item;
            }

            return null;
        }

        public void Insert(int index, IPublication value)
        {
            List.Insert(index, value);
        }

        public void Remove(IPublication value)
        {
            List.Remove(value);
        }

        public bool Contains(IPublication value)
        {
            return List.Contains(value);
        }

        [Obsolete("DO NOT USE AS THE PUBLICATIONCOLLECTION IS NOT THAT OF JUST THIS PUBLICATION TYPE INSTEAD, USE Publication.PublicationExists")]
        public bool NameExists(IPublication pub, string newName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Skipping the item with the same ID lets a publication keep its current name
                // without being reported as a clash.
                if (this[i].ID == pub.ID) { continue; }
                if (this[i].Name == newName) { return true; }
            }
            return false;
        }

        public void Sort()
        {
            PublicationCollectionSorter pubSorter = new PublicationCollectionSorter();
            // Sorts InnerList directly, so the order comes from each publication's CompareTo.
            InnerList.Sort(pubSorter);
        }
    }
}
