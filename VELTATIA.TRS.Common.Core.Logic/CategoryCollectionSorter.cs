/*
 * Sorts categories by Name by casting both operands to ICategory and delegating to CompareTo.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
  /// <summary>
  /// Summary description for Sorter.
  /// </summary>
  public class CategoryCollectionSorter : IComparer
  {
    #region IComparer Members

    /// <summary>
    /// A non-ICategory operand throws InvalidCastException.
    /// </summary>
    public int Compare(object x, object y)
    {
      ICategory objX = (ICategory)x;
      ICategory objY = (ICategory)y;
      return objX.CompareTo(objY);
    }

    #endregion
  }
}
