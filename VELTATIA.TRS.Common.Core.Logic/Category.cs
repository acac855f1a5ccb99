/*
 * Represents one category record whose ID and Name are read and written straight through an
 * IpubExplorer data model. Lookup methods query the explorer repository for rows of the category
 * type, get a new ICategory from the injected factory for each row and fill it with Data2Object.
 * InsertDb, UpdateDb and DeleteDb write the data model through the repository and then clear the
 * whole object cache. The repository and cache manager come from injected factory delegates on
 * first use and are kept in fields, so the Dependency properties must be set before any database
 * call.
 */
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Data;

namespace VELTATIA.TRS.Common.Core.Logic
{
  /// <summary>
  /// Summary description for Category.
  /// </summary>
  public class Category : NameObject, ICategory
  {
    private IDBExplorerRepository _dbExplorerRepository;
    private ObjectCacheManager _objectCacheManager;

    #region IComparable Members

    /// <summary>
    /// Orders categories by Name with string.CompareTo. Null or any non-ICategory object makes the
    /// as-cast yield null, which raises ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
      ICategory objCategory = obj as ICategory;
      if (objCategory == null)
        throw new ArgumentException("Trying to compare to an object that is not a Category object");

      return this.Name.CompareTo(objCategory.Name);
    }

    #endregion

    public CollectionBase Products { get; set; }

    #region ICategory Members

    /// <summary>
    /// ID and Name read through DataModel, which the constructor and Data2Object always set.
    /// </summary>
    public override long ID
    {
      get { return DataModel.PubExplorerKey; }
      set { DataModel.PubExplorerKey = value; }
    }

    public override string Name
    {
      get { return DataModel.Name; }
      set { DataModel.Name = value; }
    }

    /// <summary>
    /// The constructor stores this value as the record's Type, and the lookups filter on it.
    /// </summary>
    public PubExplorerType PubExplorerType
    {
      get { return PubExplorerType.Category; }
    }

    #endregion

    #region Constructors

    public Category()
    {
      Products = new ProductCollection();
      // A new record has no parent, marked by ParentObjectKey -1, and its Type is the Category
      // value.
      DataModel = new IpubExplorer() { Type = (long)PubExplorerType, ParentObjectKey = -1 };
    }
	#endregion

	/// <summary>
	/// Returns an empty CategoryCollection when the "tbIpubExplorer" table has no rows. Otherwise
	/// it returns one category per row, in repository order.
	/// </summary>
	public virtual CollectionBase GetCategoryList(IUser user)
	{
		DataSet objDS = this.DBExplorerRepository.GetPubExplorersbyType(Convert.ToInt64(PubExplorerType.Category));
		CategoryCollection lstCategory = new CategoryCollection();

		if (objDS.Tables["tbIpubExplorer"].Rows.Count == 0)
			return lstCategory;

		foreach (DataRow objDR in objDS.Tables["tbIpubExplorer"].Rows)
		{
			// Each row gets its own instance from the factory, so no entry shares this object's
			// DataModel.
			ICategory objCategory = GetCategoryService();
			objCategory.Data2Object(objDR);
			lstCategory.Add(objCategory);
		}

		return lstCategory;
	}
	/// <summary>
	/// Runs the same query as GetCategoryByName but reads the table named "ipub_explorer". It maps
	/// only the first matching row and returns null when there is none.
	/// </summary>
	public virtual ICategory GetCategory(string ctgName)
	{
		DataSet objDS = this.DBExplorerRepository.GetPubExplorersbyTypeandName(Convert.ToInt64(PubExplorerType.Category), ctgName);

		if (objDS.Tables["ipub_explorer"].Rows.Count == 0)
			return null;

		DataRowCollection drs = objDS.Tables["ipub_explorer"].Rows;

		ICategory objCategory = null;
		if (drs.Count > 0)
		{
			objCategory = GetCategoryService();
			objCategory.Data2Object(drs[0]);
		}

		return objCategory;
	}
	#region Dependency injected properties
	[Dependency]
	public Func<IDBExplorerRepository> GetDBExplorerRepository { set; get; }
	/// <summary>
	/// Calls the factory once and keeps the result. It returns null if no factory was injected, and
	/// the calling method then throws NullReferenceException.
	/// </summary>
	protected IDBExplorerRepository DBExplorerRepository
	{
		get
		{
			if (_dbExplorerRepository == null && this.GetDBExplorerRepository != null)
			{
				_dbExplorerRepository = this.GetDBExplorerRepository();
			}
			return _dbExplorerRepository;
		}
	}

	[Dependency]
	public Func<ICategory> GetCategoryService { set; get; }

	[Dependency]
	public Func<ObjectCacheManager> GetObjectCacheManager { set; get; }
	#endregion

	#region private properties for DI objects

	private ObjectCacheManager ObjectCacheManager
	{
		get
		{
			if (_objectCacheManager == null && this.GetObjectCacheManager != null)
				_objectCacheManager = this.GetObjectCacheManager();
			return _objectCacheManager;
		}
	}
	#endregion
	#region IWCFObject Members

	public IpubExplorer DataModel { get; set; }

	public void InsertDb()
	{
		// Writes the key returned by AddNew back so that ID names the new row, then clears the
		// cache so cached lists see the change.
		this.DataModel.PubExplorerKey = Convert.ToInt64(this.DBExplorerRepository.AddNew(this.DataModel));
		ObjectCacheManager.ClearAll();
	}

	public void DeleteDb()
	{
		// Deletes by the current key and then clears the whole cache, as insert and update do.
		this.DBExplorerRepository.Delete(DataModel.PubExplorerKey);
		ObjectCacheManager.ClearAll();
	}

	public void UpdateDb()
	{
		this.DBExplorerRepository.Update(this.DataModel);
		ObjectCacheManager.ClearAll();
	}

	/// <summary>
	/// Replaces DataModel with a new model built from the row. Name becomes null for DBNull, and
	/// Type and ParentObjectKey become null as well. PubExplorerKey must be present, because DBNull
	/// turns into an empty string, which long.Parse rejects. For example, Type DBNull with
	/// ParentObjectKey "12" gives Type null and ParentObjectKey 12.
	/// </summary>
	public IpubExplorer Data2Object(DataRow row)
	{
		DataModel = new IpubExplorer
		{
			PubExplorerKey = long.Parse(row["PubExplorerKey"].ToString()),
			Name = row.Field<string>("Name"),
			Type = row["Type"] != DBNull.Value ? long.Parse(row["Type"].ToString()) : (long?)null,
			ParentObjectKey = row["ParentObjectKey"] != DBNull.Value ? long.Parse(row["ParentObjectKey"].ToString()) : (long?)null

		};
		return DataModel;
	}

	/// <summary>
	/// Maps only the first row of "tbIpubExplorer" whose name matches, or returns null.
	/// </summary>
	public virtual ICategory GetCategoryByName(string ctgName)
	{
		DataSet objDS = this.DBExplorerRepository.GetPubExplorersbyTypeandName(Convert.ToInt64(PubExplorerType.Category), ctgName);

		if (objDS.Tables["tbIpubExplorer"].Rows.Count == 0)
			return null;

		DataRowCollection drs = objDS.Tables["tbIpubExplorer"].Rows;

		ICategory objCategory = null;
		if (drs.Count > 0)
		{
			objCategory = GetCategoryService();
			objCategory.Data2Object(drs[0]);
		}

		return objCategory;
	}
	#endregion
}
}
