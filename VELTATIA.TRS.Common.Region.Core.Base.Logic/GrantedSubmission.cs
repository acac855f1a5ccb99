using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using ObjectType = VELTATIA.TRS.DB.Interface.Tables.ObjectType;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Links one submission to the rights a user or group holds on it; the same class also loads
    /// and merges those rights for whole applications.
    /// </summary>
    public class GrantedSubmission : IGrantedSubmission, IGrantedObject, IDisposable
    {
        /// <summary>
        /// The ectd application
        /// </summary>
        private IEctdApplication _ectdApplication;

        private ISubmission _submission;

        /// <summary>
        ///  To get access to the <see cref="IEctdApplication" /> functionality.
        /// </summary>
        /// <value>The ECTD application.</value>
        [Dependency]
        public Func<IEctdApplication> GetEctdApplication { get; set; }

        /// <summary>
        /// Gets the ectd application logic.
        /// </summary>
        /// <value>The ectd application logic.</value>
        public IEctdApplication EctdApplicationLogic
        {
            get
            {
                // Resolved once through the injected factory and cached; stays null when no
                // factory has been injected.
                if (_ectdApplication == null && GetEctdApplication != null)
                {
                    _ectdApplication = GetEctdApplication();
                }
                return _ectdApplication;
            }
        }

        [Dependency]
        public Func<IDBAclEntryRepository> GetDBAclEntryRepository { get; set; }

        [Dependency]
        public Func<IGrantedSubmission> CreateGrantedSubmissionNoParam { get; set; }

        [Dependency]
        public Func<IGrantedObject> CreateGrantedObjectNoParam { get; set; }

        private IGrantedObject _grantedObjectNoParam;

        public IGrantedObject GrantedObjectNoParamLogic
        {
            get
            {
                // Cached after the first call, so every privilege lookup reuses the same
                // granted-object instance.
                if (_grantedObjectNoParam == null && CreateGrantedObjectNoParam != null)
                {
                    _grantedObjectNoParam = CreateGrantedObjectNoParam();
                }
                return _grantedObjectNoParam;
            }
        }

        /// <summary>
        /// To get access to the regional object.
        /// </summary>
        [Dependency]
        public Lazy<IRegionalObject> CreateRegionalObject { get; set; }

        /// <summary>
        /// Creates the <see cref="IGrantedSubmission" />.
        /// </summary>
        /// <param name="submission">The submission.</param>
        /// <param name="priv">The priv.</param>
        /// <returns>IGrantedSubmission.</returns>
        public IGrantedSubmission CreateGrantedSubmission(ISubmission submission, IPrivileges priv)
        {
            // A fresh instance comes from the container, so the result gets its own injected
            // dependencies instead of sharing this instance's state.
            IGrantedSubmission result =  CreateGrantedSubmissionNoParam();
            result.Privileges = priv;
            result.Submission = submission;
            return result;
        }

        /// <summary>
        /// Creates the granted submission.
        /// </summary>
        /// <returns>IGrantedSubmission.</returns>
        public IGrantedSubmission CreateGrantedSubmission()
        {
            return CreateGrantedSubmissionNoParam();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GrantedSubmission" /> class.
        /// </summary>
        [InjectionConstructor]
        public GrantedSubmission()
        {
        }


        /// <summary>
        /// Gets or sets the submission.
        /// </summary>
        /// <value>The submission.</value>
        public ISubmission Submission
        {
            get { return _submission; }
            set { _submission = value; }
        }

        /// <summary>
        /// Gets or sets the Objecttype.
        /// </summary>
        /// <value>The Objecttype.</value>
        public ObjectType TargetObjectType { get; set; }

        /// <summary>
        /// Gets or sets the product ID.
        /// </summary>
        /// <value>The product ID.</value>
        public long ProductID { get; set; }

        /// <summary>
        /// Gets or sets the privileges.
        /// </summary>
        /// <value>The privileges.</value>
        public IPrivileges Privileges { get; set; }

        #region IGrantedSubmission Members

        public IIdObject Object
        {
            get { return Submission; }
            set { Submission = value as ISubmission; }
        }


        /// <summary>
        /// Gets the privileges.
        /// </summary>
        /// <param name="rows">The rows.</param>
        /// <returns>IPrivileges.</returns>
        public IPrivileges GetGrantedPrivilege(IEnumerable rows)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the privileges.
        /// </summary>
        /// <param name="dsPriv">The ds priv.</param>
        /// <param name="objecttype">The objecttype.</param>
        /// <param name="objectkey">The objectkey.</param>
        /// <param name="userkey">The userkey.</param>
        /// <returns>IPrivileges.</returns>
        public IPrivileges GetGrantedPrivilege(DataSet dsPriv, int objecttype, long objectkey, long userkey)
        {
            throw new NotImplementedException();
        }

        public DataSet GetGrantedObjectDataSet(ISecurityObject secu, bool combined, long productId, params ObjectType[] objectTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Grants the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        public void Grant(ISecurityObject user)
        {
            ISubmission sub = Submission;
            var dbRecord = new VelvovoAclentry();
            // Grants are always written with product key 1 and object type Submission, whatever
            // ProductID or TargetObjectType hold.
            dbRecord.ProductKey = 1;
            dbRecord.ObjectType = Convert.ToInt32(ObjectType.Submission);
            dbRecord.ObjectKey = sub.ID;
            dbRecord.UserKey = user.ID;
            // Only the AccessPrivileges flag set is stored; Privileges must be set before calling,
            // or this line throws.
            dbRecord.Privilege = Privileges.GetPrivilegeFlag(typeof(AccessPrivileges));

            GetDBAclEntryRepository().AddNew(dbRecord);
        }

        /// <summary>
        /// Revokes the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        public void Revoke(ISecurityObject user)
        {
            ISubmission sub = Submission;
            // Only type, object key and user key are filled, so the delete matches the user's
            // entry on this submission regardless of its privilege value.
            var dbRecord = new VelvovoAclentry
            {
                ObjectType = Convert.ToInt32(ObjectType.Submission),
                ObjectKey = sub.ID,
                UserKey = user.ID
            };

            GetDBAclEntryRepository().DeleteDbObject(dbRecord);
        }





        /// <summary>
        /// Creates the require privilege.
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="o">The o.</param>
        /// <param name="p">The p.</param>
        /// <returns>IGrantedObject.</returns>
        public IGrantedObject CreateGrantedObject(long productId, ObjectType objectType, IIdObject o, IPrivileges p)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            if (Submission != null)
                return Submission.ToString();

            return string.Empty;
        }

        /// <summary>
        /// 获取用户相关的所有权限
        /// </summary>
        /// <returns></returns>
        public IPrivileges GetCombinedSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, ISubmission sub, ISecurityObject user)
        {
            return GetCombinedSubmissionPrivilege(regional, dsPriv, sub.Application.ID, sub.ID,user);
        }

        /// <summary>
        /// Starts from the user's own rights, then merges in each group's rights one by one; a
        /// group or user with no rights counts as an empty flag set (0).
        /// </summary>
        public IPrivileges GetCombinedSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long subID, ISecurityObject user)
        {
            IPrivileges priv = GetSubmissionPrivilege(regional, dsPriv, appID, subID, user.ID);
            Privileges privileges = new Privileges();
            // Groups only cover users; for a group or other principal its own rights are returned
            // as they are, possibly null.
            if (user is IUser)
            {
                foreach (IGroup g in user.GetRelations(true))
                {
                    IPrivileges priv1 = GetSubmissionPrivilege(regional, dsPriv, appID, subID, g.ID);
                    // Neither side of a merge may be null, so a missing entry becomes an empty
                    // set; after the first group priv is never null.
                    priv = privileges.CombinePrivilege(typeof(AccessPrivileges), priv ?? privileges.LoadPrivileges(typeof(AccessPrivileges), 0), priv1 ?? privileges.LoadPrivileges(typeof(AccessPrivileges), 0));
                }
            }
            return priv;
        }

        /// <summary>
        /// Rights set on the submission itself win; only when none match does this fall back to the
        /// user's rights on the whole application.
        /// </summary>
        private IPrivileges GetSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long subID, long secu)
        {
            // Filters the first table on object type, submission key and principal key, so the
            // dataset must hold rows for the user and every group being merged.
            IPrivileges p = GrantedObjectNoParamLogic.GetGrantedPrivilege(
                          dsPriv.Tables[0].Select(string.Format("objecttype={0} and objectkey={1} and userkey = {2}", Convert.ToInt32(ObjectType.Submission), subID, secu)));
            if (p != null)
                return p;
            return EctdApplicationLogic.GetApplicationUserPrivilege(regional as RegionalObject, dsPriv, appID, secu);
        }

        private DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined,IEctdApplication app)
        {
            DataSet dsPriv = GetDBAclEntryRepository().GetSubmissionPriv(secu.ID, combined,app.ID);
            return dsPriv;
        }

        public DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, long appid, long subid)
        {
             return GetDBAclEntryRepository().GetAllPrivilgeDataSet(secu.ID, combined, appid, subid);
        }


        public DataSet GetAllPrivilgeDataSetWithoutApplication(ISecurityObject secu, bool combined)
        {
            return GetDBAclEntryRepository().GetAllPrivilgeDataSetWithoutApplication(secu.ID, combined);
        }

        /// <summary>
        /// Gets the submissions with combined privilge.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="combined">if set to <c>true</c> [combined].</param>
        /// <returns>CollectionBase.</returns>
        public CollectionBase GetGrantedSubmissions(IEctdApplication app,ISecurityObject user, bool combined)
        {
            // Only a user belongs to groups, so merging is switched off for anything else.
            if (!(user is IUser))
                combined = false;

            SortedList subList = new SortedList();

            SubmissionCollection subs = app.GetSubmisisons(app.Name) as SubmissionCollection;

            // Merged path: every submission of the application is checked, and only those whose
            // merged flag is non-zero are kept.
            if (combined)
            {
                IRegionalObject regional = CreateRegionalObject.Value.GetRegionalByApplicationID(app.ID);
                DataSet dsPriv = GetAllPrivilgeDataSet(user, combined, app);

                foreach (ISubmission sub in subs)
                {
                    IPrivileges privilege = GetCombinedSubmissionPrivilege(regional, dsPriv, sub, user);
                    if (privilege != null && privilege.GetPrivilegeFlag(typeof(AccessPrivileges)) != 0)
                    {
                        sub.Privileges = privilege;
                        subList.Add(sub.ID, CreateGrantedSubmission(sub,privilege));
                    }
                }
            }
            else
            {
                // Direct path: one row per grant; a submission can appear more than once, and
                // later rows are merged into the entry already in the list.
                DataSet dsPriv = GetDBAclEntryRepository().GetSubmissionPrivilege(user.ID, combined, user is IUser, app.ID);
                foreach (DataRow row in dsPriv.Tables[0].Rows)
                {
                    long subKey = Convert.ToInt64(row["SubmissionKey"]);

                    //dont have that submission in the list, must be "NEW, so add it"
                    if (!subList.ContainsKey(subKey))
                    {
                        // The row is copied into a new submission built from the one in the
                        // application's list, so that key must exist there.
                        ISubmission newSub = subs.GetSubmission(subKey).CreateSubmission();
                        newSub.DataModel = newSub.Data2Object(row);
                        newSub.Application = app;
                        IPrivileges p = new Privileges().LoadPrivileges(typeof(AccessPrivileges), Convert.ToInt64(row["Privilege"]));
                        subList.Add(subKey, CreateGrantedSubmission(newSub,p));
                    }
                    else
                    {
                        // Only entries of this concrete type are merged; any other type in the
                        // list keeps its first privilege.
                        var gSub = subList[subKey] as GrantedSubmission;
                        if (gSub != null)
                            gSub.Privileges = new Privileges().CombinePrivilege(typeof(AccessPrivileges), gSub.Privileges, new Privileges().LoadPrivileges(typeof(AccessPrivileges), Convert.ToInt64(row["Privilege"])));
                    }
                }
            }

            //copy it to a collection
            GrantedSubmissionCollection result = new GrantedSubmissionCollection();
            // SortedList keeps keys in order, so the result is ordered by submission key.
            foreach (GrantedSubmission g in subList.Values)
            {
                // Each submission is tied to the given application, including those built from
                // rows.
                g.Submission.Application = app;
                result.Add(g);
            }

            return result;
        }


        /// <summary>
        /// Gets the submissions with combined privilge.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>CollectionBase.</returns>
        public CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app)
        {
            bool combined = true;

            if (!(user is IUser))
                combined = false;
            
            SortedList subList = new SortedList();

            IRegionalObject regional = CreateRegionalObject.Value.GetRegionalByApplicationID(app.ID);
            SubmissionCollection subs = app.GetSubmissionsbyKey(app.DataModel.ApplicationKey) as SubmissionCollection;
            DataSet dsPriv = GetAllPrivilgeDataSet(user, combined, app);

            foreach (ISubmission sub in subs)
            {
                IPrivileges privilege = GetCombinedSubmissionPrivilege(regional, dsPriv, sub, user);
                // Unlike GetGrantedSubmissions, submissions without rights are kept here, with an
                // empty flag set instead of null.
                if (privilege == null)
                {
                    privilege = new Privileges().LoadPrivileges(typeof(AccessPrivileges), 0);
                }

                sub.Privileges = privilege;
                // Keyed by sequence number, so two submissions with the same number leave only the
                // last one.
                subList[sub.SequenceNumber] = sub; //the sorted list sorts!
            }

            //don't sort!
            SubmissionCollection result = new SubmissionCollection();
            foreach (ISubmission sub in subList.Values)
                result.Add(sub);

            return result;
        }



        /// <summary>
        /// Gets the submissions with combined privilge.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="sortOnID">if set to <c>true</c> [sort on ID] instead of SubmissionSequence.</param>
        /// <returns>CollectionBase.</returns>
        public CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app, bool sortOnID)
        {                 
            bool combined = true;

            if (!(user is IUser))
                combined = false;

            SortedList subList = new SortedList();

            IRegionalObject regional = CreateRegionalObject.Value.GetRegionalByApplicationID(app.ID);
            SubmissionCollection subs = app.GetSubmisisons(app.Name) as SubmissionCollection;
            DataSet dsPriv = GetAllPrivilgeDataSet(user, combined, app);

            foreach (ISubmission sub in subs)
            {
                IPrivileges privilege = GetCombinedSubmissionPrivilege(regional, dsPriv, sub,user);

                if (privilege == null)
                {
                    privilege = new Privileges().LoadPrivileges(typeof(AccessPrivileges), 0);
                }

                sub.Privileges = privilege;
                // The key decides both order and duplicates: by ID every submission stays; by
                // sequence number a later duplicate replaces an earlier one.
                if (sortOnID)
                    subList[sub.ID] = sub; //the sorted list sorts!
                else
                    subList[sub.SequenceNumber] = sub; //the sorted list sorts!
            }

            //don't sort!
            SubmissionCollection result = new SubmissionCollection();
            foreach (ISubmission sub in subList.Values)
                result.Add(sub);

            return result;
        }


        /// <summary>
        /// Gets the submissions with combined privilge.
        /// This is the special Overload for the frame of the respective application.
        /// it will use the already defined submission list.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="sortOnID">if set to <c>true</c> [sort on ID] instead of SubmissionSequence.</param>
        /// <param name="allSubs">All subs.</param>
        /// <returns>CollectionBase.</returns>
        public CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user,IEctdApplication app, bool sortOnID, CollectionBase allSubs)
        {
            //first look: combined flag is constant!
            bool combined = true;

            if (!(user is IUser))
                combined = false;

            SortedList subList = new SortedList();

            Privileges privs = new Privileges();
            IRegionalObject regional = CreateRegionalObject.Value.GetRegionalByApplicationID(app.ID);
            DataSet dsPriv = GetAllPrivilgeDataSet(user, combined, app);

            // Uses the caller's list instead of loading submissions again; each item must be an
            // ISubmission.
            foreach (ISubmission sub in allSubs)
            {
                IPrivileges privilege = GetCombinedSubmissionPrivilege(regional, dsPriv, sub, user);
                if(privilege == null)
                {
                    privilege = privs.LoadPrivileges(typeof(AccessPrivileges), 0);
                }

                sub.Privileges = privilege;
                if (sortOnID)
                    subList[sub.ID] = sub; //the sorted list sorts!
                else
                    subList[sub.SequenceNumber] = sub; //the sorted list sorts!
            }

            //don't sort!
            SubmissionCollection result = new SubmissionCollection();
            foreach (ISubmission sub in subList.Values)
                result.Add(sub);

            return result;
        }


        /// <summary>
        /// Drops the injected factories so later lazy lookups return null, and disposes the held
        /// submission when it supports IDisposable.
        /// </summary>
        public virtual void Dispose()
        {
            GetEctdApplication = null;
            GetDBAclEntryRepository = null;
            CreateGrantedSubmissionNoParam = null;
            CreateGrantedObjectNoParam = null;
            CreateRegionalObject = null;
            ((IDisposable)_submission)?.Dispose();
        }

        /// <summary>
        /// Determines whether [has privilege] [the specified ds priv].
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns><c>true</c> if [has privilege] [the specified ds priv]; otherwise, <c>false</c>.</returns>
        public bool HasPrivilege(IUser user, long appid, long subid, AccessPrivileges privCode)
        {
            //first look: combined flag is constant!
            bool combined = true;

            // Only a group turns merging off here, unlike the listing methods, which turn it off
            // for any non-user.
            if (user is IGroup)
            {
                combined = false;
            }

            IRegionalObject regional = CreateRegionalObject.Value.GetRegionalByApplicationID(appid);
            
            // Loads rights for this single submission, which must include the user's groups for
            // the merge below.
            DataSet dsPriv = GetAllPrivilgeDataSet(user, combined, appid, subid);

            IPrivileges privilege = GetCombinedSubmissionPrivilege(regional, dsPriv, appid, subid, user);
            if (privilege == null)
            {
                privilege = new Privileges().LoadPrivileges(typeof(AccessPrivileges), 0);
            }


            // A missing right counts as not granted, because null rights were replaced by an empty
            // set above.
            return privilege.GetPrivilege(privCode);
        }

        public IPrivileges GetGrantedPrivilege(DataRowView[] rows)
        {
            throw new NotImplementedException();
        }
    }
}
