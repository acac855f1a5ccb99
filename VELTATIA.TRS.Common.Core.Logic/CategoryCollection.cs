/*
 * Typed list of ICategory built on CollectionBase. It adds lookup by ID, a name clash check and
 * sorting by Name through CategoryCollectionSorter.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Logic
{
  /// <summary>
  /// Summary description for CategoryCollection.
  /// </summary>
  public class CategoryCollection : CollectionBase
  {
    public ICategory this[int index]
    {
      get { return (ICategory)List[index]; }
      set { List[index] = value; }
    }

    public int Add(ICategory value)
    {
      return (List.Add(value));
    }

    public int IndexOf(ICategory value)
    {
      return (List.IndexOf(value));
    }

    public void Insert(int index, ICategory value)
    {
      List.Insert(index, value);
    }

    public void Remove(ICategory value)
    {
      List.Remove(value);
    }

    public bool Contains(ICategory value)
    {
      // If value is not of type Category, this will return false.
      return (List.Contains(value));
    }

    /// <summary>
    /// Linear scan that returns the first entry with a matching ID, or null.
    /// </summary>
    public ICategory GetCategory(long id)
    {
      for (int i = 0; i < Count; i++)
      {
        if (this[i].ID == id)
          return this[i];
      }
      return null;
    }

    /// <summary>
    /// Skips the entry whose ID equals ctg's, so keeping one's own name is not a clash. The
    /// comparison is ordinal and case-sensitive.
    /// </summary>
    public bool NameExists(ICategory ctg, string newName)
    {
      for (int i = 0; i < Count; i++)
      {
        if (this[i].ID == ctg.ID)
          continue;

        if (this[i].Name == newName)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Sorts InnerList in place by Name.
    /// </summary>
    public void Sort()
    {
      CategoryCollectionSorter cs = new CategoryCollectionSorter();
      InnerList.Sort(cs);
    }
  }
}
