/*
 * Exposes eCTD applications together with the access privileges a user holds on them, backed by
 * ACL entries. Collaborators arrive through Unity as factory delegates, and the application and
 * ACL repository are created lazily on first use and cached. Grant and Revoke write or delete an
 * ACL row for the wrapped Application. The query methods read privilege datasets and turn each row
 * into an application via Data2Object. Each application is wrapped with
 * CreateGrantedEctdApplication and returned in a GrantedEctdApplicationCollection. Combined
 * queries go through the application's combined-privilege logic and are used only when the caller
 * is an IUser; other callers read direct ACL rows from the repository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
  /// <summary>
  /// Each instance both wraps one application with a privilege set and acts as the query service
  /// that builds such wrappers through CreateGrantedEctdApplication.
  /// </summary>
  public class GrantedEctdApplication : IGrantedEctdApplication
  {
    /// <summary>
    /// Cache for the EctdApplication property, filled from GetEctdApplication on first read.
    /// </summary>
    private IEctdApplication _eCTDApplication = null;
    /// <summary>
    /// Cache for the DBAclEntryRepository property, filled from GetDBAclEntryRepository on first
    /// read.
    /// </summary>
    private IDBAclEntryRepository _dbAclEntryRepository = null;


    #region Realization IGrantedEctdApplication

    #region Dependency

    /// <summary>
    /// Factory for regional objects, used to resolve the region an application belongs to before
    /// combined privileges are computed.
    /// </summary>
    [global::Unity.Dependency]
    public Func<IRegionalObject> CreateRegionalObject
    {
      get;
      set;
    }

    [global::Unity.Dependency]
    public Func<IEctdApplication> GetEctdApplication
    {
      get;
      set;
    }

    /// <summary>
    /// Returns null while GetEctdApplication is unset; after the first successful call the same
    /// instance is reused. The per-row application objects in the queries therefore come from
    /// GetEctdApplication directly rather than from this property.
    /// </summary>
    protected IEctdApplication EctdApplication
    {
      get
      {
        if (_eCTDApplication == null && GetEctdApplication != null)
        {
          _eCTDApplication = GetEctdApplication();
        }

        return _eCTDApplication;
      }
    }

    /// <summary>
    /// Not injected; it is set by the constructors or by callers, and Grant reads from it the flag
    /// written to the ACL row.
    /// </summary>
    public IPrivileges Privileges
    {
      get;
      set;
    }

    [global::Unity.Dependency]
    public Func<IDBAclEntryRepository> GetDBAclEntryRepository
    {
      get;
      set;
    }

    /// <summary>
    /// Returns null while GetDBAclEntryRepository is unset; otherwise it creates the repository
    /// once and reuses it.
    /// </summary>
    protected IDBAclEntryRepository DBAclEntryRepository
    {
      get
      {
        if (_dbAclEntryRepository == null && GetDBAclEntryRepository != null)
        {
          _dbAclEntryRepository = GetDBAclEntryRepository();
        }

        return _dbAclEntryRepository;
      }
    }

    /// <summary>
    /// Builds the wrapper returned by every query; it receives the application and the privilege
    /// set chosen for it.
    /// </summary>
    [global::Unity.Dependency]
    public Func<IEctdApplication, IPrivileges, IGrantedEctdApplication> CreateGrantedEctdApplication
    {
      get;
      set;
    }

    /// <summary>
    /// Source of the privilege dataset used by IsGrantedUserToAnyApplication and by the fallback in
    /// GetGrantedApplication.
    /// </summary>
    [global::Unity.Dependency]
    public Func<IGrantedObject> GetGrantedObject
    {
      get;
      set;
    }

    #endregion

    /// <summary>
    /// Leaves Privileges unset, so Privileges must be assigned before Grant is called.
    /// </summary>
    public GrantedEctdApplication(IEctdApplication app)
    {
      Application = app;
    }

    /// <summary>
    /// Unity uses this constructor; the object starts with privileges loaded from
    /// AccessPrivileges.Enabled, and Grant writes that flag unless Privileges is replaced.
    /// </summary>
    [global::Unity.InjectionConstructor]
    public GrantedEctdApplication()
    {
      if (Privileges == null)
      {
        Privileges = new Privileges().LoadPrivileges(typeof(AccessPrivileges), (long)AccessPrivileges.Enabled);
      }
    }

    [global::Unity.InjectionMethod]
    public void Initialize()
    {

    }

    public GrantedEctdApplication(IEctdApplication app, IPrivileges priv)
    {
      Application = app;
      Privileges = priv;
    }

    public IEctdApplication Application
    {
      get;
      set;
    }

    /// <summary>
    /// Alias of Application for the granted-object contract; assigning anything that is not an
    /// EctdApplication leaves Application null.
    /// </summary>
    public IIdObject Object
    {
      get
      {
        return Application;
      }
      set
      {
        Application = value as EctdApplication;
      }
    }

    public ObjectType TargetObjectType
    {
      get;
      set;
    }

    public long ProductID
    {
      get;
      set;
    }

    /// <summary>
    /// Adds an ACL row linking the user to the wrapped application with the flag taken from
    /// Privileges. Privileges and a repository factory must be set, and the application is reached
    /// through Object.
    /// </summary>
    public void Grant(ISecurityObject user)
    {
      var aclEntry = new Data.Domain.VelvovoAclentry
      {
        ProductKey = 1,
        ObjectType = Convert.ToInt32(ObjectType.Application),
        ObjectKey = Object.ID,
        UserKey = user.ID,
        Privilege = Privileges.GetPrivilegeFlag(typeof(AccessPrivileges))
      };

      DBAclEntryRepository.AddNew(aclEntry);
    }

    /// <summary>
    /// Deletes the ACL row matched by object type, application key and user key; no privilege or
    /// product key is set on the row passed to the repository.
    /// </summary>
    public void Revoke(ISecurityObject user)
    {
      var aclEntry = new VelvovoAclentry
      {
        ObjectType = Convert.ToInt32(ObjectType.Application),
        ObjectKey = Application.ID,
        UserKey = user.ID
      };

      DBAclEntryRepository.DeleteDbObject(aclEntry);
    }

    public IPrivileges GetGrantedPrivilege(IEnumerable rows)
    {
      throw new NotImplementedException();
    }

    public IPrivileges GetGrantedPrivilege(DataSet dsPriv, int objecttype, long objectkey, long userkey)
    {
      throw new NotImplementedException();
    }

    public System.Data.DataSet GetGrantedObjectDataSet(ISecurityObject secu, bool combined, long productId, params ObjectType[] objectTypes)
    {
      throw new NotImplementedException();
    }

    public IGrantedObject CreateGrantedObject(long productId, ObjectType objectType, IIdObject o, IPrivileges p)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Returns an empty string when no application is wrapped.
    /// </summary>
    public override string ToString()
    {
      if (Application != null)
        return Application.ToString();

      return string.Empty;
    }

    /// <summary>
    /// Answers whether the user can reach at least one application. The user must be an IUser,
    /// since its ProductId is read. If the none-privilege result is Disabled, the check ends early
    /// with false; otherwise each row of the application tree is checked in its own region.
    /// </summary>
    public bool IsGrantedUserToAnyApplication(VELTATIA.TRS.Common.Security.Interface.ISecurityObject user, bool combined)
    {
      var dsPriv = GetGrantedObject().GetGrantedObjectDataSet(user, combined, (user as IUser).ProductId, ObjectType.User, ObjectType.Application);
      var dsApp = this.EctdApplication.GetEctdApplicationTree(true);
      var r = CreateRegionalObject();
      var p = this.EctdApplication.IsNonePrivilegeUser(dsPriv, user);

      if (p != null)
      {
        var priv = p.GetPrivilegeFlag(typeof(AccessPrivileges));

        if (priv == (long)AccessPrivileges.Disabled)
        {
          return false;
        }
      }

      foreach (DataRow ra in dsApp.Tables[0].Rows)
      {
        // A null key becomes 0, and a null region falls back to the unknown region's name, so
        // every row still gets a regional object.
        var appKey = ra["applicationkey"] == DBNull.Value ? 0 : long.Parse(ra["applicationkey"].ToString());
        var region = ra["Region"] == DBNull.Value ? r.Unknown.Name : ra["Region"].ToString();
        var rr = r.GetRegionalByName(region);
        var gp = this.EctdApplication.GetCombinedApplicationUserPrivilege(rr, dsPriv, appKey, user);

        // The scan stops at the first application where a combined privilege other than Disabled
        // exists.
        if (gp != null && gp.GetPrivilegeFlag(typeof(AccessPrivileges)) != (long)AccessPrivileges.Disabled)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Callers that are not an IUser are forced to the non-combined path. Results are held in a
    /// SortedList keyed by application name, so only the first row for each name is kept.
    /// </summary>
    public System.Collections.CollectionBase GetGrantedApplications(ISecurityObject user, bool combined)
    {
      if (!(user is IUser))
        combined = false;

      var list = new SortedList();

      if (combined)
      {
        var ds = this.EctdApplication.GetGrantedApplicationDataSet(user, combined, true, null);

        foreach (DataRow row in ds.Tables[0].Rows)
        {
          var p = GetEctdApplication();
          p.DataModel = p.Data2Object(row);

          if (!list.ContainsKey(p.Name))
          {
            var pri = new Privileges();
            // The privilege comes from the row's priv column; for example, a second row for the
            // same name with a different priv is ignored, because only the first row is kept.
            IPrivileges pp = pri.LoadPrivileges(typeof(AccessPrivileges), Convert.ToInt64(row["priv"]));
            p.Privileges = pp;
            list.Add(p.Name, CreateGrantedEctdApplication(p, pp));
          }
        }
      }
      else
      {
        var priv = new Privileges();
        // Direct ACL rows are used only to list applications: each wrapper gets privilege value 0,
        // and p.Privileges is left unset.
        var ds = DBAclEntryRepository.GetApplicationPrivilege(user.ID, user is IUser, combined, null);

        foreach (DataRow row in ds.Tables[0].Rows)
        {
          var name = Convert.ToString(row["ApplicationName"]);

          if (!list.ContainsKey(name))
          {
            var p = GetEctdApplication();
            p.DataModel = p.Data2Object(row);
            IPrivileges pp = priv.LoadPrivileges(typeof(AccessPrivileges), 0);
            list.Add(p.Name, CreateGrantedEctdApplication(p, pp));
          }
        }
      }

      var col = new GrantedEctdApplicationCollection();

      // SortedList yields its values in key order, and that order becomes the collection order.
      foreach (IGrantedEctdApplication app in list.Values)
      {
        col.Add(app);
      }

      return col;
    }
    /// <summary>
    /// Follows the same flow as the two-argument overload but keys by application ID, so two
    /// applications that share a name both appear and the collection is ordered by ID.
    /// </summary>
    public System.Collections.CollectionBase GetGrantedApplications(ISecurityObject user, bool combined, bool includeDeletedApp)
    {
      if (!(user is IUser))
        combined = false;

      var list = new SortedList();

      if (combined)
      {
        var ds = EctdApplication.GetGrantedAndDeletedApplicationDataSet(user, combined, true, null, includeDeletedApp);

        foreach (DataRow row in ds.Tables[0].Rows)
        {
          var p = GetEctdApplication();
          p.DataModel = p.Data2Object(row);

          // Rows flagged IsDeleted == 1 get the Deleted privilege in place of the row's priv
          // value, so callers can tell removed applications apart.
          if (p.DataModel.IsDeleted == 1 && !list.ContainsKey(p.ID))
          {
            var pri = new Privileges();
            IPrivileges pp = pri.LoadPrivileges(typeof(AccessPrivileges), Convert.ToInt64(AccessPrivileges.Deleted));
            p.Privileges = pp;
            list.Add(p.ID, CreateGrantedEctdApplication(p, pp));
          }
          else if (!list.ContainsKey(p.ID))
          {
            var pri = new Privileges();
            IPrivileges pp = pri.LoadPrivileges(typeof(AccessPrivileges), Convert.ToInt64(row["priv"]));
            p.Privileges = pp;
            list.Add(p.ID, CreateGrantedEctdApplication(p, pp));
          }
        }
      }
      else
      {
        var priv = new Privileges();
        var ds = DBAclEntryRepository.GetApplicationPrivilegeAndDeleted(user.ID, user is IUser, combined, null, includeDeletedApp);

        foreach (DataRow row in ds.Tables[0].Rows)
        {
          // A null ApplicationKey is treated as 0 for the duplicate check.
          var key = row["ApplicationKey"] == DBNull.Value ? 0 : Convert.ToInt64(row["ApplicationKey"]);

          if (!list.ContainsKey(key))
          {
            var p = GetEctdApplication();
            p.DataModel = p.Data2Object(row);
            IPrivileges pp = priv.LoadPrivileges(typeof(AccessPrivileges), 0);
            list.Add(p.ID, CreateGrantedEctdApplication(p, pp));
          }
        }
      }

      var col = new GrantedEctdApplicationCollection();

      foreach (IGrantedEctdApplication app in list.Values)
      {
        col.Add(app);
      }

      return col;
    }

	 /// <summary>
	 /// Only the combined path exists here: when combined is false, including every caller that is
	 /// not an IUser, no query runs and an empty collection is returned. The regions string and
	 /// includedVersion are passed unchanged to the concrete EctdApplication, so EctdApplication
	 /// must be of that type.
	 /// </summary>
	 public CollectionBase GetGrantedApplicationsByRegions(ISecurityObject user, bool combined, string regions, bool includedVersion= false)
    {
      if (!(user is IUser))
        combined = false;

      var list = new SortedList();

      if (combined)
      {
        var ds = (this.EctdApplication as EctdApplication).GetGrantedApplicationDataSetByRegion(user, combined, true, regions, null, includedVersion);

        foreach (DataRow row in ds.Tables[0].Rows)
        {
          var p = GetEctdApplication();
          p.DataModel = p.Data2Object(row);

          if (!list.ContainsKey(p.Name))
          {
            var pri = new Privileges();
            IPrivileges pp = pri.LoadPrivileges(typeof(AccessPrivileges), Convert.ToInt64(row["priv"]));
            p.Privileges = pp;
            list.Add(p.Name, CreateGrantedEctdApplication(p, pp));
          }
        }
      }


      var col = new GrantedEctdApplicationCollection();

      foreach (IGrantedEctdApplication app in list.Values)
      {
        col.Add(app);
      }

      return col;
    }


    /// <summary>
    /// Mirrors GetGrantedApplications, but it builds each item with new EctdApplication instead of
    /// the GetEctdApplication factory. It also passes a fresh regional object, rather than null, to
    /// the combined dataset query.
    /// </summary>
    public System.Collections.CollectionBase GetGrantedApplicationsCloneSelections(ISecurityObject user, bool combined)
    {
      if (!(user is IUser))
        combined = false;

      var list = new SortedList();

      if (combined)
      {
        var ds = EctdApplication.GetGrantedApplicationDataSet(user, combined, true, CreateRegionalObject());

        foreach (DataRow row in ds.Tables[0].Rows)
        {
          var p = new EctdApplication();
          p.DataModel = p.Data2Object(row);

          if (!list.ContainsKey(p.Name))
          {
            var pri = new Privileges();
            IPrivileges pp = pri.LoadPrivileges(typeof(AccessPrivileges), Convert.ToInt64(row["priv"]));
            p.Privileges = pp;
            list.Add(p.Name, CreateGrantedEctdApplication(p, pp));
          }
        }
      }
      else
      {
        var priv = new Privileges();
        var ds = DBAclEntryRepository.GetApplicationPrivilege(user.ID, user is IUser, combined, null);

        foreach (DataRow row in ds.Tables[0].Rows)
        {
          var name = Convert.ToString(row["ApplicationName"]);

          if (!list.ContainsKey(name))
          {
            var p = new EctdApplication();
            p.DataModel = p.Data2Object(row);
            IPrivileges pp = priv.LoadPrivileges(typeof(AccessPrivileges), 0);
            list.Add(p.Name, CreateGrantedEctdApplication(p, pp));
          }
        }
      }

      var col = new GrantedEctdApplicationCollection();

      foreach (IGrantedEctdApplication app in list.Values)
      {
        col.Add(app);
      }

      return col;
    }

    /// <summary>
    /// Resolves the application by name first; an unknown name yields null before any privilege
    /// lookup.
    /// </summary>
    public IGrantedEctdApplication GetGrantedApplication(ISecurityObject user, bool combined, string appName)
    {
      IEctdApplication app = this.EctdApplication.GetApplication(appName);

      if (app == null)
        return null;

      return GetGrantedApplication(user, combined, app);
    }

    /// <summary>
    /// Passes the security object's ID straight to the repository's per-application privilege
    /// query.
    /// </summary>
    public System.Data.DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, long appid)
    {
      return DBAclEntryRepository.GetApplicationPriv(secu.ID, combined, appid);
    }

    /// <summary>
    /// Returns null when the user has no usable privilege. The combined path grants the
    /// application's combined privilege unless it is missing or Disabled. The non-combined path
    /// looks for a direct ACL row and, if none yields a grant, falls back to the combined privilege
    /// computed from the granted-object dataset.
    /// </summary>
    public IGrantedEctdApplication GetGrantedApplication(ISecurityObject user, bool combined, IEctdApplication app)
    {
      if (!(user is IUser))
        combined = false;

      IGrantedEctdApplication g = null;

      if (combined)
      {
        var dsPriv = GetAllPrivilgeDataSet(user, combined, app.ID);

        // The region is looked up by application ID, so the combined privilege is evaluated
        // against that application's region.
        var r = CreateRegionalObject().GetRegionalByApplicationID(app.ID);

        var p = this.EctdApplication.GetCombinedApplicationUserPrivilege(r as RegionalObject, dsPriv, app.ID, user);

        if (p != null && p.GetPrivilegeFlag(typeof(AccessPrivileges)) != (long)AccessPrivileges.Disabled)
          g = CreateGrantedEctdApplication(app, p);
      }
      else
      {
        var priv = new Privileges();

        var ds = DBAclEntryRepository.GetApplicationPrivilege(user.ID, user is IUser, combined, app.ID);

        foreach (DataRow row in ds.Tables[0].Rows)
        {
          var name = Convert.ToString(row["ApplicationName"]);

          // Names match case-insensitively, and only the first matching row is considered.
          if (string.Compare(name, app.Name, true) == 0)
          {
            var priv2 = Convert.ToInt64(row["Privilege"]);

            // A Disabled row ends the scan without a grant and leaves g null, so the fallback
            // below still runs.
            if (priv2 == (long)AccessPrivileges.Disabled)
            {
              break;
            }

            var pp = priv.LoadPrivileges(typeof(AccessPrivileges), Convert.ToInt64(row["Privilege"]));
            g = CreateGrantedEctdApplication(app, pp);
            break;
          }
        }

        if (g == null)
        {
          try
          {
            // The fallback uses this object's ProductID rather than a product ID taken from the
            // user.
            var dsPriv = GetGrantedObject().GetGrantedObjectDataSet(user, combined, this.ProductID, ObjectType.User, ObjectType.Application);
            var r = CreateRegionalObject().GetRegionalByApplicationID(app.ID);
            var p = this.EctdApplication.GetCombinedApplicationUserPrivilege(r, dsPriv, app.ID, user);

            if (p != null)
            {
              var priv2 = p.GetPrivilegeFlag(typeof(AccessPrivileges));

              if (priv2 == (long)AccessPrivileges.Disabled)
              {
                return g;
              }

              g = CreateGrantedEctdApplication(app, p);
            }
          }
          catch
          {
            // Any exception from the fallback is swallowed and reported as no grant.
            g = null;
          }
        }
      }

      return g;
    }

    public IPrivileges GetGrantedPrivilege(DataRowView[] rows)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Clears every factory so the lazy properties cannot create new instances, then disposes the
    /// cached application, the privilege set and the cached repository.
    /// </summary>
    public virtual void Dispose()
    {
      this.CreateRegionalObject = null;
      this.GetEctdApplication = null;
      this._eCTDApplication?.Dispose();
      this.Privileges?.Dispose();
      this.GetDBAclEntryRepository = null;
      this._dbAclEntryRepository?.Dispose();
      this.CreateGrantedEctdApplication = null;
      this.GetGrantedObject = null;
    }

    #endregion
  }

  /// <summary>
  /// Typed list of granted applications returned by the query methods; it keeps the order in which
  /// items were added.
  /// </summary>
  public class GrantedEctdApplicationCollection : CollectionBase
  {
    /// <summary>
    /// Reading casts to the concrete GrantedEctdApplication, so an element of another
    /// IGrantedEctdApplication type throws InvalidCastException; setting accepts any
    /// implementation.
    /// </summary>
    public IGrantedEctdApplication this[int index]
    {
      get
      {
        return (GrantedEctdApplication)this.List[index];
      }
      set
      {
        this.List[index] = value;
      }
    }

    public int Add(IGrantedEctdApplication value)
    {
      return (this.List.Add(value));
    }

    public int IndexOf(IGrantedEctdApplication value)
    {
      return (this.List.IndexOf(value));
    }

    /// <summary>
    /// Returns the first element through the indexer, or null on an empty collection instead of
    /// throwing.
    /// </summary>
    public IGrantedEctdApplication GetFirst()
    {
      if (this.Count > 0)
        return this[0];

      return null;
    }

    /// <summary>
    /// Returns the last element through the indexer, or null when the collection is empty.
    /// </summary>
    public IGrantedEctdApplication GetLast()
    {
      if (this.Count > 0)
        return this[this.Count - 1];

      return null;
    }

    public void Insert(int index, IGrantedEctdApplication value)
    {
      this.List.Insert(index, value);
    }

    public void Remove(IGrantedEctdApplication value)
    {
      this.List.Remove(value);
    }

    public bool Contains(IGrantedEctdApplication value)
    {
      return this.List.Contains(value);
    }

  }
}
