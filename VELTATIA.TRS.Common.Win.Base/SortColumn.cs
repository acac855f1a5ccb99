using System;

using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Win.Base
{
  /*
   * Defines SortColumn values to be used with SortableList class.
   * Hopefully this class should have no overhead when compared with an integer reference.
   */
  public class SortColumn
  {
    /// <summary>
    /// Creates an object that "points" to the parameter in  our Arraylist that contains our column value (eg: string "Name","Age")
    /// </summary>
    private int _colNumber;
    /// <summary>
    /// Sorting strategy of the column.
    /// </summary>
    private string[] _customSortType;
    /// <summary>
    /// Type of column.  This value is passed in to control sort behavior.
    /// </summary>
    private ColumnType _colType;
    /// <summary>
    /// This value says if the ColumnType property was set or passed in through 
    /// the constructor.  This affects how our Comparer handles child columns.
    /// </summary>
    private bool _typeSetInConstructor;
    /// <summary>
    /// This value controls the children sort columns.
    /// </summary>
    private SortColumn _reRunNode;

    /// <summary>
    /// Defaults to column 0 sorted as a string, with the type not fixed by the constructor.
    /// </summary>
    public SortColumn ()
    {
      this._colNumber = 0;
      this._colType = ColumnType.String;
      this._reRunNode = null;
      this._typeSetInConstructor = false;
    }

    public SortColumn (int columnNum)
    {
      this._colNumber = columnNum;
      this._colType = ColumnType.String;
      this._reRunNode = null;
      this._typeSetInConstructor = false;
    }

    /// <summary>
    /// An explicit type marks it as set by the constructor, which the comparer treats differently
    /// for child columns.
    /// </summary>
    public SortColumn (int columnNum, ColumnType type)
    {
      this._colNumber = columnNum;
      this._colType = type;
      this._typeSetInConstructor = true;
      this._reRunNode = null;
    }

    /// <summary>
    /// When a certain sortSequencing is specified.
    /// </summary>
    /// <param name="columnNum"></param>
    /// <param name="param"></param>
    public SortColumn (int columnNum, params string[] param)
    {
      this._colNumber = columnNum;
      this._customSortType = param;
      this._colType = ColumnType.SortSequencing;
      this._typeSetInConstructor = true;
      this._reRunNode = null;
    }

    public SortColumn ReRunNode
    {
      get { return this._reRunNode; }
      // Throws on null because the child's flag is written after the assignment.
      set
      {
        this._reRunNode = value;
        //We want the children to decide on their own
        this._reRunNode._typeSetInConstructor = false;
      }
    }

    public int ColumnNumber
    {
      get { return this._colNumber; }
      set { this._colNumber = value; }
    }

    public ColumnType ColumnType
    {
      get { return this._colType; }
      // Setting the type here leaves TypeSetInConstructor unchanged.
      set { this._colType = value; }
    }

    public string[] CustomSortArray
    {
      get { return _customSortType; }
      set { _customSortType = value; }
    }

    /// <summary>
    /// If the ColumnType property was set by passing in the ColumnType to the constructor.
    /// </summary>
    public bool TypeSetInConstructor
    {
      get { return _typeSetInConstructor; }
    }
  }
}
