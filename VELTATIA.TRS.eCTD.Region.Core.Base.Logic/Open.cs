/*
 * Builds a submission object from a database row and attaches a placeholder root node group and
 * root folder, both with ID -1. It then fills the submission's edit-lock set from the application
 * DataSet's "ectd_editlock" table. The edit-lock set holds the folder node keys that other users
 * have locked in this submission. Administrators get an empty set, so no folder appears locked to
 * them. Admin membership is decided by matching the login user's related group IDs against the
 * groups from the injected user-group factory.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
	public class Open : VELTATIA.TRS.eCTD.Core.Base.Open, Interface.IOpen
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Unity property injection; the factory is called each time the admin check runs, not
		/// cached.
		/// </summary>
		[Dependency]
		public Func<UserGroup> GetUserGroupService { get; set; }

		public virtual ISubmission OpenSubmission(
			DataSet dsApplication,
			DataRow drSubmissions,
			IEctdApplication app,
			bool openedFromPrimaryApplication = false)
		{
			ISubmission o = SubmissionInstance();
			o.Application = app;
			o.DataModel = o.Data2Object(drSubmissions);
			INodeGroup node = NodeGroupInstance();
			node.ID = -1;
			node.OwnerSubmission = o;
			node.RootFolder = FolderObjectInstance();
			node.RootFolder.NodeGroup = node;
			// The root folder is a synthetic node that has no database key, so it gets -1 and an
			// empty template node ID.
			node.RootFolder.ID = -1;
			node.RootFolder.TemplateNodeID = string.Empty;

         node.RootFolder.FolderType = FolderType.RootFolder;
         o.RootNodeGroup = node;

			o.EditLockCollection = GetEditLockCollection(dsApplication, o.ID);

			return o;
		}

		public virtual ISubmission OpenSubmission(
			DataSet dsApplication,
			DataRow drSubmissions,
			IEctdApplication app,
			IDictionary<long, CollectionBase> subsByAppIDDic,
			bool openedFromPrimaryApplication = false)
		{
			// Forwards to the shorter overload; the dictionary argument is not read here.
			return OpenSubmission(dsApplication, drSubmissions, app, openedFromPrimaryApplication);
		}

		private HashSet<long> GetEditLockCollection(DataSet ds, long submissionKey)
		{
			HashSet<long> editLockCol = new HashSet<long>();
			using (LogTimerFactory.DatabaseRunTimer(Log, "Build Edit Lock"))
			{
				// A null DataSet or a missing table yields an empty set rather than an exception.
				DataTable table = ds == null ? null : ds.Tables["ectd_editlock"];
				if (table == null || table.Rows.Count == 0)
				{
					return editLockCol;
				}

				try
				{
					// * If user belongs to administrator group, do not hide the edit lock icon
					long userId = ServiceHelper.LoginService.User.ID;
					// The admin check swallows its own errors and reports false, so a failure
					// there treats the user as a non-admin.
					bool isUserInAdminGroup = CheckUserBelongsToAdminGroup();

					if (isUserInAdminGroup)
					{
						// current user belongs to administrator group
						return editLockCol;
					}

					foreach (DataRow dr in table.Rows)
					{
						long currSbmKey = Convert.ToInt64(dr["submissionkey"]);
						// The early break expects rows sorted ascending by submissionkey. For
						// example, with submissionKey 5 and row keys 3, 5, 5, 7, the 3 is skipped,
						// both 5s are examined, and the loop stops at 7.
						if (currSbmKey > submissionKey)
						{
							break;
						}
						else if (currSbmKey == submissionKey)
						{
							long side = Convert.ToInt64(dr["lockby"]);
							// Locks held by the current user are left out, so the user's own
							// locked folders stay editable.
							if (side != userId)
							{
								// Add edit lock folder for current submission and current user
								editLockCol.Add(Convert.ToInt64(dr["foldernodekey"]));
							}
						}
					}
				}
				catch (Exception ex)
				{
					// On error the partially filled set built so far is still returned.
					Log.Error(string.Format("{0} throws an exception when initialize the list of Edit Lock for submission {1}: ", "OpenSubmission", submissionKey), ex);
				}
				
				return editLockCol;
			}
		}

		private bool CheckUserBelongsToAdminGroup()
		{
			try
			{
				// Only the keys are used here; the hashtable works as a set of the user's group
				// IDs.
				Hashtable htbCurrGroups = new Hashtable();
				var user = ServiceHelper.LoginService.User;
				foreach (VELTATIA.TRS.Common.Security.Interface.ISecurityObject grpRelObj in user.GetRelations(false))
				{
					htbCurrGroups[grpRelObj.ID] = null;
				}

				if (htbCurrGroups.Count == 0)
				{
					return false;
				}

				bool isCurrUserAdmin = false; // current user doesn't belong to admin group by default
				var userGroups = GetUserGroupService().GetUserGroups();
				foreach (VELTATIA.TRS.Common.Security.Interface.ISecurityObject userGrp in userGroups)
				{
					if (htbCurrGroups.ContainsKey(userGrp.ID))
					{
                  // The name comparison is exact and case-sensitive.
                  if (userGrp.Name == "ADMINISTRATORS")
                  {
							isCurrUserAdmin = true;
							break;
						}
					}
				}

				return isCurrUserAdmin;
			}
			catch 
			{
				// Any failure, including a null login user or factory, results in false.
				return false;
			}
		}
	}
}
