/*
 * Gives callers one flat interface over the annotation, hyperlink, bookmark, user, configuration
 * and DMS stores. Each call becomes a call on a store object obtained from the lazily built
 * DataModelCreation. Most methods catch every exception, log it through log4net and answer false,
 * 0, null or an empty string, so a failure shows only as that value. Some results stay in the
 * connector between calls and must be read in order: load first, then read. These are a row
 * cursor, a table of GUID "object items" for DMS volumes and objects, a selected-file list, a
 * link-to-leaf map, publication data, and struct arrays that callers copy out one slot at a time
 * through IntPtr.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Base;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.DMS.Cache.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Text;
using VELTATIA.TRS.Common.Logging.Timer;
using System.Data;
using VELTATIA.TRS.WCF.DMS.Utilities;
using System.Xml;
using System.Linq;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using PathHelper = VELTATIA.TRS.Common.PDF.Vlm.Helpers.PathHelper;
using UserMapping = VELTATIA.TRS.Common.PDF.Vlm.Models.UserMapping;

namespace VELTATIA.TRS.Common.PDF.Vlm.Core
{
	/// <summary>
	/// Holds per-instance state that later calls depend on, so one instance should serve a whole
	/// load-then-read sequence. Dispose releases the lazily created helpers.
	/// </summary>
	public class VlmComConnector : IDisposable
	{
		/// <summary>
		/// Unity fills this factory by property injection when the connector is resolved from a
		/// container. With plain construction it stays null, DataModelCreation then returns null,
		/// and every store call fails with an exception that most methods turn into a failure
		/// value.
		/// </summary>
		[Dependency]
		public Func<DataModelCreation> GetDataModelCreator { get; set; }

		/// <summary>
		/// Filled by GetAllUserGroupInfoFromDB with groups first, then non-deleted users;
		/// GetUserGroupInfo copies out one slot at a time.
		/// </summary>
		private LMUserGroupInfo[] m_userInfo;
		/// <summary>
		/// Rebuilt by GetUserHistoryInfo and read by index in GetUserHistory.
		/// </summary>
		private LMUserHistoryInfo[] m_historyInfo;
		/// <summary>
		/// Filled by GetAllObjectInfoFromDB and left as it was when that call finds no rows, so
		/// GetObjectInfo then reads the earlier result.
		/// </summary>
		private LMObjectTree[] m_ObjTreeInfo;
		/// <summary>
		/// Filled by GetUserMappingInfoIntoDB with decrypted passwords and read by
		/// GetUserMappingInfo.
		/// </summary>
		private LMUserMapping[] m_UserMappingInfo;

		DataModelCreation _dataModelCreation;
		/// <summary>
		/// Calls the injected factory once on first access and caches the result, so every later
		/// call shares one instance, which Dispose disposes. Returns null while no factory is set.
		/// </summary>
		public DataModelCreation DataModelCreation {
			get {
				if (_dataModelCreation == null && GetDataModelCreator != null)
					_dataModelCreation = GetDataModelCreator();
				return _dataModelCreation;
			} 
		}
		/// <summary>
		/// Only read here: while null, the count is 0 and every name is an empty string.
		/// </summary>
		private ArrayList _checkedFolders = null;
		/// <summary>
		/// Maps each object item, a GUID string handed to callers, to an object[]. Element 0 is the
		/// content type chosen for a file, or null. Element 1 is the DmsVolume or DmsObject.
		/// Entries stay until ReleaseObjectItem removes them or LogInDms finds the volume logged on
		/// as another user.
		/// </summary>
		private Hashtable _objectTable = null;
		/// <summary>
		/// In-memory user mappings. Their indexes come from _userMappingIndex, and nothing here
		/// writes them to the database.
		/// </summary>
		private ArrayList _userMapping = null;
		/// <summary>
		/// Stored and returned unchanged by SetLastSelection and GetLastSelection.
		/// </summary>
		private string _lastSelection = string.Empty;
		/// <summary>
		/// Maps a link key to its target leaf key. SelectTargetLeafNodeKey and
		/// SelectTargetLeafNodeKeyBySrcDocKey build it and GetTargetLeafNodeKeyFromMap reads it.
		/// Keys are boxed long values, so a lookup must use a long, not an int.
		/// </summary>
		private Hashtable _targetLeafKeyInfoMap = null;

		/// <summary>
		/// Shared row cursor: coll holds the rows of the last successful cursor load and index is
		/// the current row. Every loader resets it first, even those that return rows directly, so
		/// any load discards the rows of the previous one.
		/// </summary>
		private LMRecordMapItem _recordMap = new LMRecordMapItem();

		IServiceHelper _serviceHelper;
		/// <summary>
		/// Created on first use from DataModelCreation, so it also needs the injected factory.
		/// Dispose disposes it.
		/// </summary>
		public IServiceHelper ServiceHelper
		{
			get
			{
				if(_serviceHelper == null)
				{
					_serviceHelper = DataModelCreation.GetServiceHelper();
				}
				return _serviceHelper;
			}
		}

		/// <summary>
		/// PDF objects gathered by DmsFolder_LoadDocumentList or AddSelectedFileListInFolder.
		/// _selectedFileListIndex is the next entry GetSelectedFileDmsDocumentInfo will hand out.
		/// </summary>
		private ArrayList _selectedFileList = null;
		private int _selectedFileListIndex = 0;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Next index AddUserMapping hands out. It only grows, so an index is never reused, not
		/// even after ClearUserMappings.
		/// </summary>
		private int _userMappingIndex = 0;
		/// <summary>
		/// Maps a publication key to its PublicationInfo. Each LoadAllPublicationInfo or
		/// LoadPublicationInfo call replaces it, and the GetPublication methods read it.
		/// </summary>
		private Hashtable _publicationInfoMap = null;

		/// <summary>
		/// Creates only the object table, the user mapping list and the selected-file list. The
		/// other maps stay null until their loaders run, and the store helpers are created on first
		/// use.
		/// </summary>
		public VlmComConnector()
		{
			this._objectTable = new Hashtable();
			this._userMapping = new ArrayList();
			this._selectedFileList = new ArrayList();
		}

		#region Annotation File APIs

		/// <summary>
		/// Returns the count from the annotation store. Unlike most methods here, an exception is
		/// logged and then rethrown, so callers need their own handler.
		/// </summary>
		public long GetAnnotCount(string dms, string volume, string initialid, string version, string contentType, string groupName)
		{
			try
			{
				VlmAnnot vlmAnnot = DataModelCreation.CreateVcmAnnot();
				return vlmAnnot.GetCount(dms, volume, initialid, version, contentType, groupName);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetAnnotUsers throw exception.", ex);
				throw ex;
			}
		}

		/// <summary>
		/// The store answers with {success flag, rows}. True here only means no exception occurred:
		/// when the store reports failure, ds stays null and the method still returns true, so
		/// callers must test ds.
		/// </summary>
		public bool GetAnnotUsers(string dms, string volume, string initialID, string version, string contenttype, string groupName, out DataRowCollection ds)
		{
			ds = null;
			try
			{
				VlmAnnot vlmAnnot = DataModelCreation.CreateVcmAnnot();
				object[] info = vlmAnnot.GetUsers(dms, volume, initialID, version, contenttype, groupName);
				bool res = Convert.ToBoolean(info[0]);
				if (res)
				{
					ds = info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetAnnotUsers throw exception.", ex);
				return false;
			}
			return true;
		}


		/// <summary>
		/// Resets the shared row cursor although the FDF data comes back through the out arrays, so
		/// rows loaded earlier are gone after this call. Both arrays stay null when false is
		/// returned.
		/// </summary>
		public bool GetAnnotsFromDB(string dms, string volume, string initialID, string owner, string version, string contenttype, string groupName, out byte[] fdfData, out byte[] privFdfData)
		{
			fdfData = null;
			privFdfData = null;

			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				VlmAnnot vlmAnnot = DataModelCreation.CreateVcmAnnot();
				bool res = vlmAnnot.GetAnnot(dms, volume, initialID, owner, version, contenttype, groupName, out fdfData, out privFdfData);
				if (!res)
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetAnnotsFromDB throw exception.", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds an audit record from historyInfo before the save and always asks the store to
		/// audit. The store call takes owner and leafNodeKey before author, which differs from this
		/// method's parameter order, so keep both lists in step when adding arguments. Both keys
		/// stay -1 when an exception occurs; otherwise they hold what the store set.
		/// </summary>
		public bool SaveAnnotToDB(	string curDms, 
									string curVolume, 
									string curInitialID, 
									string curVersion, 
									string curContentType, 
									string curObjectID, 
									string curReferencePath, 
									string curFileName, 
									int curIsPrimaryRendition, 
									int curPageCount, 
									DateTime? curCreatedDate, 
									DateTime? curModifiedDate,
									string groupName,
									string author,
									string owner,
									string appCategory,
									long ismigrate,
									long deleted,
									long leafNodeKey, 
									string fdfFilePath,
									string privFdfFilePath,
									LMContentHistory historyInfo,
									out long annotKey,
									out long documentKey)
		{
			bool res = false;
			documentKey = -1;
			annotKey = -1;

			try
			{
				bool bUpdateAudit = true;
				LmHyperlinkAudittrail lmHyperlinkAudittrail = DataModelCreation.ExtractToLmHyperlinkAudittrail(historyInfo);
				
				VlmAnnot vlmAnnot = DataModelCreation.CreateVcmAnnot();
				res = vlmAnnot.SaveAnnot(	curDms, 
											curVolume, 
											curInitialID, 
											curVersion, 
											curContentType, 
											curObjectID, 
											curReferencePath, 
											curFileName, 
											curIsPrimaryRendition, 
											curPageCount, 
											curCreatedDate, 
											curModifiedDate, 
											groupName, 
											owner, 
											leafNodeKey, 
											author,
											appCategory,
											ismigrate,
											deleted,
											bUpdateAudit,
											lmHyperlinkAudittrail,
											fdfFilePath,
											privFdfFilePath,
											out annotKey,
											out documentKey);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("SaveAnnotToDB throw exception.", ex);
				return false;
			}

			return res;
		}


		/// <summary>
		/// Sets the annotation's deleted column through the store along with an audit record built
		/// from historyInfo. The store takes isDeleted before leafNodeKey, the reverse of this
		/// method's order.
		/// </summary>
		public bool UpdateAnnotDeleteColumn(LMContentHistory historyInfo, long annotKey, string appName, long leafNodeKey, int isDeleted)
		{
			try
			{
				VlmAnnot vlmAnnot = DataModelCreation.CreateVcmAnnot();
				LmHyperlinkAudittrail lmHyperlinkAudittrail = DataModelCreation.ExtractToLmHyperlinkAudittrail(historyInfo);
				
				return vlmAnnot.UpdateDeleteColumn(annotKey, isDeleted, leafNodeKey, appName, lmHyperlinkAudittrail);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateAnnotDeleteColumn throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Deletes through the store and passes an audit record built from historyInfo. Any
		/// exception gives false.
		/// </summary>
		public bool DeleteAnnot(string dms, string volume, string initialID, string version, string contenttype, string author, string owner,  string groupName, string appCategory, long leafNodeKey, LMContentHistory historyInfo)
		{
			try
			{
				LmHyperlinkAudittrail lMContentHistroyToLmHyperlinkAudittrail = DataModelCreation.ExtractToLmHyperlinkAudittrail(historyInfo);
				VlmAnnot vlmAnnot = DataModelCreation.CreateVcmAnnot();
				return vlmAnnot.DeleteAnnot(dms, volume, initialID, version, contenttype, author, owner, groupName, appCategory, leafNodeKey, lMContentHistroyToLmHyperlinkAudittrail);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("DeleteAnnot throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Rethrows after logging, like GetAnnotCount, instead of returning false.
		/// </summary>
		public bool IsExistMigratedAnnot(string dms, string volume, string initialID, string verion, string contentType, string groupName)
		{
			try
			{
				VlmAnnot vlmAnnot = DataModelCreation.CreateVcmAnnot();
				return vlmAnnot.IsExistMigratedAnnot(dms, volume, initialID, verion, contentType, groupName);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("IsExistMigratedAnnot throw exception.", ex);
				throw ex;
			}
		}

		#endregion

		#region Link File APIs

		/// <summary>
		/// Returns the store's raw {success flag, rows} array when the flag is true, and null on
		/// failure or exception. Unlike GetAllLinkInfo, it leaves the shared cursor unchanged.
		/// </summary>
		public object[] GetAllLinkInfoObject(long documentKey, string linkGroupName, string author, long linkType, long rowNumLow, long rowNumHigh)
		{
			object[] info = null;
			try
			{
				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					info = vlmLink.GetAllLinkInfo(documentKey, linkGroupName, author, linkType, rowNumLow, rowNumHigh);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return null;
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetAllLinkInfoObject throw exception.", ex);
				return null;
			}
			return info;
		}

		/// <summary>
		/// Loads the matching links into the shared cursor for the RecordSet and GetField calls.
		/// rowNumLow and rowNumHigh pass straight through as the store's row window. False leaves
		/// the cursor empty.
		/// </summary>
		public bool GetAllLinkInfo(long documentKey, string linkGroupName, string author, long linkType, long rowNumLow, long rowNumHigh)
		{
			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					object[] info	= vlmLink.GetAllLinkInfo(documentKey, linkGroupName, author, linkType,  rowNumLow, rowNumHigh);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return false;
					}
					_recordMap.coll = info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetAllLinkInfo throw exception.", ex);
				return false;
			}
			return true;
		}

        /// <summary>
        /// Returns the rows directly instead of through the cursor and passes the optional
        /// pageRange on to the store. It still clears the cursor, so a RecordSet loop in progress
        /// loses its rows.
        /// </summary>
        public DataRowCollection GetAllHyperlinks(long documentKey, string linkGroupName, string author, long linkType, long rowNumLow, long rowNumHigh, int[] pageRange = null)
        {
	        try
	        {
		        _recordMap.index = 0;
				_recordMap.coll = null;

                using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
                {
					object[] info	= vlmLink.GetAllLinkInfo(documentKey, linkGroupName, author, linkType,  rowNumLow, rowNumHigh, pageRange);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return null;
					}

					return info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetAllLinkInfo throw exception.", ex);
				return null;
			}
        }

		/// <summary>
		/// Loads the rows of one hyperlink into the shared cursor. False leaves the cursor empty.
		/// </summary>
		public bool GetLinkInfoFromHyperlinkKey(long hyperlinKey)
		{
			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					object[] info	= vlmLink.GetLinkInfomation(hyperlinKey);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return false;
					}
					_recordMap.coll = info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetLinkInfoFromHyperlinkKey throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Splits the LMDmsDocument into an entity plus separate object ID, version, content type,
		/// created date, page count, rendition flag and size values, which the store takes as extra
		/// arguments. The store answers {count, document key}: with {3, 812} this returns 3 and
		/// docKey 812. An exception gives 0 with docKey 0.
		/// </summary>
		public long GetLinkCountFromDB(LMDmsDocument dmsInfo, string linkGroupName, string author, int linkType, out long docKey, int[] pageRange = null)
		{
			docKey = 0;
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					object[] info	= vlmLink.GetLinkCount(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, linkGroupName, author, linkType, pageRange);
					docKey = Convert.ToInt64(info[1]);
					return Convert.ToInt64(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetLinkCountFromDB throw exception.", ex);
				return 0;
			}

		}


		/// <summary>
		/// Same {count, document key} answer as GetLinkCountFromDB, but the document is identified
		/// by its DMS coordinates instead of an LMDmsDocument.
		/// </summary>
		public long GetLinkIsExistFromDB(string dms, string volume, string initialID, string version, string contentType, string groupName, out long docKey)
		{
			docKey = 0;
			try
			{
				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					object[] info	= vlmLink.GetLinkIsExist(dms, volume, initialID, version, contentType, groupName);
					docKey = Convert.ToInt64(info[1]);
					return Convert.ToInt64(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetLinkIsExistFromDB throw exception.", ex);
				return 0;
			}
		}
		
		/// <summary>
		/// Loads the reconciled links of the document and group into the shared cursor.
		/// </summary>
		public bool GetReconciledLinkInfoFromDB(long documentKey, string linkGroupName)
		{
			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					object[] info	= vlmLink.GetReconciledLinkInfo(documentKey, linkGroupName);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return false;
					}
					_recordMap.coll = info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetReconciledLinkInfoFromDB throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same split of the document and the same {count, document key} answer as
		/// GetLinkCountFromDB, for reconciled links only.
		/// </summary>
		public long GetReconciledLinkCountDB(LMDmsDocument dmsInfo, string linkGroupName, out long docKey)
		{
			docKey = 0;
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);

				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					object[] info	= vlmLink.GetReconciledLinkCount(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, linkGroupName);
					docKey = Convert.ToInt64(info[1]);
					return Convert.ToInt64(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetReconciledLinkCountDB throw exception.", ex);
				return 0;
			}
		}

        /// <summary>
        /// Direct-return form of GetReconciledLinkInfoFromDB. It still clears the shared cursor.
        /// </summary>
        public DataRowCollection GetReconciledLinks(long documentKey, string linkGroupName)
        {
	        try
	        {
		        _recordMap.index = 0;
				_recordMap.coll = null;

                using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
                {
					object[] info	= vlmLink.GetReconciledLinkInfo(documentKey, linkGroupName);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return null;
					}

					return info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetReconciledLinkInfoFromDB throw exception.", ex);
				return null;
			}
        }

		/// <summary>
		/// Returns audit-trail rows for a content key and document. type and allInfo pass through
		/// to the store unchanged. Null means failure, and the cursor is cleared either way.
		/// </summary>
		public DataRowCollection GetHistoryInfo(long contentKey, LMDmsDocument dmsInfo, string groupName, long type, bool allInfo)
		{
			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmLinkAuditTrail vlmLinkAuditTrail = DataModelCreation.CreateVcmLinkAuditTrail())
				{
					object[] info	= vlmLinkAuditTrail.GetHistoryInfo(contentKey, dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, groupName, type, allInfo);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return null;
					}
					return info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetHistoryInfo throw exception.", ex);
				return null;
			}
		}

		/// <summary>
		/// The order of writes matters. The hyperlink row goes first because it produces the key
		/// that the attribute, group relationship, leaf relation and history rows read from info.
		/// Nothing is undone when a later step fails, so a false result can leave earlier rows in
		/// place.
		/// </summary>
		public bool InsertLinkInfoIntoDB(LMHyperlinkInfo info, out long hyperlinkKey, out long srcDocKey, out long dstDocKey)
		{
			hyperlinkKey	= 0;
			srcDocKey		= 0;
			dstDocKey		= 0;

			try
			{
				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					LmHyperlink vlmHyperlink = DataModelCreation.ExtractToLmHyperlink(info);
					if (vlmHyperlink == null) return false;

					// The source and destination keys are reported before any insert, so a caller
					// gets them even when a later step returns false.
					srcDocKey = vlmHyperlink.DocumentKey;
					dstDocKey = vlmHyperlink.DestdocKey;

					if (!vlmLink.InsertLinkInfoIntoDB(vlmHyperlink)) return false;


					// Copies the new hyperlink key and document key back into info, because
					// InsertLinkAttribute and the later inserts read them from there.
					hyperlinkKey	 = info.HyperlinkKey = vlmHyperlink.HyperlinkKey;
					info.DocumentKey = vlmHyperlink.DocumentKey;

					if (DataModelCreation.InsertLinkAttribute(info) <= 0) return false;

					long linkGroupKey = 0;
					// A group row and its relationship are written only when both the source
					// document's group name and GroupName are non-blank. Otherwise the link stays
					// generic.
					if (!string.IsNullOrWhiteSpace(info.SourceDocLinkGroupName) && !string.IsNullOrWhiteSpace(info.GroupName))
					{
						linkGroupKey = DataModelCreation.InsertLmLinkgroup(info);
						if (linkGroupKey <= 0) return false;
						
						if (!DataModelCreation.InsertLmLinkRelationship(info.HyperlinkKey, linkGroupKey)) return false;
					}

					// The leaf relation result is not checked.
					DataModelCreation.InsertLmLeafRelation(info);

					// History is written last and is best effort: a false result or an exception
					// still ends the method with true.
					try
					{
						if (!DataModelCreation.InsertLinkHistory(info)) return true;
					}
					catch (Exception ex)
					{
						if (Log.IsErrorEnabled) Log.Error("InsertLinkInfoIntoDB throw exception.", ex);
					}

				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("InsertLinkInfoIntoDB throw exception.", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same steps and order as InsertLinkInfoIntoDB but without the leaf relation. History is
		/// again best effort.
		/// </summary>
		public bool InsertLinkInfoIntoDB_NoLeafRelation(LMHyperlinkInfo info, out long hyperlinkKey, out long srcDocKey, out long dstDocKey)
		{
			hyperlinkKey	= 0;
			srcDocKey		= 0;
			dstDocKey		= 0;

			try
			{
				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					LmHyperlink vlmHyperlink = DataModelCreation.ExtractToLmHyperlink(info);
					if (vlmHyperlink == null) return false;

					srcDocKey = vlmHyperlink.DocumentKey;
					dstDocKey = vlmHyperlink.DestdocKey;

					if (!vlmLink.InsertLinkInfoIntoDB(vlmHyperlink)) return false;


					hyperlinkKey	 = info.HyperlinkKey = vlmHyperlink.HyperlinkKey;
					info.DocumentKey = vlmHyperlink.DocumentKey;

					if (DataModelCreation.InsertLinkAttribute(info) <= 0) return false;

					long linkGroupKey = 0;
					if (!string.IsNullOrWhiteSpace(info.SourceDocLinkGroupName) && !string.IsNullOrWhiteSpace(info.GroupName))
					{
						linkGroupKey = DataModelCreation.InsertLmLinkgroup(info);
						if (linkGroupKey <= 0) return false;
						
						if (!DataModelCreation.InsertLmLinkRelationship(info.HyperlinkKey, linkGroupKey)) return false;
					}

					try
					{
						DataModelCreation.InsertLinkHistory(info);
					}
					catch (Exception ex)
					{
						if (Log.IsErrorEnabled) Log.Error("InsertLinkInfoIntoDB_NoLeafRelation - Insert History threw exception.", ex);
					}

				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("InsertLinkInfoIntoDB_NoLeafRelation threw exception.", ex);
				return false;
			}

			return true;
		}

        /// <summary>
        /// Writes one content history record through DataModelCreation. An exception gives false.
        /// </summary>
        public bool InsertHistoryInfo(LMContentHistory info)
        {
	        try
	        {
		        return DataModelCreation.InsertHistoryInfo(info);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("InsertHistoryInfo throw exception.", ex);
				return false;
			}
        }

		/// <summary>
		/// Updates the link row and its attribute, then moves the link between generic and
		/// submission-specific. With toSubmission and a source group but no GroupName, it becomes
		/// submission-specific. With toSubmission otherwise, a group relationship is added only if
		/// missing. Without toSubmission, the relationship is removed. One history record is
		/// written at the end, which is why the helpers are called with auditing off.
		/// </summary>
		public bool UpdateLinkInfoInDB_NoLeafRelation(LMHyperlinkInfo info, out long srcDocKey, out long dstDocKey, bool toSubmission, out int changedSubmission)
		{
			srcDocKey = 0;
			dstDocKey = 0;

			changedSubmission = (int)CHANGE_SUBMISSION_STATE.NOTHING_HAPPEND;
			try
			{
				VlmLink vlmLink = DataModelCreation.CreateVcmLink();
				LmHyperlink vlmHyperlink = DataModelCreation.ExtractToLmHyperlink(info);

				// The document key from extraction is written into info before the updates, since
				// the attribute and history writes read it from info.
				srcDocKey = vlmHyperlink.DocumentKey;
				dstDocKey = vlmHyperlink.DestdocKey;
				info.DocumentKey = srcDocKey;
				
				if (!vlmLink.UpdateLinkInfoInDB(vlmHyperlink, toSubmission)) return false;

				if (!DataModelCreation.UpdateLinkAttribute(info)) return false;

				// Ends as TO_SUBMISSION_TYPE only when a submission relationship is in place after
				// the branch below; otherwise it stays NOTHING_HAPPEND.
				changedSubmission = (int)CHANGE_SUBMISSION_STATE.NOTHING_HAPPEND;
				if(toSubmission)
				{
					// Page == > Submission
					if (!string.IsNullOrWhiteSpace(info.SourceDocLinkGroupName) &&
						string.IsNullOrWhiteSpace(info.GroupName))
					{
						if (MakeSubmissionSpecificLink_NoLeafRelation(info, false))
						{
							changedSubmission = (int)CHANGE_SUBMISSION_STATE.TO_SUBMISSION_TYPE;
						}
					}

						// Submission ==> Submision
					else
					{
						long linkGroupKey = DataModelCreation.InsertLmLinkgroup(info);
						// The existence check keeps a second relationship row for the same
						// hyperlink and group from being written.
						if (!DataModelCreation.CreateVcmLinkRelationShip().IsExistLinkRelationShip(info.HyperlinkKey, linkGroupKey, true))
						{
							if (!DataModelCreation.InsertLmLinkRelationship(info.HyperlinkKey, linkGroupKey)) return false;
						}

						changedSubmission = (int)CHANGE_SUBMISSION_STATE.TO_SUBMISSION_TYPE;
					}

				}
				else
				{
					MakeGenericLink_NoLeafRelation(info, false);
				}

				if (!DataModelCreation.InsertLinkHistory(info)) return false;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateLinkInfoInDB_NoLeafRelation throw exception.", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same flow as UpdateLinkInfoInDB_NoLeafRelation, with leaf relations added. The
		/// page-to-submission branch goes through MakeSubmissionSpecificLink, the submission branch
		/// also writes a leaf relation, and the generic branch removes it through MakeGenericLink.
		/// targetLeafKey stays 0 unless the page-to-submission branch succeeds.
		/// </summary>
		public bool UpdateLinkInfoInDB(LMHyperlinkInfo info, out long srcDocKey, out long dstDocKey, out long targetLeafKey, bool toSubmission, out int changedSubmission)
		{
			srcDocKey		= 0;
			dstDocKey		= 0;
			targetLeafKey	= 0;

			changedSubmission = (int)CHANGE_SUBMISSION_STATE.NOTHING_HAPPEND;
			try
			{
				VlmLink vlmLink = DataModelCreation.CreateVcmLink();
				LmHyperlink vlmHyperlink = DataModelCreation.ExtractToLmHyperlink(info);

				srcDocKey = vlmHyperlink.DocumentKey;
				dstDocKey = vlmHyperlink.DestdocKey;
				info.DocumentKey = srcDocKey;
				
				if (!vlmLink.UpdateLinkInfoInDB(vlmHyperlink, toSubmission)) return false;

				if (!DataModelCreation.UpdateLinkAttribute(info)) return false;

				changedSubmission = (int)CHANGE_SUBMISSION_STATE.NOTHING_HAPPEND;
				if(toSubmission)
				{
					// Page == > Submission
					if (!string.IsNullOrWhiteSpace(info.SourceDocLinkGroupName) &&
						string.IsNullOrWhiteSpace(info.GroupName))
					{
						long targetLeafNodeKey;
						if (MakeSubmissionSpecificLink(info, false, out targetLeafNodeKey))
						{
							targetLeafKey				= targetLeafNodeKey;
							info.DestDoc.LeafNodeKey	= targetLeafKey;
							changedSubmission = (int)CHANGE_SUBMISSION_STATE.TO_SUBMISSION_TYPE;
						}
					}

					// Submission ==> Submision
					else
					{
						long linkGroupKey = DataModelCreation.InsertLmLinkgroup(info);
						// As in the other update, the existence check prevents a duplicate
						// relationship row before the leaf relation is written.
						if (!DataModelCreation.CreateVcmLinkRelationShip().IsExistLinkRelationShip(info.HyperlinkKey, linkGroupKey, true))
						{
							if (!DataModelCreation.InsertLmLinkRelationship(info.HyperlinkKey, linkGroupKey)) return false;
						}

						DataModelCreation.InsertLmLeafRelation(info);
						changedSubmission = (int)CHANGE_SUBMISSION_STATE.TO_SUBMISSION_TYPE;
					}

				}
				else
				{
					MakeGenericLink(info, false);
				}

				if (!DataModelCreation.InsertLinkHistory(info)) return false;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateLinkInfoInDB throw exception.", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sets the status value on the link's attribute row. An exception gives false.
		/// </summary>
		public bool UpdateLinkStatusInDB(long hyperLinkKey, long status)
		{
			try
			{
				using (VlmLinkAttribute vlmLinkAttribute = DataModelCreation.CreateVcmLinkAttribute())
				{
					return vlmLinkAttribute.UpdateLinkStatus(hyperLinkKey, status);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateLinkStatusInDB throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Sets the reconcile status on the link's attribute row.
		/// </summary>
		public bool UpdateLinkReconcileStatusInDB(long hyperLinkKey, long status)
		{
			try
			{
				using (VlmLinkAttribute vlmLinkAttribute = DataModelCreation.CreateVcmLinkAttribute())
				{
					return vlmLinkAttribute.UpdateReconcileStatus(hyperLinkKey, status);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateLinkReconcileStatusInDB throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Sets the migration status on the link's attribute row.
		/// </summary>
		public bool UpdateLinkkMigrateStatusInDB(long hyperLinkKey, long status)
		{
			try
			{
				using (VlmLinkAttribute vlmLinkAttribute = DataModelCreation.CreateVcmLinkAttribute())
				{
					return vlmLinkAttribute.UpdateMigrationStatus(hyperLinkKey, status);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateLinkkMigrateStatusInDB throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Runs the relationship removal, history and leaf-relation removal only when the store
		/// deletes the link. If the store reports no deletion, those steps are skipped and the
		/// method still returns true.
		/// </summary>
		public bool DeleteLinkInfoFromDB(LMHyperlinkInfo info)
		{
			try
			{
				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					LmHyperlink vlmHyperlink = DataModelCreation.ExtractToLmHyperlink(info);
					info.DocumentKey = vlmHyperlink.DocumentKey;

					if (vlmLink.DeleteLinkInfo(vlmHyperlink))
					{
						if (!DataModelCreation.DeleteLmLinkRelationship(info)) return false;

						if (!DataModelCreation.InsertLinkHistory(info)) return false;

						DataModelCreation.DeleteLmLeafRelation(info);
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("DeleteLinkInfoFromDB throw exception.", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The store answers {found flag, owner}. The owner is written into the caller's buffer as
		/// UTF-16 bytes, clipped to bufferSize bytes, with no terminator added: "ab" is 4 bytes,
		/// and a bufferSize of 3 copies only 3 of them. The flag is returned even when the owner
		/// string is empty.
		/// </summary>
		public bool GetLinkOwner(long hyperlinkKey, IntPtr owner, int bufferSize)
		{
			try
			{
				using (VlmLinkAttribute vlmLinkAttribute = DataModelCreation.CreateVcmLinkAttribute())
				{
					object[] info	= vlmLinkAttribute.GetLinkOwner(hyperlinkKey);

					UnicodeEncoding unicodeEncoding	= new UnicodeEncoding();
					byte[] data	= unicodeEncoding.GetBytes(Convert.ToString(info[1]));

					Marshal.Copy(data, 0, owner, Math.Min(bufferSize, data.Length));

					return Convert.ToBoolean(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("DeleteLinkInfoFromDB throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Same answer layout and buffer copy as GetLinkOwner, for the link author.
		/// </summary>
		public bool GetLinkAuthor(long hyperlinkKey, IntPtr author, int bufferSize)
		{
			try
			{
				using (VlmLinkAttribute vlmLinkAttribute = DataModelCreation.CreateVcmLinkAttribute())
				{
					object[] info	= vlmLinkAttribute.GetLinkAuthor(hyperlinkKey);

					UnicodeEncoding unicodeEncoding	= new UnicodeEncoding();
					byte[] data	= unicodeEncoding.GetBytes(Convert.ToString(info[1]));

					Marshal.Copy(data, 0, author, Math.Min(bufferSize, data.Length));

					return Convert.ToBoolean(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetLinkAuthor throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// A link with a source group name but no GroupName gets its group inserted or found, and
		/// the relationship added only if missing; the method then returns true. Any other link
		/// only gets a history record, and only when recodeAuditTrail is set. Callers that write
		/// history themselves pass false.
		/// </summary>
		public bool MakeSubmissionSpecificLink_NoLeafRelation(LMHyperlinkInfo info, bool recodeAuditTrail)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(info.SourceDocLinkGroupName) &&
					string.IsNullOrWhiteSpace(info.GroupName))
				{
					string appCategory = info.AppCategory.ToUpper();
					long linkGroupKey = DataModelCreation.InsertLmLinkgroup(info);
					if (!DataModelCreation.CreateVcmLinkRelationShip().IsExistLinkRelationShip(info.HyperlinkKey, linkGroupKey, true))
					{
						if (!DataModelCreation.InsertLmLinkRelationship(info.HyperlinkKey, linkGroupKey)) return false;
					}
					
					return true;
				}
				else
				{
					if(recodeAuditTrail)
					{
						if (!DataModelCreation.InsertLinkHistory(info)) return false;
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("MakeSubmissionSpecificLink_NoLeafRelation throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Makes the link submission-specific: it resolves the destination leaf, stores it in
		/// info.DestDoc, then writes the group, relationship and leaf relation. Links that are not
		/// page-to-submission only get optional history.
		/// </summary>
		public bool MakeSubmissionSpecificLink(LMHyperlinkInfo info, bool recodeAuditTrail, out long targetLeafKey)
		{
			targetLeafKey = 0;
			// leafKey starts at 0. When the action type is neither open-submission nor open-study,
			// or the destination has no leaf and the category is not the compared literal, 0
			// becomes the destination leaf.
			long? leafKey = 0;
			
			try
			{
				// targetLeafKey reports the destination leaf as it was on entry; the resolved key
				// goes into info.DestDoc.LeafNodeKey instead.
				targetLeafKey = info.DestDoc.LeafNodeKey;
				if (!string.IsNullOrWhiteSpace(info.SourceDocLinkGroupName) &&
					string.IsNullOrWhiteSpace(info.GroupName))
				{
					// AppCategory is upper-cased first, so the category comparison below ignores
					// case.
					string appCategory = info.AppCategory.ToUpper();
					if (info.ActionType == (int)LINK_ACTION_TYPE.LINK_OPEN_SUBMISSION ||
						info.ActionType == (int)LINK_ACTION_TYPE.LINK_OPEN_STUDY)
					{
						// Example: action LINK_OPEN_SUBMISSION, DestDoc.LeafNodeKey 0,
						// SourceDocSubmissionKey "42". The store maps submission 42 and the
						// destination rendition to a leaf, say 17, and 17 becomes the destination
						// leaf. A non-numeric submission key, or a null or negative lookup,
						// returns false before anything is written.
						if(info.DestDoc.LeafNodeKey < 1)
						{
							if (appCategory.CompareTo("ECTDXPRESS") == 0)
							{
								long sourceDocSubmissionKey = 0;
								if (!long.TryParse(info.SourceDocSubmissionKey, out sourceDocSubmissionKey)) return false;
								leafKey = DataModelCreation.CreateVcmFile().GetLeafNodeKeyFromRenditionKey(sourceDocSubmissionKey, info.DestDocKey);
								
								if (!leafKey.HasValue || leafKey < 0)
								{
									return false;
								}
							}
						}
						else
						{
							leafKey = info.DestDoc.LeafNodeKey;
						}
					}

					info.DestDoc.LeafNodeKey = leafKey.Value;
					long linkGroupKey = DataModelCreation.InsertLmLinkgroup(info);
					if (!DataModelCreation.CreateVcmLinkRelationShip().IsExistLinkRelationShip(info.HyperlinkKey, linkGroupKey, true))
					{
						if (!DataModelCreation.InsertLmLinkRelationship(info.HyperlinkKey, linkGroupKey)) return false;
					}
					// Written after the destination leaf is set, so the leaf relation uses the
					// resolved key. Its result is not checked.
					DataModelCreation.InsertLmLeafRelation(info);

					return true;
				}
				else
				{
					// leafKey is still 0 on this path, so targetLeafKey reports 0.
					targetLeafKey = leafKey.Value;

					if(recodeAuditTrail)
					{
						if (!DataModelCreation.InsertLinkHistory(info)) return false;
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("MakeSubmissionSpecificLink throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Turns the link back to generic by deleting its group relationship, which must succeed,
		/// then writes history only when recodeAuditTrail is set.
		/// </summary>
		public bool MakeGenericLink_NoLeafRelation(LMHyperlinkInfo info, bool recodeAuditTrail)
		{
			try
			{
				if (!DataModelCreation.DeleteLmLinkRelationship(info)) return false;

				if (recodeAuditTrail)
				{
					if (!DataModelCreation.InsertLinkHistory(info)) return false;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("MakeGenericLink_NoLeafRelation throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Like MakeGenericLink_NoLeafRelation, but the leaf relation is also removed afterwards
		/// and that result is not checked.
		/// </summary>
		public bool MakeGenericLink(LMHyperlinkInfo info, bool recodeAuditTrail)
		{
			try
			{
				if (!DataModelCreation.DeleteLmLinkRelationship(info)) return false;

				if (recodeAuditTrail)
				{
					if (!DataModelCreation.InsertLinkHistory(info)) return false;
				}
				
				DataModelCreation.DeleteLmLeafRelation(info);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("MakeGenericLink throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Points links or bookmarks that target oriDocKey at newDocKey during migration. The name,
		/// number and trailing text arguments are passed as empty and zero. Any type other than 1
		/// or 2 returns false without calling the store.
		/// </summary>
		public bool UpdateDestDocKeyForMigrate(long oriDocKey, long newDocKey, int type)
		{
			try
			{
				//type == 1 : link
				//type == 2 : bookmark
				if (type == 1)
				{
					using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
					{
						return vlmLink.UpdateDestDocKeyName(oriDocKey, newDocKey, string.Empty, 0, string.Empty);
					}
				}
				else if (type == 2)
				{
					using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
					{
						return vlmBookmark.UpdateDestDocKeyName(oriDocKey, newDocKey, string.Empty, 0, string.Empty);
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateDestDocKeyForMigrate throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Generic-link form of UpdateDestDocKeyForMigrate, with the same type codes and the same
		/// false for any other type.
		/// </summary>
		public bool UpdateDestDocKeyForGenericMigrate(long oriDocKey, long newDocKey, int type)
		{
			try
			{
				//type == 1 : link
				//type == 2 : bookmark
				if (type == 1)
				{
					using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
					{
						return vlmLink.UpdateDestDocKeyNameGeneric(oriDocKey, newDocKey, string.Empty);
					}
				}
				else if (type == 2)
				{
					using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
					{
						return vlmBookmark.UpdateDestDocKeyNameGeneric(oriDocKey, newDocKey, string.Empty);
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateDestDocKeyForGenericMigrate throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Converts the document as in GetLinkCountFromDB and asks the store whether migrated links
		/// exist in the group. An exception gives false.
		/// </summary>
		public bool IsExistMigratedLink(LMDmsDocument dmsInfo, string groupName)
		{
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					return vlmLink.IsExistMigratedLink(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, groupName);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("IsExistMigratedLink throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Identifies the link by document, source page, the four rectangle edges and the group.
		/// </summary>
		public bool IsExistHyperlink(long documentKey, int sourcePG, int linkRectLeft, int linkRectRight, int linkRectTop, int linkRectBottom, string groupName)
		{
			try
			{
				using (VlmLink vlmLink = DataModelCreation.CreateVcmLink())
				{
					return vlmLink.IsExistHyperlink(documentKey, sourcePG, linkRectLeft, linkRectRight, linkRectTop, linkRectBottom, groupName);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("IsExistMigratedLink throw exception.", ex);
				return false;
			}
		}


		/// <summary>
		/// Answers whether a relationship row exists for the hyperlink. linkGroupKey and
		/// useGroupKey pass through unchanged to the store.
		/// </summary>
		public bool IsSubmissionLink(long hyperlinkKey, long linkGroupKey, bool useGroupKey)
		{
			try
			{
				using (VlmLinkRelationShip vlmLinkRelationShip = DataModelCreation.CreateVcmLinkRelationShip())
				{
					return vlmLinkRelationShip.IsExistLinkRelationShip(hyperlinkKey, linkGroupKey, useGroupKey);
				}
			}

			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("IsSubmissionLink throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Returns the stored object ID, or an empty string on exception.
		/// </summary>
		public string GetFileIDFromInitialID(string dms, string volume, string initialID, string version)
		{
			string objectItem = string.Empty;
			try
			{
				VlmFile vlmFile = DataModelCreation.CreateVcmFile();
				objectItem = vlmFile.GetObjectID(dms, volume, initialID, version);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetFileIDFromInitialID throw exception.", ex);
				return string.Empty;
			}

			return objectItem;
		}

		/// <summary>
		/// Returns the stored document key, or 0 on exception.
		/// </summary>
		public long GetDocumentKey(string dms, string volume, string initialID, string version, string contentType)
		{
			try
			{
				VlmFile vlmFile = DataModelCreation.CreateVcmFile();
				return vlmFile.GetDocumentKey(dms, volume, initialID, version, contentType);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetDocumentKey throw exception.", ex);
				return 0;
			}
		}

		/// <summary>
		/// Reads the stored document and builds an LMDmsDocument from the entity and the separate
		/// out values. Nullable dates are turned into strings, so a null date gives an empty
		/// string. On exception, dmsInfo is null and false is returned.
		/// </summary>
		public bool GetDmsDocumentInfo(long documentKey, out LMDmsDocument dmsInfo)
		{
			try
			{
				VlmFile vlmFile = DataModelCreation.CreateVcmFile();
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				VelvovoDmsdocument dmsDocument = vlmFile.GetDmsDocumentInfo(Convert.ToInt64(documentKey), out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition);
				dmsInfo = new LMDmsDocument
				{
					Dms					= dmsDocument.Dms,
					Volume				= dmsDocument.Volume,
					InitialId			= dmsDocument.InitialId,
					ObjectId			= objectID,
					Version				= versionLabel,
					ContentType			= contentType,
					RefPath				= dmsDocument.ReferencePath,
					FileName			= dmsDocument.Name,
					IsPrimaryRendition	= isPrimaryRendition,
					PageCount			= pageCount,
					CreatedDate			= dmsDocument.CreationDate.ToString(),
					ModifiedDate		= createdDate.ToString()
				};
			}
			catch (Exception ex)
			{
				dmsInfo = null;
				if (Log.IsErrorEnabled) Log.Error("GetDmsDocumentInfo throw exception.", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the store's submission key, or 0 on exception.
		/// </summary>
		public long GetSubmissionKeyContainsGivenRendition(long applicationKey, int sequenceNumber, long renditionKey, long leafNodeKey)
		{
			long submissionKey = 0;
			try
			{
				VlmFile vlmFile = DataModelCreation.CreateVcmFile();
				submissionKey = vlmFile.GetSubmissionKeyContainsGivenRendition(applicationKey, sequenceNumber, renditionKey, leafNodeKey);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetSubmissionKeyContainsGivenRendition throw exception.", ex);
				return 0;
			}

			return submissionKey;
		}


		/// <summary>
		/// replacedRenditionKey is copied out only when a leaf above 0 is found; otherwise it stays
		/// 0.
		/// </summary>
		public long GetLeafNodeKeyByOriginLeafNodeKeyInLifeCycle(long submissionKey, long originLeafNodeKey, out long replacedRenditionKey)
		{
			long			neededLeafNodeKey	= 0;
			long			tReplacedRenditionKey = 0;
			replacedRenditionKey				= 0;
			
			try
			{
				using (VlmEctdSubmission vlmEctdSubmission = DataModelCreation.CreateVcmEctdSubmission())
				{
					neededLeafNodeKey = vlmEctdSubmission.GetLeafNodeByLifeCycleOrigin(originLeafNodeKey, submissionKey, out tReplacedRenditionKey);
					if (neededLeafNodeKey > 0) replacedRenditionKey = tReplacedRenditionKey;
					return neededLeafNodeKey;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetLeafNodeKeyByOriginLeafNodeKeyInLifeCycle throw exception.", ex);
				return 0 ;
			}
		}

		/// <summary>
		/// Returns the rendition key for the leaf, or 0 on exception.
		/// </summary>
		public long GetDmsRenditionKeyByLeafNodeKey(long leafNodeKey)
		{
			try
			{
				using (VlmEctdSubmission vlmEctdSubmission = DataModelCreation.CreateVcmEctdSubmission())
				{
					return vlmEctdSubmission.GetDmsRenditionKeyByLeafNodeKey(leafNodeKey);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetDmsRenditionKeyByLeafNodeKey throw exception.", ex);
				return 0;
			}
		}

		/// <summary>
		/// Returns the rendition key for the node, or 0 on exception.
		/// </summary>
		public long GetDmsRenditionKeyByNodeKey(long nodeKey)
		{
			try
			{
				using (VlmEctdSubmission vlmEctdSubmission = DataModelCreation.CreateVcmEctdSubmission())
				{
					return vlmEctdSubmission.GetDmsRenditionKeyByNodeKey(nodeKey);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetDmsRenditionKeyByNodeKey throw exception.", ex);
				return 0;
			}
		}

		/// <summary>
		/// Date strings are parsed with Convert.ToDateTime, which follows the current culture, and
		/// empty strings become null. A created key below 1 counts as failure, and srcDocKey still
		/// holds that value.
		/// </summary>
		public bool InsertNewDocument(LMDmsDocument dmsInfo, out long srcDocKey)
		{
			srcDocKey = 0;
			try
			{
				VlmFile vlmFile = DataModelCreation.CreateVcmFile();
				
				DateTime? createdDate = string.IsNullOrEmpty(dmsInfo.CreatedDate) ? null : Convert.ToDateTime(dmsInfo.CreatedDate);
				DateTime? modifiedDate = string.IsNullOrEmpty(dmsInfo.ModifiedDate) ? null : Convert.ToDateTime(dmsInfo.ModifiedDate);

				vlmFile.SetData(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId, dmsInfo.ObjectId, dmsInfo.Version, dmsInfo.ContentType, dmsInfo.RefPath, dmsInfo.FileName, dmsInfo.IsPrimaryRendition, dmsInfo.PageCount, createdDate, modifiedDate);
				
				srcDocKey = vlmFile.CreateDmsDocument();
				if (srcDocKey < 1)
				{
					return false;
				}
			}	
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("InsertNewDocument throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// True when the cursor sits one past the last row: with 3 rows, three RecordSetMoveNext
		/// calls bring index to 3 and this returns true. Returns false when no rows are loaded.
		/// </summary>
		public bool RecordSetIsEof()
		{
			if (_recordMap.coll == null)
			{
				return false;
			}

			return _recordMap.coll.Count == _recordMap.index;
		}

		/// <summary>
		/// Stops at Count, so extra calls leave the cursor at the end position.
		/// </summary>
		public void RecordSetMoveNext()
		{
			if (_recordMap.coll == null)
			{
				return;
			}

			if (_recordMap.coll.Count > _recordMap.index)
			{
				_recordMap.index++;
			}

		}

		/// <summary>
		/// Stops at 0, the first row.
		/// </summary>
		public void RecordSetMovePrev()
		{
			if (_recordMap.coll == null)
			{
				return;
			}

			if (_recordMap.index > 0)
			{
				_recordMap.index--;
			}

		}

		/// <summary>
		/// Reads column fileName of the current row with no checks and no try. With no rows loaded,
		/// or at the end position, the exception reaches the caller. Returns true whenever it
		/// returns.
		/// </summary>
		public bool GetFieldDoubleValue(string fileName, out double val)
		{ 
			val = Convert.ToDouble(_recordMap.coll[_recordMap.index][fileName]);
			return true;
		}
		
		/// <summary>
		/// Same unchecked read as GetFieldDoubleValue, converted with Convert.ToInt64.
		/// </summary>
		public bool GetFieldLongValue(string fileName, out long val)
		{ 
			val = Convert.ToInt64(_recordMap.coll[_recordMap.index][fileName]);
			return true;
		}


        /// <summary>
        /// Same unchecked read, converted with Convert.ToInt32, which also throws for values
        /// outside the int range.
        /// </summary>
        public bool GetFieldIntValue(string fileName, out int val)
        {
            val = Convert.ToInt32(_recordMap.coll[_recordMap.index][fileName]);
            return true;
        }

        /// <summary>
        /// The only getter that checks for a loaded collection: it returns false with an empty
        /// string when none is loaded. The end position still throws.
        /// </summary>
        public bool GetFieldStringValue(string fileName, out string strValue)
		{ 
			if (_recordMap.coll == null)
			{
				strValue = "";
				return false;
			}
			strValue = Convert.ToString(_recordMap.coll[_recordMap.index][fileName]);
			return true;
		}

		/// <summary>
		/// Get string field value
		/// </summary>
		public string GetStringField(DataRow row, string columnName)
		{
			return row[columnName] == System.DBNull.Value ? string.Empty : row[columnName].ToString();
		}

		/// <summary>
		/// Get Int32 field
		/// </summary>
		public int GetInt32Field(DataRow row, string columnName)
		{
			return row[columnName] == System.DBNull.Value ? 0 : Convert.ToInt32(row[columnName]);
		}

		/// <summary>
		/// Get Int64 field
		/// </summary>
		public long GetInt64Field(DataRow row, string columnName)
		{
			return row[columnName] == System.DBNull.Value ? 0 : Convert.ToInt64(row[columnName]);
		}

		/// <summary>
		/// Number of rows in the shared cursor, 0 when none are loaded.
		/// </summary>
		public int GetDataCount()
		{
			int count = 0;
			try
			{
				if (_recordMap.coll == null)
				{
					return 0;
				}
				count = _recordMap.coll.Count;
			}
			catch
			{
				return 0;
			}
			return count;
		}

		#endregion

		#region Bookmark File APIs

		/// <summary>
		/// Loads the document's bookmarks for the group and author into the shared cursor.
		/// </summary>
		public bool GetAllBookmarkInfo(long documentKey, string bookmarkGroupName, string author)
		{
			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info = vlmBookmark.GetAllBookmarkInfo(documentKey, bookmarkGroupName, author);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return false;
					}
					_recordMap.coll = info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetAllBookmarkInfo throw exception.", ex);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Returns the rows directly but still clears the shared cursor.
		/// </summary>
		public DataRowCollection GetAllBookmarkInfoByGroupName(long documentKey, string bookmarkGroupName, string author)
		{
			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info = vlmBookmark.GetAllBookmarkInfoByGroupName(documentKey, bookmarkGroupName, author);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return null;
					}

					return info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetAllBookmarkInfoByGroupName throw exception.", ex);
				return null;
			}
		}


		/// <summary>
		/// Loads the rows of one bookmark into the shared cursor.
		/// </summary>
		public bool GetBookmarkInfoFromBookmarkKey(long bookmarkKey)
		{
			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info = vlmBookmark.GetBookmarkInfomation(bookmarkKey);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return false;
					}
					_recordMap.coll = info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetBookmarkInfoFromBookmarkKey throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same document split and {count, document key} answer as GetLinkCountFromDB, for
		/// bookmarks.
		/// </summary>
		public long GetBookmarkCount(LMDmsDocument dmsInfo, string bookmmarkGroupName, string author, out long docKey)
		{
			docKey = 0;
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info	= vlmBookmark.GetBookmarkCount(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, bookmmarkGroupName, author);
					docKey = Convert.ToInt64(info[1]);
					return Convert.ToInt64(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetBookmarkCount throw exception.", ex);
				return 0;
			}

		}
		/// <summary>
		/// Same {count, document key} answer, with the store matching by group name.
		/// </summary>
		public  long GetBookmarkCountByGroupName(LMDmsDocument dmsInfo, string bookmmarkGroupName, string author, out long docKey)
		{
			docKey = 0;
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;

                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info	= vlmBookmark.GetBookmarkCountByGroupName(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, bookmmarkGroupName, author);
					docKey = Convert.ToInt64(info[1]);
					return Convert.ToInt64(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetBookmarkCountByGroupName throw exception.", ex);
				return 0;
			}

		}

		/// <summary>
		/// {count, document key} answer for a document identified by its DMS coordinates.
		/// </summary>
		public long GetBookmarkIsExistByGroupName(string dms, string volume, string initialID, string version, string contentType, string bookmmarkGroupName, out long docKey)
		{
			docKey = 0;
			try
			{
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info	= vlmBookmark.GetBookmarkIsExistByGroupName(dms, volume, initialID, version, contentType, bookmmarkGroupName);
					docKey = Convert.ToInt64(info[1]);
					return Convert.ToInt64(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetBookmarkIsExistByGroupName throw exception.", ex);
				return 0;
			}
		}


		/// <summary>
		/// {count, document key} answer that also counts bookmarks marked deleted.
		/// </summary>
		public long GetBookmarkCountIncludeDeletedBookmark(LMDmsDocument dmsInfo, string bookmmarkGroupName, string author, out long docKey)
		{
			docKey = 0;
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info	= vlmBookmark.GetBookmarkCountIncludeDeletedBookmark(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, bookmmarkGroupName, author);
					docKey = Convert.ToInt64(info[1]);
					return Convert.ToInt64(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetBookmarkCountIncludeDeletedBookmark throw exception.", ex);
				return 0;
			}

		}

		/// <summary>
		/// Loads reconciled bookmarks of the document and group into the shared cursor.
		/// </summary>
		public bool GetReconciledBookmarkInfo(long documentKey, string bookmarkGroupName)
		{
			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info	= vlmBookmark.GetReconciledBookmarkInfo(documentKey, bookmarkGroupName);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return false;
					}
					_recordMap.coll = info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetReconciledBookmarkInfo throw exception.", ex);
				return false;
			}
			return true;
		}



		/// <summary>
		/// {count, document key} answer for reconciled bookmarks.
		/// </summary>
		public long GetReconciledBookmarkCount(LMDmsDocument dmsInfo, string bookmmarkGroupName, string author, out long docKey)
		{
			docKey = 0;
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info	= vlmBookmark.GetReconciledBookmarkCount(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, bookmmarkGroupName, author);
					docKey = Convert.ToInt64(info[1]);
					return Convert.ToInt64(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetReconciledBookmarkCount throw exception.", ex);
				return 0;
			}

		}
		
		/// <summary>
		/// Answers from the store whether the bookmark is reconciled; an exception gives false.
		/// </summary>
		public bool IsReconciledBookmark(long documentKey, long bookmarkKey)
		{
			try
			{
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					return vlmBookmark.IsReconciledBookmark(documentKey, bookmarkKey);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("IsReconciledBookmark throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Follows the order of InsertLinkInfoIntoDB. The entity is extracted with destination
		/// checking on, and the bookmark row is inserted to obtain the key, which is copied back
		/// into info. Then come the attribute row, the group and relationship (only when both group
		/// names are non-blank) and the leaf relation, whose result is not checked. Unlike links,
		/// history is written only when HistoryDescrition is non-empty, and its failure returns
		/// false. Earlier rows stay when a later step fails.
		/// </summary>
		public bool InsertBookmarkInfo(LMBookmarkInfo info, out long bookmarkKey, out long srcDocKey, out long dstDocKey)
		{
			bookmarkKey	= 0;
			srcDocKey	= 0;
			dstDocKey	= 0;

			try
			{
				LmBookmark vlmBookmark = DataModelCreation.ExtractToLmBookmark(info, true);
				if (vlmBookmark == null) return false;

				srcDocKey = vlmBookmark.DocumentKey;
				dstDocKey = vlmBookmark.DestdocKey;

				using (VlmBookmark vlmVlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					if (!vlmVlmBookmark.InsertBookmarkInfoIntoDB(vlmBookmark)) return false;

					bookmarkKey			= info.BookmarkKey		= vlmBookmark.BookmarkKey;
					info.DocumentKey	= vlmBookmark.DocumentKey;

					if (DataModelCreation.InsertLmBookmarkAttribute(info) <= 0 )return false;

					long linkGroupKey = 0;
					if (!string.IsNullOrWhiteSpace(info.SourceDocBookmarkGroupName) && !string.IsNullOrWhiteSpace(info.GroupName))
					{
						linkGroupKey = DataModelCreation.InsertLmBookmarkGroup(info);
						if (linkGroupKey < 1) return false;
						
						if (!DataModelCreation.InsertLmBookmarkRelationship(bookmarkKey, linkGroupKey)) return false;
					}

					DataModelCreation.InsertLmLeafRelation(info);

					if (!string.IsNullOrEmpty(info.HistoryDescrition))
					{
						if (!DataModelCreation.InsertBookmarkHistory(info)) return false;
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("InsertBookmarkInfo throw exception.", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Extraction passes checkDestDms on. The order is bookmark row, attribute, relationship
		/// (with updateGroupName passed through), then the leaf relation, whose result is not
		/// checked. History is written only when updateHistory is set. Any checked step that fails
		/// returns false without undoing earlier ones.
		/// </summary>
		public bool UpdateBookmarkInfo(LMBookmarkInfo info, bool checkDestDms, out long srcDocKey, out long dstDocKey, bool updateHistory, bool updateGroupName = false)
		{
			srcDocKey = 0;
			dstDocKey = 0;

			try
			{
				using (VlmBookmark vlmVlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					LmBookmark vlmBookmark = DataModelCreation.ExtractToLmBookmark(info, checkDestDms);

					srcDocKey = vlmBookmark.DocumentKey;
					dstDocKey = vlmBookmark.DestdocKey;

					info.DocumentKey = srcDocKey;
					if (!vlmVlmBookmark.UpdateBookmarkInfoInDB(vlmBookmark)) return false;

					if (!DataModelCreation.UpdateBookmarkAttribute(info)) return false;
					
					if (!DataModelCreation.UpdateLmBookmarkRelationship(info, updateGroupName)) return false;

					DataModelCreation.UpdateLmLeafRelation(info);

					if (updateHistory)
					{
						if (!DataModelCreation.InsertBookmarkHistory(info)) return false;
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateBookmarkInfo throw exception.", ex);
				return false;
			}

			return true;
		}


		/// <summary>
		/// Sets the status on the bookmark's attribute row.
		/// </summary>
		public bool UpdateBookmarkStatus(long bookmarkKey, long status)
		{
			try
			{
				using (VlmBookmarkAttribute vlmBookmarkAttribute = DataModelCreation.CreateVcmBookmarkAttribute())
				{
					return vlmBookmarkAttribute.UpdateBookmarkStatus(bookmarkKey, status);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateBookmarkStatus throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Sets the reconcile status on the bookmark's attribute row.
		/// </summary>
		public bool UpdateBookmarkReconcileStatus(long bookmarkKey, long status)
		{
			try
			{
				using (VlmBookmarkAttribute vlmBookmarkAttribute = DataModelCreation.CreateVcmBookmarkAttribute())
				{
					return vlmBookmarkAttribute.UpdateReconcileStatus(bookmarkKey, status);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateBookmarkReconcileStatus throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Sets the migration status on the bookmark's attribute row.
		/// </summary>
		public bool UpdateBookmarkMigrateStatus(long bookmarkKey, long status)
		{
			try
			{
				using (VlmBookmarkAttribute vlmBookmarkAttribute = DataModelCreation.CreateVcmBookmarkAttribute())
				{
					return vlmBookmarkAttribute.UpdateMigrationStatus(bookmarkKey, status);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateBookmarkMigrateStatus throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Converts the document as in GetLinkCountFromDB and stores the open flag for bookmarkKey
		/// in it.
		/// </summary>
		public bool UpdateOpenFlag(LMDmsDocument dmsInfo, long bookmarkKey, long open)
		{
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					return vlmBookmark.UpdateOpenFlag(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, bookmarkKey, open);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateOpenFlag throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Resolves the document key from the DMS fields through VlmFile.SetData and
		/// GetDocumentKey. A key below 1 means the document is not stored, and false is returned
		/// before anything moves.
		/// </summary>
		public bool UpdateBookmarkDataRelatedMove(LMDmsDocument dmsInfo, long bookmarkKey, long parentKey, double sortOrder, long levelIndent)
		{
			try
			{
				VlmFile vlmFile = DataModelCreation.CreateVcmFile();

				DateTime? createdDate = string.IsNullOrEmpty(dmsInfo.CreatedDate) ? null : Convert.ToDateTime(dmsInfo.CreatedDate);
				DateTime? modifiedDate = string.IsNullOrEmpty(dmsInfo.ModifiedDate) ? null : Convert.ToDateTime(dmsInfo.ModifiedDate);

				vlmFile.SetData(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId, dmsInfo.ObjectId, dmsInfo.Version, dmsInfo.ContentType, dmsInfo.RefPath, dmsInfo.FileName,
								dmsInfo.IsPrimaryRendition, dmsInfo.PageCount, createdDate, modifiedDate);

				long documentKey = vlmFile.GetDocumentKey();
				if (documentKey < 1)
				{
					return false;
				}

				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					return vlmBookmark.UpdateBookmarkDataRelatedMove(documentKey, bookmarkKey, parentKey, sortOrder, levelIndent);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateBookmarkDataRelatedMove throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// The document key comes from bookmarkInfo.SrcDoc, and increase passes through to the
		/// store's reordering.
		/// </summary>
		public bool ReorderBookmark(LMBookmarkInfo bookmarkInfo, int increase)
		{
			try
			{
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					long documentKey = this.DataModelCreation.GetVlmFileKey(bookmarkInfo.SrcDoc);
					return vlmBookmark.ReOrderBookmark(documentKey, increase);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("ReorderBookmark throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Same document lookup as ReorderBookmark, limited to the children of bookmarkKey.
		/// </summary>
		public bool UpdateChildSortOrder(LMBookmarkInfo bookmarkInfo, long bookmarkKey, int increase)
		{
			try
			{
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					long documentKey = this.DataModelCreation.GetVlmFileKey(bookmarkInfo.SrcDoc);
					return vlmBookmark.UpdateChildSortOrder(documentKey, bookmarkKey, increase);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateChildSortOrder throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Replaces existing bookmarks that have the given title. Each match in the document and
		/// source group is soft-deleted; its relationship and leaf relation are removed and an
		/// audit record is written. A match with children is removed only when bDeleteChildBookmark
		/// is set, if any child's group is accepted by HasChildBookmark; otherwise it is always
		/// removed. A removed parent then hands its children to OverwriteChildBookmark. No match
		/// returns true.
		/// </summary>
		public bool OverwriteBookmark(string bookTitle, LMBookmarkInfo info, bool bDeleteChildBookmark)
		{
			try
			{
				LmBookmark vlmBookmark = DataModelCreation.ExtractToLmBookmark(info, true);
				if (vlmBookmark == null) return false;

				if (vlmBookmark.DocumentKey < 1)
				{
					return false;
				}

				// The extracted entity, marked as deleted, is the payload for every
				// DeleteBookmarkInfo call here and in OverwriteChildBookmark.
				vlmBookmark.Deleted = 1;

				using (VlmBookmark vlmlmbook = DataModelCreation.CreateVcmBookmark())
				{
					object[] infoObj = vlmlmbook.GetBookmarmkKeyFromTitle(info.DocumentKey, bookTitle, info.SourceDocBookmarkGroupName);
					bool res = Convert.ToBoolean(infoObj[0]);
					if (!res)
					{
						return true;
					}
					DataRowCollection rows = infoObj[1] as DataRowCollection;
					foreach (DataRow row in rows)
					{
						long parentBookmarkKey		= Convert.ToInt64(row["BOOKMARK_KEY"]);
						string parentBookmarkGroup	= Convert.ToString(row["BOOKMARKGROUP_NAME"]);

						object objChildren	= vlmlmbook.GetChildBookmarks(info.DocumentKey, parentBookmarkKey, info.SourceDocBookmarkGroupName);
						if (objChildren == null)
						{
							// Only bookmarks whose group IsAvailabelBookmark accepts for the
							// source group are touched; the rest stay.
							if (vlmlmbook.IsAvailabelBookmark(info.SourceDocBookmarkGroupName, parentBookmarkGroup))
							{
								// info.BookmarkKey is overwritten with each matched key, so after
								// the loop it holds the last one removed.
								info.BookmarkKey = parentBookmarkKey;

								if (!vlmlmbook.DeleteBookmarkInfo(vlmBookmark, info.BookmarkKey)) return false;

								if (!vlmlmbook.DeleteBookmarkRelationShipInfo(info.BookmarkKey, info.SourceDocBookmarkGroupName, info.GroupName)) return false;

								LmHyperlinkAudittrail lmHyperlinkAudittrail = DataModelCreation.ExtractToLmHyperlinkAudittrail(info);
								// A failed audit insert stops the loop with false; bookmarks
								// already removed stay removed.
								if (!InsertBookmarkHistory(lmHyperlinkAudittrail)) return false;

								// The leaf relationship removal is not checked.
								vlmlmbook.DeleteVlmLeafRelationShip(	info.AppType, 
																		info.SourceDocBookmarkGroupName, 
																		info.BookmarkKey, 
																		info.SrcDoc.LeafNodeKey, 
																		info.DestDoc.LeafNodeKey);
   							}
						}
						else
						{
							DataRowCollection rcChildREN = objChildren as DataRowCollection;
							bool hasParentsReconciledBookmarkGroup = false;

							// Stops at the first child whose group HasChildBookmark accepts.
							foreach (DataRow rowChild in rcChildREN)
							{
								string childBookmarkGroup = Convert.ToString(rowChild["BOOKMARKGROUP_NAME"]);
								if (vlmlmbook.HasChildBookmark(info.SourceDocBookmarkGroupName, childBookmarkGroup))
								{
									hasParentsReconciledBookmarkGroup = true;
									break;
								}
							}

							if (hasParentsReconciledBookmarkGroup)
							{
								if (bDeleteChildBookmark)
								{
									if (vlmlmbook.IsAvailabelBookmark(info.SourceDocBookmarkGroupName, parentBookmarkGroup))
									{
										info.BookmarkKey = parentBookmarkKey;

										if (!vlmlmbook.DeleteBookmarkInfo(vlmBookmark, info.BookmarkKey)) return false;

										if (!vlmlmbook.DeleteBookmarkRelationShipInfo(info.BookmarkKey, info.SourceDocBookmarkGroupName, info.GroupName)) return false;

										LmHyperlinkAudittrail lmHyperlinkAudittrail = DataModelCreation.ExtractToLmHyperlinkAudittrail(info);
										if (!InsertBookmarkHistory(lmHyperlinkAudittrail)) return false;

										vlmlmbook.DeleteVlmLeafRelationShip(info.AppType, info.SourceDocBookmarkGroupName, info.BookmarkKey, info.SrcDoc.LeafNodeKey, info.DestDoc.LeafNodeKey);

										OverwriteChildBookmark(info.DocumentKey, info.BookmarkKey, vlmBookmark, lmHyperlinkAudittrail, info.SourceDocBookmarkGroupName, info.GroupName, info.AppType, info.SrcDoc.LeafNodeKey, info.DestDoc.LeafNodeKey);
									}
								} 

							}
							else
							{
								if (vlmlmbook.IsAvailabelBookmark(info.SourceDocBookmarkGroupName, parentBookmarkGroup))
								{
									info.BookmarkKey = parentBookmarkKey;

									if (!vlmlmbook.DeleteBookmarkInfo(vlmBookmark, info.BookmarkKey)) return false;

									if (!vlmlmbook.DeleteBookmarkRelationShipInfo(info.BookmarkKey, info.SourceDocBookmarkGroupName, info.GroupName))  return false;

									LmHyperlinkAudittrail lmHyperlinkAudittrail = DataModelCreation.ExtractToLmHyperlinkAudittrail(info);
									if (!InsertBookmarkHistory(lmHyperlinkAudittrail)) return false;

									vlmlmbook.DeleteVlmLeafRelationShip(info.AppType, info.SourceDocBookmarkGroupName, info.BookmarkKey, info.SrcDoc.LeafNodeKey, info.DestDoc.LeafNodeKey);

									OverwriteChildBookmark(info.DocumentKey, info.BookmarkKey, vlmBookmark, lmHyperlinkAudittrail,info.SourceDocBookmarkGroupName, info.GroupName, info.AppType,info.SrcDoc.LeafNodeKey, info.DestDoc.LeafNodeKey);
								}
							}
						}
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("OverwriteBookmark throw exception.", ex);
				return false;
			}
		}
		
		/// <summary>
		/// Walks the subtree below bookmarkKey depth first. A child whose group IsAvailabelBookmark
		/// accepts is deleted with its relationship, audit record and leaf relation, and then its
		/// own children are handled the same way. Any other child is kept but moved to the top
		/// level after the current last bookmark, and its subtree is re-sorted from there. The same
		/// audit record is written for every deletion.
		/// </summary>
		public bool OverwriteChildBookmark(long documentKey, long bookmarkKey, LmBookmark lmBookmark, LmHyperlinkAudittrail lmHyperlinkAudittrail, string sourceDocBookmarkGroupName, string groupName, string appCategory, long srcDocLeafNodeKey, long destDocLeafNodeKey)
		{
			try
			{
				using (VlmBookmark vlmlmbook = DataModelCreation.CreateVcmBookmark())
				{
					object objChildren = vlmlmbook.GetChildBookmarks(documentKey, bookmarkKey, sourceDocBookmarkGroupName);
					if (objChildren == null)
					{
						return true;
					}

					DataRowCollection rcChildren = objChildren as DataRowCollection;
					foreach (DataRow row in rcChildren)
					{
						string childBookmarkGroup	= Convert.ToString(row["BOOKMARKGROUP_NAME"]);
						long childBookmarkKey		= Convert.ToInt64(row["BOOKMARK_KEY"]);
						if (vlmlmbook.IsAvailabelBookmark(sourceDocBookmarkGroupName, childBookmarkGroup))
						{
							long childBookmarKey	= childBookmarkKey;

							if (!vlmlmbook.DeleteBookmarkInfo(lmBookmark, childBookmarKey)) return false;

							if (!vlmlmbook.DeleteBookmarkRelationShipInfo(childBookmarKey, sourceDocBookmarkGroupName, groupName)) return false;

							if (!InsertBookmarkHistory(lmHyperlinkAudittrail)) return false;

							vlmlmbook.DeleteVlmLeafRelationShip(appCategory, sourceDocBookmarkGroupName, childBookmarKey, srcDocLeafNodeKey, destDocLeafNodeKey);

							// The recursive result is ignored, so a failure deeper down still lets
							// this level return true.
							OverwriteChildBookmark(documentKey, childBookmarkKey, lmBookmark, lmHyperlinkAudittrail, sourceDocBookmarkGroupName, groupName, appCategory, srcDocLeafNodeKey, destDocLeafNodeKey);
						}
						else
						{
							// Example: with a highest sort order of 12.0, the child gets 13.0,
							// parent -1 and indent 0. sortOrder is passed by reference so the
							// store can advance it through the child's descendants.
							double sortOrder = vlmlmbook.GetMaxSortOrder(documentKey) + 1.0d;
							vlmlmbook.UpdateBookmarkDataRelatedMove(documentKey, childBookmarkKey, -1, sortOrder, 0);

							vlmlmbook.UpdateChildBookmarksSortOrderAndIndent(documentKey, childBookmarkKey, ref sortOrder, 0, sourceDocBookmarkGroupName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("OverwriteChildBookmark throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The relationship deletion result is ignored and history must succeed. The leaf relation
		/// is removed last, and that result is not checked.
		/// </summary>
		public bool DeleteBookmarkInfo(LMBookmarkInfo info)
		{
			try
			{
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					LmBookmark vlmLmBookmark = DataModelCreation.ExtractToLmBookmark(info, false);
					info.DocumentKey = vlmLmBookmark.DocumentKey;

					if (!vlmBookmark.DeleteBookmarkInfo(vlmLmBookmark)) return false;

					DataModelCreation.DeleteLmBookmarkRelationship(info);

					if (!DataModelCreation.InsertBookmarkHistory(info)) return false;

					DataModelCreation.DeleteLmLeafRelation(info);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("DeleteBookmarkInfo throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same {flag, value} layout and clipped UTF-16 copy as GetLinkOwner, for the bookmark
		/// owner.
		/// </summary>
		public bool GetBookmarkOwner(long bookmarkKey, IntPtr owner, int bufferSize)
		{
			try
			{
				using (VlmBookmarkAttribute vlmBookmarkAttribute = DataModelCreation.CreateVcmBookmarkAttribute())
				{
					object[] info	= vlmBookmarkAttribute.GetBookmarOwner(bookmarkKey);

					UnicodeEncoding unicodeEncoding	= new UnicodeEncoding();
					byte[] data	= unicodeEncoding.GetBytes(Convert.ToString(info[1]));

					Marshal.Copy(data, 0, owner, Math.Min(bufferSize, data.Length));

					return Convert.ToBoolean(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetBookmarkOwner throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Same layout and copy as GetLinkOwner, for the bookmark author.
		/// </summary>
		public bool GetBookmarkAuthor(long bookmarkKey, IntPtr author, int bufferSize)
		{
			try
			{
				using (VlmBookmarkAttribute vlmBookmarkAttribute = DataModelCreation.CreateVcmBookmarkAttribute())
				{
					object[] info	= vlmBookmarkAttribute.GetBookmarkAuthor(bookmarkKey);

					UnicodeEncoding unicodeEncoding	= new UnicodeEncoding();
					byte[] data	= unicodeEncoding.GetBytes(Convert.ToString(info[1]));

					Marshal.Copy(data, 0, author, Math.Min(bufferSize, data.Length));

					return Convert.ToBoolean(info[0]);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetBookmarkAuthor throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// The store clears the bookmark's submission-specific state in its source group, which
		/// must succeed. The leaf relationship removal that follows uses GroupName, and its result
		/// is not checked.
		/// </summary>
		public bool MakeGenericBookmark(LMBookmarkInfo info, bool bAudit)
		{
			try
			{
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					if (!vlmBookmark.MakeGenericBookmark(info.BookmarkKey, info.SourceDocBookmarkGroupName)) return false;

					vlmBookmark.DeleteVlmLeafRelationShip(info.AppType, info.GroupName, info.BookmarkKey, 
															info.SrcDoc.LeafNodeKey, info.DestDoc.LeafNodeKey);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("MakeGenericBookmark throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Converts the document as in GetLinkCountFromDB and asks the store whether migrated
		/// bookmarks exist in the group.
		/// </summary>
		public bool IsExistMigratedBookmark(LMDmsDocument dmsInfo, string groupName)
		{
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					return vlmBookmark.IsExistMigratedBookmark(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, groupName);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("MakeGenericBookmark throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Returns 0 when the bookmark is not found or on error, which callers cannot tell apart
		/// from a stored 0.
		/// </summary>
		public double GetBookmarkSortOrder(long bookmarkKey)
		{
			try
			{
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info	= vlmBookmark.GetBookmarkSortOrder(bookmarkKey);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return 0;
					}
					double sortOrder = Convert.ToDouble(info[1]);
					return sortOrder;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetBookmarkSortOrder throw exception.", ex);
				return 0;
			}
		}

		/// <summary>
		/// Highest sort order in the document and group, or 0 when there is none or an error
		/// occurs.
		/// </summary>
		public double GetMaxSortOrder(LMDmsDocument dmsInfo, string groupName)
		{
			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;

                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					object[] info	= vlmBookmark.GetMaxSortOrder(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, groupName);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return 0;
					}
					double maxSortOrder = Convert.ToDouble(info[1]);
					return maxSortOrder;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetMaxSortOrder throw exception.", ex);
				return 0;
			}
		}

		/// <summary>
		/// Converts the document and asks the store to restore the bookmark at the given indent and
		/// sort order.
		/// </summary>
		public bool RestoreBookmark(LMDmsDocument dmsInfo, long bookmarkKey, long indent, double sortOrder)
		{

			try
			{
				string		objectID, versionLabel, contentType;
				DateTime?	createdDate;
				int			pageCount, isPrimaryRendition;
				long		fileSize;
                VelvovoDmsdocument dmsdocument = DataModelCreation.ExtractToVelvovoDmsdocument(dmsInfo, out objectID, out versionLabel, out contentType, out createdDate, out pageCount, out isPrimaryRendition, out fileSize);
				
				using (VlmBookmark vlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					return vlmBookmark.RestoreBookmark(dmsdocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition, fileSize, bookmarkKey, indent, sortOrder);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("RestoreBookmark throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// The store resolves the target leaf from the app type, action type, destination leaf,
		/// submission key and destination document. Then the group, relationship, leaf relationship
		/// removal with the resolved leaf, and audit record follow. targetLeafKey becomes the
		/// resolved leaf only after all steps succeed; an early false leaves the destination leaf
		/// from entry.
		/// </summary>
		public bool MakeSubmissionSpecificBookmark(LMBookmarkInfo info, out long targetLeafKey)
		{
			targetLeafKey = 0;
			try
			{
				using (VlmBookmark vlmVlmBookmark = DataModelCreation.CreateVcmBookmark())
				{
					targetLeafKey = info.DestDoc.LeafNodeKey;

					long leafNodekey = 0;
					long bookmarKGroupKey = 0;

					leafNodekey = vlmVlmBookmark.MakeSubmissionSpecificBookmark(	info.AppType, info.ActionType, 
																					info.DestDoc.LeafNodeKey, 
																					info.SourceDocSubmissionKey, 
																					info.DestDocKey
																				);
	
					// The group insert returns its key through the out argument, and the
					// relationship links the bookmark to that key.
					if (!vlmVlmBookmark.InsertBookmarkGroupInfo(info.SourceDocBookmarkGroupName, out bookmarKGroupKey)) return false;
					if (!vlmVlmBookmark.InsertBookmarkRelationShipInfo(info.BookmarkKey, bookmarKGroupKey)) return false;

					vlmVlmBookmark.DeleteVlmLeafRelationShip(info.AppType, info.BookmarkKey, info.SrcDoc.LeafNodeKey, leafNodekey);

					LmHyperlinkAudittrail lmHyperlinkAudittrail2 = DataModelCreation.ExtractToLmHyperlinkAudittrail(info);
					if (!InsertBookmarkHistory(lmHyperlinkAudittrail2)) return false;

					targetLeafKey = leafNodekey;
				}

				return true;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("MakeSubmissionSpecificBookmark throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// Writes one audit record through the link audit-trail store. The bookmark overwrite and
		/// submission methods use it for their history.
		/// </summary>
		public bool InsertBookmarkHistory(LmHyperlinkAudittrail info)
		{
			try
			{
				using (VlmLinkAuditTrail vlmLinkAuditTrail = DataModelCreation.CreateVcmLinkAuditTrail())
				{
					if (!vlmLinkAuditTrail.InsertHistoryInfo(info ))
					{
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("InsertBookmarkHistory throw exception.", ex);
				return false;
			}
			return true;
		}

		#endregion

		#region DmsConfig APIs

		/// <summary>
		/// dmsConfig is never null: it starts empty and is replaced only when the store finds a
		/// row. ActionDate becomes a string.
		/// </summary>
		public bool GetDmsConfigStatus(string dms, string volume, string initialID, string version, string contentType, string valueName, out LMDmsConfig dmsConfig)
		{
			dmsConfig = new LMDmsConfig();
			try
			{
				using (VlmDmsConfig vlmDmsConfig = DataModelCreation.CreateVcmDmsConfig())
				{
					VlmDmsConfig vlmDmsConfigInfo = vlmDmsConfig.GetDmsConfigStatus(dms, volume, initialID, version, contentType, valueName);
					if (vlmDmsConfigInfo == null)
					{
						return false;
					}
					LMDmsConfig tmp =  new LMDmsConfig
					{
						DmsRenditionKey	= vlmDmsConfigInfo.DmsRenditionKey,
						ApplicationName	= vlmDmsConfigInfo.ApplicationName,
						UserID			= vlmDmsConfigInfo.UserID,
						ValueName		= vlmDmsConfigInfo.ValueName,
						StringValue		= vlmDmsConfigInfo.StringValue,
						ActionDate		= Convert.ToString(vlmDmsConfigInfo.ActionDate)
					};
					dmsConfig = tmp;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetDmsConfigStatus throw exception.", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The int is cast to LmDocumentLockType without a range check, so a value that matches no
		/// member is passed on as is. The rows come back directly, but the shared cursor is still
		/// cleared.
		/// </summary>
		public DataRowCollection GetBookmarkLockInfo(string valueName, int type)
		{
			try
			{
				_recordMap.index = 0;
				_recordMap.coll = null;

				LmDocumentLockType lockType = (LmDocumentLockType)type;
				using (VlmDmsConfig vlmDmsConfig = DataModelCreation.CreateVcmDmsConfig())
				{
					object[] info	= vlmDmsConfig.GetDmsLockInfo(valueName, lockType);
					bool res = Convert.ToBoolean(info[0]);
					if (!res)
					{
						return null;
					}
					return info[1] as DataRowCollection;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetBookmarkLockInfo throw exception.", ex);
				return null;
			}
		}

		/// <summary>
		/// Inserts or updates one config value. When the document is not stored yet, a document row
		/// is created from the given fields and the config is inserted. A stored document has its
		/// config updated when a row for ValueName exists, and inserted otherwise.
		/// </summary>
		public bool SetDmsDocumentStatus(string dms, string volume, string initialID, string version, string contentType, string referencePath, string fileName, LMDmsConfig dmsConfig)
		{
			try
			{
				VlmFile vlmFile = DataModelCreation.CreateVcmFile();
				long documentKey = vlmFile.GetDocumentKey(dms, volume, initialID, version, contentType);
				VlmDmsConfig vlmDmsConig = DataModelCreation.CreateVcmDmsConfig();
				if (documentKey < 1)
				{
					vlmFile.Dms					= dms;
					vlmFile.Volume				= volume;
					vlmFile.InitialID			= initialID;
					vlmFile.ContentType			= contentType;
					vlmFile.CurrentVersionLabel = version;
					vlmFile.ReferencePath		= referencePath;
					vlmFile.FileName			= fileName;

					documentKey = vlmFile.CreateDmsDocument();
					if (documentKey < 1)
					{
						return false;
					}
					return vlmDmsConig.InsertDmsConfig(documentKey, dmsConfig.ApplicationName, dmsConfig.UserID, dmsConfig.ValueName,	dmsConfig.StringValue);
				}

				VlmDmsConfig vlmDmsConfig = DataModelCreation.CreateVcmDmsConfig();
				if (vlmDmsConfig.IsExistDmsConfigInfo(documentKey, dmsConfig.ValueName))
				{
					return vlmDmsConig.UpdateDmsConfig(documentKey, dmsConfig.ApplicationName, dmsConfig.UserID, dmsConfig.ValueName, dmsConfig.StringValue);
				}

				return vlmDmsConig.InsertDmsConfig(documentKey, dmsConfig.ApplicationName, dmsConfig.UserID, dmsConfig.ValueName,	dmsConfig.StringValue);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("SetDmsDocumentStatus throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// DmsRenditionKey is used as the document key; a non-numeric value makes Convert.ToInt64
		/// throw, which gives false.
		/// </summary>
		public bool UpdateDmsConfigByDocumentKey(LMDmsConfig dmsConfig)
		{
			try
			{
				using (VlmDmsConfig vlmDmsConfig = DataModelCreation.CreateVcmDmsConfig())
				{
					long documentKey = Convert.ToInt64(dmsConfig.DmsRenditionKey);
					return vlmDmsConfig.UpdateDmsConfig(documentKey, dmsConfig.ApplicationName, dmsConfig.UserID, dmsConfig.ValueName, dmsConfig.StringValue);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("UpdateDmsConfigByDocumentKey throw exception.", ex);
				return false;
			}
		}

		#endregion

		#region LeafRelation APIs

		/// <summary>
		/// type and linkKey are widened to long for the store. An exception gives 0.
		/// </summary>
		public long GetTargetLeafNodeKey(int type, long linkKey, long sourceLeafNodeKey)
		{
			try
			{
				using (VlmLeafRelation vlmLeafRelation = DataModelCreation.CreateVcmLeafRelation())
				{
					return vlmLeafRelation.GetTargetLeafNodeKey(Convert.ToInt64(type), Convert.ToInt64(linkKey), sourceLeafNodeKey);
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetTargetLeafNodeKey throw exception.", ex);
				return 0;
			}
		}


		/// <summary>
		/// Caches every link-to-target pair for the source document and leaf, so later
		/// GetTargetLeafNodeKeyFromMap calls need no store trip. It returns the row count, not the
		/// number of distinct keys: rows (5,100), (5,200), (6,300) give the map {5:100, 6:300} and
		/// a result of 3. When the store returns null, the map keeps its previous content and 0 is
		/// returned.
		/// </summary>
		public long SelectTargetLeafNodeKey(int type, long sourceDocKey, long sourceLeafNodeKey)
		{
			try
			{
				using (VlmLeafRelation vlmLeafRelation = DataModelCreation.CreateVcmLeafRelation())
				{
					DataRowCollection coll	= vlmLeafRelation.SelectALLTargetLeafNodeKey(Convert.ToInt64(type), sourceDocKey, sourceLeafNodeKey);
					if (Log.IsDebugEnabled) Log.Debug(" == 1 SelectTargetLeafNodeKey sourceLeafNodeKey - :" + sourceLeafNodeKey.ToString());
					if (coll != null)
					{
						if (_targetLeafKeyInfoMap != null)
							_targetLeafKeyInfoMap.Clear();
						else
							_targetLeafKeyInfoMap = new Hashtable((int)((coll.Count) * 1.3));
						if (Log.IsDebugEnabled) { Log.Debug("== 2 SelectTargetLeafNodeKey Count:" + coll.Count.ToString()); }
						foreach (DataRow line in coll)
						{
							long linkKey = Convert.ToInt64(line["LinkKey"]);
							long targetLeafKey = Convert.ToInt64(line["TargetLeafKey"]);
							// The first row for each link key wins; later duplicates are skipped.
							if (!_targetLeafKeyInfoMap.Contains(linkKey)) _targetLeafKeyInfoMap.Add(linkKey, targetLeafKey);
						}
						if (Log.IsDebugEnabled) Log.Debug("== 3 SelectTargetLeafNodeKey ");
						return coll.Count;
					}
					if (Log.IsDebugEnabled) Log.Debug("== 4 SelectTargetLeafNodeKey ");
					return 0;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("SelectTargetLeafNodeKey throw exception.", ex);
				return 0;
			}
		}


		/// <summary>
		/// Same caching and return value as SelectTargetLeafNodeKey, for every leaf of the source
		/// document.
		/// </summary>
		public long SelectTargetLeafNodeKeyBySrcDocKey(int type, long srcDocKey)
		{
			try
			{
				using (VlmLeafRelation vlmLeafRelation = DataModelCreation.CreateVcmLeafRelation())
				{
					DataRowCollection coll	= vlmLeafRelation.SelectALLTargetLeafNodeKeyBySrcDocument(Convert.ToInt64(type), srcDocKey);
					if (Log.IsDebugEnabled) Log.Debug(" == 1 SelectTargetLeafNodeKeyBySrcDocKey sourceDocKey - :" + srcDocKey.ToString());
					if (coll != null)
					{
						if (_targetLeafKeyInfoMap != null)
							_targetLeafKeyInfoMap.Clear();
						else
							_targetLeafKeyInfoMap = new Hashtable((int)((coll.Count) * 1.3));
						if (Log.IsDebugEnabled) {Log.Debug("== 2 SelectTargetLeafNodeKeyBySrcDocKey count: " + coll.Count.ToString()); }
						foreach (DataRow line in coll)
						{
							long linkKey = Convert.ToInt64(line["LinkKey"]);
							long targetLeafKey = Convert.ToInt64(line["TargetLeafKey"]);
							if (!_targetLeafKeyInfoMap.Contains(linkKey)) _targetLeafKeyInfoMap.Add(linkKey, targetLeafKey);
						}

						if (Log.IsDebugEnabled) Log.Debug("== 3 SelectTargetLeafNodeKeyBySrcDocKey ");
						return coll.Count;
					}

					if (Log.IsDebugEnabled) Log.Debug("== 4 SelectTargetLeafNodeKeyBySrcDocKey");
					return 0;
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("SelectTargetLeafNodeKeyBySrcDocKey throw exception.", ex);
				return 0;
			}
		}


		/// <summary>
		/// Returns 0 when no map is loaded or the key is absent. Pass releaseMap on the last
		/// lookup: the value is read first, then the map is cleared and dropped.
		/// </summary>
		public long GetTargetLeafNodeKeyFromMap(long linkKey, bool releaseMap)
		{
			try
			{
				long targetLeaf = 0;
				if (_targetLeafKeyInfoMap != null)
				{
					if (_targetLeafKeyInfoMap.Contains(linkKey)) targetLeaf = Convert.ToInt64(_targetLeafKeyInfoMap[linkKey]);
				}

				if (releaseMap)
				{
					if (_targetLeafKeyInfoMap != null) _targetLeafKeyInfoMap.Clear();
					_targetLeafKeyInfoMap = null;
				}

				return targetLeaf;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetTargetLeafNodeKeyFromMap throw exception.", ex);
				return 0;
			}
		}

		#endregion
		#region UserInfo APIs
		/// <summary>
		/// Has no exception handling, so store errors reach the caller. An empty password returns
		/// false and leaves the buffer untouched. Otherwise the UTF-16 bytes are copied, clipped to
		/// bufferSize, with no terminator added.
		/// </summary>
		public bool GetUserPasswordFromDB(long lUserKey, IntPtr szPassword, int bufferSize)
		{
			using (VlmUser vlmUser = DataModelCreation.CreateVcmUser())
			{
				string sPassword = vlmUser.GetVlmUserPasswords(lUserKey);
				UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
				if (sPassword.Equals(string.Empty))
					return false; //Fail To Get Password DB

				byte[] data = unicodeEncoding.GetBytes(sPassword);
				Marshal.Copy(data, 0, szPassword, Math.Min(bufferSize, data.Length));

				return true;
			}
		}
		/// <summary>
		/// Passes the five setting strings to the store as given and returns true whenever no
		/// exception is thrown.
		/// </summary>
		public bool UpdatePasswordSettingInDB(IntPtr pPasswordSet, string szMinPassword,
				string szMaxPassword, string szPWExpire, string szConsecutiveFail, string szCombineAlphaNum)
		{
			using (VlmConfig vlmconfig = DataModelCreation.CreateVcmConfig())
			{
				vlmconfig.UpdatePasswordSettingInDB(szMinPassword,
												  szMaxPassword,
												  szPWExpire,
												  szConsecutiveFail,
												  szCombineAlphaNum);
			}
			return true;
		}

		/// <summary>
		/// Store result passed back; no exception handling.
		/// </summary>
		public bool UpdateUserStatusAndPasswordInDB(long userkey, int status, string sNewPassword)
		{
			using (VlmUser vlmUser = DataModelCreation.CreateVcmUser())
			{
				return vlmUser.UpdateUserStatusAndPasswordInDb(userkey, status, sNewPassword);
			}
		}

		/// <summary>
		/// Loads the full user, changes only Status and writes the user back. Returns true unless
		/// an exception propagates.
		/// </summary>
		public bool UpdateUserStatusInDB(long userkey, int status)
		{
			IUser user = DataModelCreation.GetTrsUser().GetUser(userkey, true);
			user.Status = status;

			VlmUser vlmUser = DataModelCreation.CreateVcmUser();
			vlmUser.UpdateDb(user);

			return true;
		}

        public bool IsParentsInVlm(long userKey)
        {
            VlmUser vlmUser = DataModelCreation.CreateVcmUser();
            return vlmUser.IsParentsInVlm(userKey);
        }

        /// <summary>
        /// Always checks against the fixed WorkDomain privilege. The store's list holds, in order:
        /// success flag, the user ID as stored, privilege, user key, category, status and the last
        /// password change date. The stored user ID goes into the caller's buffer as UTF-16,
        /// clipped to bufferSize. The out values are filled from the list whatever the flag says.
        /// </summary>
        public bool ConfirmPasswordFromDB(int appType,
									string userID, string password, IntPtr userIDfromDB, int bufferSize,
									out long privilege, out long userKey, out int userCategory,
									out int status, out DateTime lastChangedPWDate)
		{
			long lPrivilege = (long)WorkDomain.eCTDXpress;

			VlmUser vlmUser = DataModelCreation.CreateVcmUser();
			ArrayList objRet = vlmUser.ConfirmPasswordFromDb(userID, password, lPrivilege);

			UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
			byte[] data = unicodeEncoding.GetBytes(Convert.ToString(objRet[1]));
			Marshal.Copy(data, 0, userIDfromDB, Math.Min(bufferSize, data.Length));


			privilege = Convert.ToInt64(objRet[2]);
			userKey = Convert.ToInt64(objRet[3]);
			userCategory = Convert.ToInt32(objRet[4]);
			status = Convert.ToInt32(objRet[5]);
			lastChangedPWDate = Convert.ToDateTime(objRet[6]);

			//objRet[0] = true : Success to confirm password
			//objRet[0] = false :  Fail to confirm password
			return Convert.ToBoolean(objRet[0]);

		}

		/// <summary>
		/// An empty name means the logged-on user. The history array is rebuilt from the audit
		/// list, and the number of entries is returned. GroupName and UserID both receive the
		/// entry's Name.
		/// </summary>
		public int GetUserHistoryInfo(string sUserName)
		{
			if (sUserName == string.Empty) sUserName = ServiceHelper.LoginService.User.Name;

			VlmAuditTrail vlmAuditTrail = DataModelCreation.CreateVcmAuditTrail();
			ArrayList arrUserHistories = vlmAuditTrail.GetISMHistoryList(sUserName);

			int HistoryCount = arrUserHistories.Count;
			m_historyInfo = new LMUserHistoryInfo[HistoryCount];
			m_historyInfo.Initialize();

			int i = 0;
			while (i < HistoryCount)
			{
				VlmAuditTrail history = (VlmAuditTrail)arrUserHistories[i];
				m_historyInfo[i].ActionCode = history.ActionCode;

				m_historyInfo[i].Description = history.Description;
				m_historyInfo[i].UserKey = history.UserKey;
				m_historyInfo[i].GroupName = history.Name;
				m_historyInfo[i].UserID = history.Name;        // userName for VLM
				m_historyInfo[i].ActionDateTime = Convert.ToString(history.ActionDate);
				i = i + 1;
			}

			return i;
		}

		/// <summary>
		/// historyID must be below the count returned by GetUserHistoryInfo; an index out of range
		/// throws before the try. The struct is copied into caller memory with fDeleteOld false, so
		/// nothing already in that memory is freed.
		/// </summary>
		public bool GetUserHistory(int historyID, IntPtr lmUserHistory)
		{
			if (m_historyInfo[historyID].Equals(null)) return false;

			try
			{
				Marshal.StructureToPtr(m_historyInfo[historyID], lmUserHistory, false);
				return true;
			}
			catch (Exception ex)
			{
                if (Log.IsErrorEnabled) Log.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// The array is sized for every group and user, then filled with groups first and
		/// non-deleted users after. The returned count can therefore be below the array length, and
		/// skipped users leave default slots at the end. Example: 2 groups and 3 users, one
		/// deleted, give an array of 5 with slots 0 to 3 filled, and 4 is returned.
		/// </summary>
		public int GetAllUserGroupInfoFromDB()
		{
			VlmUser vlmUser = DataModelCreation.CreateVcmUser();
			VlmGroup vlmGroup = DataModelCreation.CreateVcmGroup();

			int useCount = vlmUser.GetVlmUserCount();
			int groupCount = vlmGroup.GetVcmGroupCount();
			m_userInfo = new LMUserGroupInfo[useCount + groupCount];
			m_userInfo.Initialize();

			ArrayList arrUsers = vlmUser.GetVlmUser();
			ArrayList arrGroups = vlmGroup.GetVcmGroup();

			int i = 0;
			int j = 0;
			while(i < groupCount)
			{
				UserGroup objGroup = (UserGroup)arrGroups[i];

				long nKeyTmp = 0;
				long nPrivilege = 0;
				vlmUser.GetProductKeyAndPrivilege(objGroup.ID, out nKeyTmp, out nPrivilege);

				// Privilege keeps the store's key only for the fixed WorkDomain product; any other
				// product gets AdminPrivileges.None.
				if (nPrivilege != (long)WorkDomain.eCTDXpress) 
					nKeyTmp = Convert.ToInt64(AdminPrivileges.None);

				m_userInfo[j].ProductID = Convert.ToInt32(nPrivilege);
				m_userInfo[j].Privilege = nKeyTmp;

				m_userInfo[j].Description = objGroup.Description;
				m_userInfo[j].IsSystem = Convert.ToInt32(objGroup.IsSystem);
				m_userInfo[j].Status = objGroup.Status;
				m_userInfo[j].UserName = objGroup.Name;
				m_userInfo[j].UserKey = objGroup.ID;
				m_userInfo[j].IsDeleted = 0;
				m_userInfo[j].Type = (int)UserCategory.UserGroup;

				i = i + 1;
				j = j + 1;
			}

			i = 0;
			while(i < useCount)
			{
				TrsUser ObjTrsUser = (TrsUser)arrUsers[i];
				if (ObjTrsUser.DataModel.IsDeleted == 1) { i++; continue;}

				long nKeyTmp = 0;
				long nPrivilege = 0;
				vlmUser.GetProductKeyAndPrivilege(ObjTrsUser.ID, out nKeyTmp, out nPrivilege);

				if (nPrivilege != (long)WorkDomain.eCTDXpress) nKeyTmp = Convert.ToInt64(AdminPrivileges.None);

				m_userInfo[j].ProductID = Convert.ToInt32(nPrivilege);
				m_userInfo[j].Privilege = nKeyTmp;
				m_userInfo[j].IsDeleted = ObjTrsUser.DataModel.IsDeleted.Value;
				m_userInfo[j].IsSystem = Convert.ToInt32(ObjTrsUser.IsSystem);
				m_userInfo[j].UserKey = ObjTrsUser.ID;
				m_userInfo[j].Type = (int)UserCategory.User;
				m_userInfo[j].UserName = ObjTrsUser.Name;
				m_userInfo[j].Description = ObjTrsUser.Description;

				// Takes the first stored password, or an empty string when there is none.
				if (ObjTrsUser.Passwords.Count == 0)
					m_userInfo[j].Password = string.Empty;
				else
					m_userInfo[j].Password = ObjTrsUser.Passwords[0].ToString();

				m_userInfo[j].Status = ObjTrsUser.Status;
				m_userInfo[j].Firstname	= ObjTrsUser.DataModel.FirstName;
				m_userInfo[j].MiddleInitial = ObjTrsUser.DataModel.MiddleInitial;
				m_userInfo[j].Lastname = ObjTrsUser.DataModel.LastName;
				m_userInfo[j].Email	= ObjTrsUser.DataModel.Email;
				// For users, the privilege from the ACL entry for the fixed WorkDomain replaces
				// the value set above.
				m_userInfo[j].Privilege = vlmUser.GetPrivilegeFromAclEntry(ObjTrsUser.ID, (long)WorkDomain.eCTDXpress);
				m_userInfo[j].UserCategory =Convert.ToInt32((double)ObjTrsUser.UserType);

				i = i + 1;
				j = j + 1;
			}

			return j;
		}

		/// <summary>
		/// Returns the array length, which includes the empty trailing slots of skipped users, not
		/// the filled count from GetAllUserGroupInfoFromDB. Before that method has run, the array
		/// is null and this throws.
		/// </summary>
		public int GetCountUserGroupInfoFromDB()
		{

			int nCount = m_userInfo.Length;

			return nCount;
		}

		/// <summary>
		/// userID is checked against the array length, then that slot is copied into caller memory
		/// with fDeleteOld false.
		/// </summary>
		public bool GetUserGroupInfo(int userID, IntPtr lmUserGroupInfo)
		{
			if (GetCountUserGroupInfoFromDB() <= userID) return false;

			if (m_userInfo[userID].Equals(null))
				GetAllUserGroupInfoFromDB();

			if (m_userInfo[userID].Equals(null)) return false;

			try
			{
				Marshal.StructureToPtr(m_userInfo[userID], lmUserGroupInfo, false);
				return true;
			}
			catch (Exception ex)
			{
                if (Log.IsErrorEnabled) Log.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Reads an LMUserGroupInfo from caller memory and asks the store whether a user or group
		/// of that type and name exists; any non-zero answer means true.
		/// </summary>
		public bool IsExistUserGroupInfo(IntPtr info)
		{
			if (info.Equals(null)) return false;

			IntPtr p = new IntPtr();
			p = info;
			LMUserGroupInfo lmUserGroupInfo =
				(LMUserGroupInfo)Marshal.PtrToStructure(p, typeof(LMUserGroupInfo));
			
			VlmUser vlmUser = DataModelCreation.CreateVcmUser();

			long lResult = vlmUser.IsExistUserGroupInfo(lmUserGroupInfo.Type,
							lmUserGroupInfo.UserName);

			return (lResult != 0) ? true : false;
		}

		/// <summary>
		/// The struct from caller memory becomes a group entity; its Privilege goes to the store as
		/// a separate argument.
		/// </summary>
		public bool InsertNewUserGroupInfo(IntPtr info)
		{
			IntPtr p = new IntPtr();
			p = info;
			LMUserGroupInfo lmUserInfo =
				(LMUserGroupInfo)Marshal.PtrToStructure(p, typeof(LMUserGroupInfo));

			VlmUser vlmUser = DataModelCreation.CreateVcmUser();
			VelvovoUsergroup velvovoUsergroup = DataModelCreation.ExtractToVelvovoUsergroup(lmUserInfo);

			return vlmUser.InsertUserGroupInfo(velvovoUsergroup, lmUserInfo.Privilege);
		}

		/// <summary>
		/// The struct from caller memory becomes a group entity. The privilege description,
		/// privilege, product ID and work user key go to the store separately.
		/// </summary>
		public bool UpdateUserGroupInfoFromDB(IntPtr plmUserInfo, string privilegeDescription)
		{
			IntPtr p = new IntPtr();
			p = plmUserInfo;
			LMUserGroupInfo lmUserGroupInfo =
				(LMUserGroupInfo)Marshal.PtrToStructure(p, typeof(LMUserGroupInfo));

			VlmUser vlmUser = DataModelCreation.CreateVcmUser();
			VelvovoUsergroup velvovoUsergroup = DataModelCreation.ExtractToVelvovoUsergroup(lmUserGroupInfo);

			return vlmUser.UpdateUserGroupInfo(velvovoUsergroup,
										privilegeDescription,
										lmUserGroupInfo.Privilege,
										lmUserGroupInfo.ProductID,
										lmUserGroupInfo.WorkUserKey);
		}


		/// <summary>
		/// The name is copied before the empty check, so an empty name copies nothing and returns
		/// false.
		/// </summary>
		public bool GetUserNameFromGroupInfo(long UserKey, IntPtr UserName, int bufferSize)
		{
			VlmUser vlmUser = DataModelCreation.CreateVcmUser();
			string sUserName = vlmUser.GetUserName(UserKey);

			UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
			byte[] data = unicodeEncoding.GetBytes(sUserName);
			Marshal.Copy(data, 0, UserName, Math.Min(bufferSize, data.Length));

			if (sUserName.Equals(string.Empty)) 
				return false;
			else return true;
		}
		#endregion
		#region Config
		/// <summary>
		/// The store answers {flag, value}. The value is copied as UTF-16, clipped to bufferSize,
		/// and the flag is returned. No exception handling.
		/// </summary>
		public bool GetConfigValueFromDB(string ConfigName, string ValueName, IntPtr szStringValue, int bufferSize)
		{
			VlmConfig vlmConfig = DataModelCreation.CreateVcmConfig();
			object[] objRet = vlmConfig.GetConfigValueFromDB(ConfigName, ValueName);

			UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
			byte[] data = unicodeEncoding.GetBytes(Convert.ToString(objRet[1]));
			Marshal.Copy(data, 0, szStringValue, Math.Min(bufferSize, data.Length));

			return Convert.ToBoolean(objRet[0]); // true : Success , false : fail
		}

		/// <summary>
		/// Returns the store's raw {flag, value} pair, or null on exception.
		/// </summary>
		public object[] GetConfigValueObjectsFromDB(string ConfigName, string ValueName)
		{
			object[] objRet = null;
			try
			{
				 VlmConfig vlmConfig = DataModelCreation.CreateVcmConfig();
				 objRet = vlmConfig.GetConfigValueFromDB(ConfigName, ValueName);
			}
			catch (Exception ex)
			{
				Log.Error("GetConfigValueObjectsFromDB throw expcetion", ex);
				return null;
			}
			return objRet;
		}

		#endregion

		#region ObjecTree

		/// <summary>
		/// Asks the store whether the group contains an admin user.
		/// </summary>
		public bool IsAdminUserIncluded(long nGroupKey)
		{
			VlmUser vlmUser = DataModelCreation.CreateVcmUser();
			return vlmUser.IsAdminUserIncluded(nGroupKey);
		}

		/// <summary>
		/// An empty name means the logged-on user. The user lookup only confirms a key of at least
		/// 1 exists. Then the tree item read from caller memory is inserted with its parent and
		/// child names.
		/// </summary>
		public bool InsertObjectTreeToDB(string sUserName, IntPtr pObjectInfo)
		{
			try
			{
				if(sUserName == string.Empty)
				{
					sUserName = ServiceHelper.LoginService.User.Name;
				}

				LMObjectTree vlmObjectTree = (LMObjectTree)Marshal.PtrToStructure(pObjectInfo, typeof(LMObjectTree));
				IUser user = DataModelCreation.GetTrsUser().GetUser(sUserName, false);
				long userKey = user.ID;
				if (userKey < 1)
				{
					return false;
				}

				string parentName = vlmObjectTree.ParentName;
				string childName = vlmObjectTree.ChildName;
				VelvovoObjecttree velvovoObjecttree = DataModelCreation.ExtractToVelvovoObjecttree(vlmObjectTree);
				VlmObjectTree vlmObjectTree1 = DataModelCreation.CreateVcmObjectTree();

				return vlmObjectTree1.InsertObjectTreeToDB(velvovoObjecttree, parentName, childName);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("InsertObjectTreeToDB throw exception.", ex);
				return false;
			}
		}

		/// <summary>
		/// An empty ID means the logged-on user's name, which is passed to the store along with the
		/// tree item read from caller memory.
		/// </summary>
		public bool RemoveObjectItemFromDB(string sCurUserID, IntPtr pObjectInfo)
		{
			try
			{
				if (sCurUserID == string.Empty)
				{
					sCurUserID = ServiceHelper.LoginService.User.Name;
				}

				LMObjectTree info = (LMObjectTree)Marshal.PtrToStructure(pObjectInfo, typeof(LMObjectTree));

				string parentName	= info.ParentName;
				string childName	= info.ChildName;
				VelvovoObjecttree velvovoObjecttree = DataModelCreation.ExtractToVelvovoObjecttree(info);
				VlmObjectTree vlmObjectTree	= DataModelCreation.CreateVcmObjectTree();

				return vlmObjectTree.RemoveObjectItem(sCurUserID, velvovoObjecttree, parentName, childName);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("RemoveOneUserGroupFromDB throw exception: ", ex);
				return false;
			}
		}

		/// <summary>
		/// Returns 0 without touching the array when nothing is found. Entries whose child user is
		/// missing or deleted are skipped, and the next kept entry takes their slot, so the
		/// returned count is the number of filled slots. ChildName comes from the user record, not
		/// the tree row.
		/// </summary>
		public int GetAllObjectInfoFromDB(long lParentKey, long lChildKey)
		{
			VlmObjectTree vlmObjectTree = DataModelCreation.CreateVcmObjectTree();
			VlmUser vlmUser = DataModelCreation.CreateVcmUser();

			ArrayList arrObjects = vlmObjectTree.GetAllObjectInfoFromDB(lParentKey, lChildKey);
			int nArrSize = arrObjects.Count;
			if (nArrSize <= 0) return 0;

			m_ObjTreeInfo = new LMObjectTree[nArrSize];
			m_ObjTreeInfo.Initialize();

			int i = 0;
			int nIndex = 0;
			while (i < nArrSize)
			{
				VlmObjectTree vlmTmpObjectTree = (VlmObjectTree)arrObjects[i];
				IUser user = vlmUser.GetVlmUser(vlmTmpObjectTree.ChildKey);
				if (user != null)
				{
					if (user.DataModel.IsDeleted == 1) { i++; continue; }

					m_ObjTreeInfo[nIndex].ChildName = user.Name;
					m_ObjTreeInfo[nIndex].ObjectKey = vlmTmpObjectTree.ID;
					m_ObjTreeInfo[nIndex].ParentKey = vlmTmpObjectTree.ParentKey;
					m_ObjTreeInfo[nIndex].ParentType = Convert.ToInt32(vlmTmpObjectTree.ParentType);
					m_ObjTreeInfo[nIndex].ChildKey = vlmTmpObjectTree.ChildKey;
					m_ObjTreeInfo[nIndex].ChildType = Convert.ToInt32(vlmTmpObjectTree.ChildType);
					m_ObjTreeInfo[nIndex].Info = vlmTmpObjectTree.Info;
					m_ObjTreeInfo[nIndex].ObjectStatus = vlmTmpObjectTree.ObjectStatus;
				}
				else
				{
					i++;
					continue;
				}

				i = i + 1;
				nIndex = nIndex + 1;
			}

			return nIndex;
		}

		/// <summary>
		/// objID is checked against the array length, then that slot is copied into caller memory.
		/// </summary>
		public bool GetObjectInfo(int objID, IntPtr plmObjectTree)
		{
			if (objID >= m_ObjTreeInfo.Length ) return false;
			if (m_ObjTreeInfo[objID].Equals(null)) return false;

			try
			{
				Marshal.StructureToPtr(m_ObjTreeInfo[objID], plmObjectTree, false);
				return true;
			}
			catch (Exception ex)
			{
                if (Log.IsErrorEnabled) Log.Error(ex);
				return false;
			}
		}
		#endregion
		#region UserGroup
		/// <summary>
		/// Looks up the group privilege for the fixed WorkDomain value.
		/// </summary>
		public long GetGroupPrivilegeFromDB(long nUserKey, int nType)
		{
			long lPrivilege = (long)WorkDomain.eCTDXpress;
			VlmGroup vlmGroup = DataModelCreation.CreateVcmGroup();
			return vlmGroup.GetGroupPrivilegeFromDb(nUserKey, nType, lPrivilege);
		}

		/// <summary>
		/// Privilege from the user's ACL entry for the fixed WorkDomain value.
		/// </summary>
		public long GetPrivilegeFromDB(long nUserKey)
		{
			VlmUser vlmUser = DataModelCreation.CreateVcmUser();
			long _WorkDomain = (long)WorkDomain.eCTDXpress;

			return vlmUser.GetPrivilegeFromAclEntry(nUserKey, _WorkDomain);
		}

		/// <summary>
		/// The struct from caller memory becomes a group entity. An empty name means the logged-on
		/// user, whose name the store receives.
		/// </summary>
		public bool RemoveOneUserGroupFromDB(string sCurUserName, IntPtr pUserInfo)
		{
			try
			{
				LMUserGroupInfo UserInfo =
					(LMUserGroupInfo)Marshal.PtrToStructure(pUserInfo, typeof(LMUserGroupInfo));

				VelvovoUsergroup velvovoUsergroup = DataModelCreation.ExtractToVelvovoUsergroup(UserInfo);
			
				if (sCurUserName == string.Empty)
				{
					sCurUserName = ServiceHelper.LoginService.User.Name;
				}

				VlmUser vlmUser = DataModelCreation.CreateVcmUser();
				bool bResult = vlmUser.RemoveOneUserGroup(sCurUserName, velvovoUsergroup);

				return bResult;
			}
			catch (Exception ex)
			{
				if (Log.IsDebugEnabled) Log.Error("RemoveOneUserGroupFromDB throw exception: ", ex);
				return false;
			}
		}
		#endregion
		#region License Manager
		/// <summary>
		/// Maps the product name to a product key through fixed literal names. Any other name, a
		/// negative key or an exception gives -1. The result is the size of the license service's
		/// active-user list for that product.
		/// </summary>
		public int GetActiveUserCount(string productName)
		{
			try
			{
				VlmProducts vlmProducts = DataModelCreation.CreateVcmProducts();
				IProducts iProducts = DataModelCreation.CreateProducts();

				long productKey;
				if (productName.CompareTo("ECTDXPRESS") == 0)
				{
					productKey = vlmProducts.GetProductKey("eCTDXPress", "");
				}
				else if (productName.CompareTo("ECTDXPRESS") == 0)
				{
					productKey = vlmProducts.GetProductKey("VELVOVOPublisher", "");
				}
				else if (productName.CompareTo("VLM") == 0)
				{
					productKey = vlmProducts.GetProductKey("VLM", "");
				}
 				else
				{
					return -1;
				}

				if (productKey < 0)
				{
					return -1;
				}

				ICSCLicense iGarvanexLicense = DataModelCreation.CreateGarvanexLicenseService();
				System.Collections.Generic.IDictionary<long, string> ilist = iGarvanexLicense.GetActiveUserList(productKey);
				return ilist.Count;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetActiveUserCount throw exception: ", ex);
				return -1;
			}

		}
		#endregion
		#region UserMapping
		/// <summary>
		/// Looks the user up by name and returns its ID. There is no exception handling.
		/// </summary>
		public long GetUserKey(int appType, string userName)
		{
			VlmUser vlmUser = DataModelCreation.CreateVcmUser();
			IUser iUser = vlmUser.GetVlmUser(userName);

			return iUser.ID;
		}

		/// <summary>
		/// Converts the mapping to its database object and inserts it, passing the logged-on user
		/// to the store.
		/// </summary>
		public bool InsertUserMappingInfoIntoDB(LMUserMapping userMappingInfo)
		{
			VlmUserMapping vlmUserMapping = DataModelCreation.CreateVcmUserMapping();
			VelvovoUsermapping velvovoUsermapping = DataModelCreation.LMUserMapping2DBObject(userMappingInfo);

			IUser user = ServiceHelper.LoginService.User;

			return vlmUserMapping.InsertUserMappingInfoIntoDB(velvovoUsermapping, user);
		}

		/// <summary>
		/// Reads the mapping struct from caller memory, converts it and updates it, passing the
		/// logged-on user to the store.
		/// </summary>
		public bool UpdateUserMappingInfoIntoDB(IntPtr pUserMappingInfo)
		{
			LMUserMapping UserMappingInfo =
				(LMUserMapping)Marshal.PtrToStructure(pUserMappingInfo, typeof(LMUserMapping));

			VlmUserMapping vlmUserMapping = DataModelCreation.CreateVcmUserMapping();
			VelvovoUsermapping velvovoUserMapping = DataModelCreation.LMUserMapping2DBObject(UserMappingInfo);

			IUser user = ServiceHelper.LoginService.User;

			return vlmUserMapping.UpdateUserMappingInfoIntoDB(velvovoUserMapping, user);
		}

		public bool DeleteUserMappingInfoIntoDB(long lUserMappingKey, long luserKey)
		{
			VlmUserMapping vlmUserMapping = DataModelCreation.CreateVcmUserMapping();

			return vlmUserMapping.DeleteUserMappingInfoIntoDB(lUserMappingKey,luserKey);
		}

		/// <summary>
		/// Rebuilds the mapping array for the user and decrypts each stored password with DesEncode
		/// keyed on the mapped user's name. A mapping whose decryption throws is cleared and its
		/// slot reused by the next one, so the count covers only filled slots. Example: three
		/// mappings with the second failing leave slots 0 and 1 filled, and 2 is returned.
		/// </summary>
		public int GetUserMappingInfoIntoDB(long lUserKey)
		{
			VlmUserMapping vlmUserMapping = DataModelCreation.CreateVcmUserMapping();
			VlmUser vlmUser = DataModelCreation.CreateVcmUser();

			ArrayList arrUserMappingInfo = vlmUserMapping.GetUserMappingInfoIntoDB(lUserKey);

			int nArrSize = arrUserMappingInfo.Count;
			m_UserMappingInfo = new LMUserMapping[nArrSize];
			m_UserMappingInfo.Initialize();

			int i = 0;
			int nIndex = 0;
			while (i < nArrSize)
			{
				VlmUserMapping vlmUserMappingInfo = (VlmUserMapping)arrUserMappingInfo[i];

				m_UserMappingInfo[nIndex].UserMappingKey = vlmUserMappingInfo.ID;
				m_UserMappingInfo[nIndex].UserKey = vlmUserMappingInfo.UserKey;
				m_UserMappingInfo[nIndex].DMS = vlmUserMappingInfo.Dms;

				IUser user = vlmUser.GetVlmUser(m_UserMappingInfo[nIndex].UserKey);
				try
				{
					m_UserMappingInfo[nIndex].Password = new DesEncode(vlmUserMappingInfo.EncryptedPassword,
																   true, user.Name).DecryptValue;
				}
				catch
				{
					m_UserMappingInfo[nIndex].UserMappingKey = 0;
					m_UserMappingInfo[nIndex].UserKey = 0;
					m_UserMappingInfo[nIndex].DMS = null;
					m_UserMappingInfo[nIndex].Password = null;
					i++;
					continue;
				}

				m_UserMappingInfo[nIndex].Volume = vlmUserMappingInfo.Volume;
				m_UserMappingInfo[nIndex].MappedUserName = vlmUserMappingInfo.MappedUserName;

				i++;
				nIndex++;
			}
			return nIndex;
		}

		/// <summary>
		/// userMapID must be below the count returned by GetUserMappingInfoIntoDB.
		/// </summary>
		public bool GetUserMappingInfo(int userMapID, IntPtr plmUserMapping)
		{
			if (m_UserMappingInfo[userMapID].Equals(null)) return false;

			try
			{
				Marshal.StructureToPtr(m_UserMappingInfo[userMapID], plmUserMapping, false);
				return true;
			}
			catch (Exception ex)
			{
                if (Log.IsErrorEnabled) Log.Error(ex);
				return false;
			}
		}
		#endregion

		#region Dms Connect
		/// <summary>
		/// The store answers {flag, dms, volume, file ID, initial ID, version label, content type}.
		/// Each string goes into its own buffer as UTF-16, all clipped to the same bufferSize, and
		/// the flag is returned.
		/// </summary>
		public bool GetDestDocDmsInfoFromDB(long lDestDocKey, IntPtr szDms, IntPtr szVolume, IntPtr szFileID, IntPtr szInitialID, IntPtr szVersionLabel, IntPtr szContent, int bufferSize)
		{
			VlmFile vlmFile = DataModelCreation.CreateVcmFile();
			object[] info	= vlmFile.GetDestDocDmsInfoFromDB(lDestDocKey);

			UnicodeEncoding unicodeEncoding	= new UnicodeEncoding(); 
			byte[] data	= unicodeEncoding.GetBytes(Convert.ToString(info[1]));

			Marshal.Copy(data, 0, szDms, Math.Min(bufferSize, data.Length));

			data	= unicodeEncoding.GetBytes(Convert.ToString(info[2]));
			Marshal.Copy(data, 0, szVolume, Math.Min(bufferSize, data.Length));

			data	= unicodeEncoding.GetBytes(Convert.ToString(info[3]));
			Marshal.Copy(data, 0, szFileID, Math.Min(bufferSize, data.Length));

			data	= unicodeEncoding.GetBytes(Convert.ToString(info[4]));
			Marshal.Copy(data, 0, szInitialID, Math.Min(bufferSize, data.Length));

			data	= unicodeEncoding.GetBytes(Convert.ToString(info[5]));
			Marshal.Copy(data, 0, szVersionLabel, Math.Min(bufferSize, data.Length));

			data	= unicodeEncoding.GetBytes(Convert.ToString(info[6]));
			Marshal.Copy(data, 0, szContent, Math.Min(bufferSize, data.Length));

			return Convert.ToBoolean(info[0]);
		}

		/// <summary>
		/// Logs on to the given DMS volume and returns an object item for the logged on volume.
		/// </summary>
		/// <param name="userName">[in]User name</param>
		/// <param name="passWord">[in]User password </param>
		/// <param name="dmsName">[in]Particular DMS name</param>
		/// <param name="volumeName">[in]Volume name to be Login</param>
		/// <returns></returns>
		public string LogInDms(string userName, string passWord, string dmsName, string volumeName)
		{
			// Returns a GUID object item for a logged-on volume, or an empty string when the login
			// throws.
			string objectItem = null;
			IDictionaryEnumerator idEnum = _objectTable.GetEnumerator();

			using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
			{
				DmsVolume dmsVolume = null;
				// Takes the first table entry that holds any DmsVolume, whatever its DMS or volume
				// name. Its key becomes the candidate result.
				while (idEnum.MoveNext())
				{
					object[] key2Value = idEnum.Value as object[];
					if (key2Value[1] is DmsVolume)
					{
						dmsVolume = key2Value[1] as DmsVolume;
						objectItem = Convert.ToString(idEnum.Key);
						break;
					}
				}

				if (dmsVolume == null)
				{
					string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);
					dmsVolume = repository.GetVolume(driverServiceEndpoint, volumeName);
					ServiceHelper.DmsManager.LoginProcedure(dmsVolume);
				}

				// If logged on as the same user, the entry is reused or a new one is added. If
				// logged on as someone else, the volume is logged out and its entry dropped, so
				// the block below can log in as userName.
				if (dmsVolume.IsLoggedOn)
				{
					if (dmsVolume.LogOnName == userName)
					{
						if (objectItem == null)
						{
							objectItem = Guid.NewGuid().ToString();
							_objectTable.Add(objectItem, new object[] { null, dmsVolume });
						}
					}
					else
					{
						repository.VolumeLogout(dmsVolume);
						if (objectItem != null)
						{
							_objectTable.Remove(objectItem);
						}
					}
				}

				if (!dmsVolume.IsLoggedOn)
				{
					try
					{
						DmsCredential dmsCredential = new DmsCredential();
						dmsCredential.UserName = userName;
						dmsCredential.DmsMappings = new List<DmsMapping>();
						DmsMapping dmsMapping = new DmsMapping();
						dmsMapping.MappedUserName = userName;
						// The password is encrypted with DesEncode, keyed on the user name, before
						// the credential goes to the repository.
						dmsMapping.EncryptedPassword = new DesEncode(passWord, false, userName).EncryptValue;
						dmsMapping.Volume = volumeName;
						dmsCredential.DmsMappings.Add(dmsMapping);
						repository.VolumeTryLogin(dmsCredential, dmsVolume);
						objectItem = Guid.NewGuid().ToString();
						_objectTable.Add(objectItem, new object[] { null, dmsVolume });
					}
					catch (Exception)
					{
						// Any login failure gives an empty object item.
						objectItem = string.Empty;
					}
				}
			}

			return objectItem;
		}

		/// <summary>
		/// Works only for object items that hold a DmsFile; anything else, or an exception, gives
		/// false.
		/// </summary>
		public bool UndoCheckOut(string objectItem)
		{
			using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
			{
				try
				{
					if (_objectTable.Contains(objectItem))
					{
						object[] key2Value = _objectTable[objectItem] as object[];
						if (key2Value[1] is DmsFile)
						{
							repository.FileUndoCheckOut(key2Value[1] as DmsFile);
							return true;
						}
					}
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled) Log.Error(ex);
				}
			}

			return false;
		}

		/// <summary>
		/// Returns an empty string for an empty DMS name, a content type the file lacks, or an
		/// exception. Returns "!" when the login procedure fails. Otherwise it returns a new object
		/// item. A file entry keeps the requested content type for later RetrieveContent and
		/// CheckInEx calls; other objects keep null.
		/// </summary>
		public string GetObjectItem(string dmsName, string volumeName, string objectID, string contentType)
		{
			if (dmsName == string.Empty)
			{
				return string.Empty;
			}

			string objectItem = string.Empty;
			try
			{
				string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);
				DmsVolume dmsVolume = ServiceHelper.DmsManager.GetVolume(driverServiceEndpoint, volumeName);
				if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume))
				{
					using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
					{
						DmsObject dmsObject = repository.VolumeGetDmsObjectFromID(dmsVolume, objectID);
						objectItem = Guid.NewGuid().ToString();
						if (dmsObject is DmsFile)
						{
							DmsFile dmsFile = dmsObject as DmsFile;
							if (ContainContentType(dmsFile.ContentTypes, contentType))
							{
								_objectTable.Add(objectItem, new object[]{ contentType, dmsFile });
							}
							else
							{
								objectItem = string.Empty;
							}
						}
						else
						{
							_objectTable.Add(objectItem, new object[] { null, dmsObject });
						}
					}
				}
				else
				{
					objectItem = "!";
				}
			}
			catch (Exception ex)
			{
                if (Log.IsErrorEnabled) Log.Error(ex);
			}

			return objectItem;
		}

		/// <summary>
		/// Matches when any entry equals contentType or contains it as a case-sensitive substring:
		/// for ["TYPE_PDF"], "PDF" matches. Null inputs or an empty list give false.
		/// </summary>
		public bool ContainContentType(IList<string> contentTypes, string contentType)
		{
			if (contentTypes == null || contentType == null || contentTypes.Count == 0) return false;

			for (int i = 0; i < contentTypes.Count; i++)
			{
				if (contentTypes[i] == contentType || contentTypes[i].IndexOf(contentType) >= 0) return true;
			}

			return false;
		}

		/// <summary>
		/// Same results as GetObjectItem, but the file is found by initial ID and version label.
		/// For the "File System" driver, the initial ID is used as the object ID through
		/// GetObjectItem.
		/// </summary>
		public string GetObjectItemFromLabel(string dmsName, string volumeName, string initialID, string versionLabel, string contentType)
		{
			if (dmsName == string.Empty)
			{
				return string.Empty;
			}
			string objectItem = string.Empty;
			try
			{
				string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);
				DmsVolume dmsVolume = ServiceHelper.DmsManager.GetVolume(driverServiceEndpoint, volumeName);
				if (dmsName.Equals("File System"))
				{
					return GetObjectItem(dmsName, volumeName, initialID, contentType);
				}
				else if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume))
				{
					using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
					{
						DmsObject dmsObject = repository.VolumeGetDmsObjectFromLabel(dmsVolume, initialID, versionLabel);
						objectItem = Guid.NewGuid().ToString();
						if (dmsObject is DmsFile)
						{
							DmsFile dmsFile = dmsObject as DmsFile;
							if (ContainContentType(dmsFile.ContentTypes, contentType))
							{
								_objectTable.Add(objectItem, new object[] { contentType, dmsFile });
							}
							else
							{
								objectItem = string.Empty;
							}
						}
						else
						{
							_objectTable.Add(objectItem, new object[] { null, dmsObject });
						}
					}
				}
				else
				{
					objectItem = "!";
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetObjectItemFromLabel throw exception: ", ex);
			}

			return objectItem;
		}

		/// <summary>
		/// Returns null when the login fails, the object is not a file, the file lacks the content
		/// type, or an error occurs.
		/// </summary>
		public DmsFile GetDmsFileByDmsInfo(string dmsName, string volumeName, string objectID, string contentType)
		{
			DmsFile dmsFile = null;
			try
			{
				string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);
				DmsVolume dmsVolume = ServiceHelper.DmsManager.GetVolume(driverServiceEndpoint, volumeName);
				if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume))
				{
					using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
					{
						DmsObject dmsObject = repository.VolumeGetDmsObjectFromID(dmsVolume, objectID);
						if (dmsObject is DmsFile)
						{
							if (ContainContentType((dmsObject as DmsFile).ContentTypes, contentType))
							{
								dmsFile = dmsObject as DmsFile;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error(ex);
			}

			return dmsFile;
		}

		/// <summary>
		/// For "File System", the file is found by ID through GetDmsFileByDmsInfo, using initialID
		/// as the ID. Otherwise it is found after login by initial ID and version label. Returns
		/// the content stream, which the caller must close, or null.
		/// </summary>
		public Stream GetDsmFileToLocalFromDmsInfo(string dmsName, string volumeName, string initialID, string versionLabel, string contentType)
		{
			Stream stream = null;
			try
			{
				DmsFile dmsFile = null;
				bool bLoginOk = false;

				IDmsManager iDmsManager = ServiceHelper.DmsManager;
				string driverServiceEndpoint = iDmsManager.GetDriverServiceEndpoint(dmsName);
				DmsVolume dmsVolume = iDmsManager.GetVolume(driverServiceEndpoint, volumeName);
				if (dmsName.Equals("File System"))
				{
					dmsFile = GetDmsFileByDmsInfo(dmsName, volumeName, initialID, contentType);
				}
				else
				{
					bLoginOk = iDmsManager.LoginProcedure(dmsVolume);
				}

				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					if (bLoginOk)
					{
						DmsObject dmsObject = repository.VolumeGetDmsObjectFromLabel(dmsVolume, initialID, versionLabel);
						if (dmsObject is DmsFile)
						{
							if (ContainContentType((dmsObject as DmsFile).ContentTypes, contentType))
							{
								dmsFile = dmsObject as DmsFile;
							}
						}
					}

					if (dmsFile != null)
					{
						StreamMessageResponse streamResponse = repository.FileGetStreamWithContentType(dmsFile, contentType, null);
						if (streamResponse.Success)
						{
							stream = streamResponse.Stream;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The stream is assigned only at the last step, so this close covers a stream
				// obtained before a later exception.
				if (stream != null)
				{
					stream.Close();
				}
				
				if (Log.IsErrorEnabled) Log.Error("GetDsmFileToLocalFromDmsInfo throw exception: ", ex);
			}

			return stream;
		}

		/// <summary>
		/// Returns an empty string when the login fails, no file has that path and content type, or
		/// an error occurs.
		/// </summary>
		public string GetInitialIDFromPath(string dmsName, string volumeName, string fullPath, string contentType)
		{
			try
			{
				IDmsManager iDmsManager = ServiceHelper.DmsManager;
				string driverServiceEndpoint = iDmsManager.GetDriverServiceEndpoint(dmsName);
				DmsVolume dmsVolume = iDmsManager.GetVolume(driverServiceEndpoint, volumeName);
				if (iDmsManager.LoginProcedure(dmsVolume))
				{
					using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
					{
						DmsFile dmsFile = repository.VolumeGetDmsFileFromPath(dmsVolume, fullPath, contentType);
						if (dmsFile != null)
						{
							return dmsFile.InitialID;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetInitialIDFromPath throw exception: ", ex);
			}

			return string.Empty;
		}

		/// <summary>
		/// Delegates to IsCurrentOrLatestVersion to ask whether this is the latest version.
		/// </summary>
		public bool IsLatestVersion(string dmsName, string volumeName, string objectID, string contentType)
		{
			return IsCurrentOrLatestVersion(dmsName, volumeName, objectID, contentType, false);
		}

		/// <summary>
		/// Delegates to IsCurrentOrLatestVersion to ask whether this is the current version.
		/// </summary>
		public bool IsCurrentVersion(string dmsName, string volumeName, string objectID, string contentType)
		{
			return IsCurrentOrLatestVersion(dmsName, volumeName, objectID, contentType, true);
		}

		/// <summary>
		/// Returns false for a non-file, a file lacking the content type, a failed login or an
		/// error. Otherwise it returns IsCurrent or IsLatest, as current selects.
		/// </summary>
		public bool IsCurrentOrLatestVersion(string dmsName, string volumeName, string objectID, string contentType, bool current)
		{
			try
			{
				string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);
				string resultObjectItem = null;
				if (dmsName.Equals("File System"))
				{
					resultObjectItem = volumeName + objectID;
				}

				DmsVolume dmsVolume = ServiceHelper.DmsManager.GetVolume(driverServiceEndpoint, volumeName);
				if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume))
				{
					using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
					{
						DmsObject dmsObject = repository.VolumeGetDmsObjectFromID(dmsVolume, objectID);
						if (dmsObject is DmsFile)
						{
							DmsFile dmsFile = dmsObject as DmsFile;
							if (ContainContentType(dmsFile.ContentTypes, contentType))
							{
								if (current)
								{
									return dmsFile.IsCurrent;
								}
								return dmsFile.IsLatest;
							}
							else return false;
						}
						else return false;
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("IsCurrentOrLatestVersion throw exception: ", ex);
			}

			return false;
		}

		/// <summary>
		/// Appends every file or compound with a PDF extension below srcFolder, recursing into all
		/// subfolders. Unlike DmsFolder_LoadDocumentList, it does not clear the list first. An
		/// error inside one folder is logged and ends only that folder's walk.
		/// </summary>
		public void AddSelectedFileListInFolder(DmsFolder srcFolder)
		{
			try
			{
				string dmsName = ServiceHelper.DmsManager.GetDriverName(srcFolder.Volume.DmsRepositoryName);
				string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);
				DmsVolume dmsVolume = ServiceHelper.DmsManager.GetVolume(driverServiceEndpoint, srcFolder.Volume.Name);
				ServiceHelper.DmsManager.LoginProcedure(dmsVolume);
				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					IList<DmsObject> children = null;
					children = repository.FolderGetChildren(srcFolder);
					DmsFile dmsFile = null;
					DmsFolder dmsFolder = null;
					foreach (DmsObject dmsObject in children)
					{
						if (dmsObject is DmsCompound || dmsObject is DmsFile)
						{
							dmsFile = dmsObject as DmsFile;
							string extName = repository.VolumeContentType2DosExt(dmsVolume, dmsFile.ContentType);
							if (!string.IsNullOrWhiteSpace(extName))
							{
								// Lower-cased, so any extension containing "pdf" in any case is
								// accepted.
								extName = extName.ToLower();
								if (extName.IndexOf("pdf") > -1)
								{
									_selectedFileList.Add(dmsObject);
								}
							}
						}
						else if (dmsObject is DmsFolder)
						{
							dmsFolder = dmsObject as DmsFolder;
							AddSelectedFileListInFolder(dmsFolder);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error(ex);
			}
		}

		/// <summary>
		/// Copies an LMDmsDocument for a folder or volume item into caller memory. Only a folder
		/// fills ID, name, date and path; a volume gives just the volume and DMS names. The DMS
		/// name is the repository name for a volume and the driver name for other objects. An
		/// unknown item returns false.
		/// </summary>
		public bool GetDmsInfoSelectedFolder(string objectItem, IntPtr pDmsDocument)
		{
			LMDmsDocument dmsInfo = new LMDmsDocument();
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsFolder)
				{
					DmsFolder dmsFolder = key2Value[1] as DmsFolder;
					dmsInfo.InitialId	= dmsFolder.InitialID;
					dmsInfo.FileName	= dmsFolder.Name;
					dmsInfo.CreatedDate	= dmsFolder.CreationTime.ToString();
					dmsInfo.RefPath		= dmsFolder.FullPath;
					dmsInfo.Version		= "1.0";	//Just Displayed : Same As 1.0
				}

				string volumeName;
				if (key2Value[1] is DmsVolume)
				{
					volumeName = (key2Value[1] as DmsVolume).Name;
				}
				else
				{
					volumeName = (key2Value[1] as DmsObject).Volume.Name;
				}

				dmsInfo.Volume	= volumeName;

				string dmsName = key2Value[1] is DmsVolume ? (key2Value[1] as DmsVolume).DmsRepositoryName : ServiceHelper.DmsManager.GetDriverName((key2Value[1] as DmsObject).Volume.DmsRepositoryName);
				dmsInfo.Dms		= dmsName;

				Marshal.StructureToPtr(dmsInfo, pDmsDocument, false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Hands out the next selected file and advances the index; returns false once every file
		/// has been handed out. IsPrimaryRendition mirrors IsCurrent. RefPath is the full path with
		/// its extension replaced by the one for the content type; for "File System" it is also
		/// converted to a local path.
		/// </summary>
		public bool GetSelectedFileDmsDocumentInfo(IntPtr pDmsInfo)
		{
			if (_selectedFileListIndex >= _selectedFileList.Count) return false;

			object selectedObject = _selectedFileList[_selectedFileListIndex];
			DmsFile dmsFile		= selectedObject as DmsFile;
			LMDmsDocument dmsDocument	= new LMDmsDocument();

			string objectItem	= ServiceHelper.DmsManager.GetDriverName((selectedObject as DmsObject).Volume.DmsRepositoryName);
			dmsDocument.Dms		= objectItem;

			if (selectedObject is DmsVolume)
			{
				dmsDocument.Volume = (selectedObject as DmsVolume).Name;
			}
			else
			{
				dmsDocument.Volume = (selectedObject as DmsObject).Volume.Name;
			}
			DmsObject dmsObject = selectedObject as DmsObject;
			dmsDocument.ObjectId			= dmsObject.NativeObjectID;
			dmsDocument.FileName			= dmsFile.Name;
			if (dmsFile.IsCurrent)
				dmsDocument.IsPrimaryRendition	= 1;
			else
				dmsDocument.IsPrimaryRendition	= 0;
			dmsDocument.Version				= dmsFile.VersionLabel;
			dmsDocument.InitialId			= dmsFile.InitialID;
			dmsDocument.ContentType			= dmsFile.ContentType;
			dmsDocument.RefPath				= dmsFile.FullPath;

			using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
			{
				DmsVolume dmsVolume = null;
				string convertedPath;
				dmsVolume = dmsFile.Volume;
				convertedPath = dmsFile.FullPath;

				string ext = repository.VolumeContentType2DosExt(dmsVolume, dmsDocument.ContentType);
				int nExtIndex = convertedPath.LastIndexOf('.');
				// Example: "/docs/report.doc" with extension "pdf" becomes "/docs/report.pdf".
				convertedPath = convertedPath.Substring(0, nExtIndex + 1) + ext;
				if (dmsVolume != null && ServiceHelper.DmsManager.GetDriverName(dmsVolume.DmsRepositoryName) == "File System")
				{
					/*****************************************************
					 * Use File System Special Char Remove Function
					 *****************************************************/
					FileSystemUtil lclFile = new FileSystemUtil();
					convertedPath = lclFile.ConvertToLocalPath(convertedPath);
				}
				dmsDocument.RefPath = convertedPath;
				Marshal.StructureToPtr(dmsDocument, pDmsInfo, false);
                // The index advances only after the struct has been copied out.
                _selectedFileListIndex++;
			}
			return true;
		}

		/// <summary>
		/// folderInfo holds the volume's full path, a line feed, then the folder path used as its
		/// object ID. The selected list and index are reset before loading. Returns false when
		/// there is no line feed or an error occurs.
		/// </summary>
		public bool DmsFolder_LoadDocumentList(string folderInfo, bool includeSubFolder)
		{
			try
			{
				int ichar = folderInfo.IndexOf((char)0x0A);
				if (ichar < 0) return false;

				string volumeFullPath = folderInfo.Substring(0, ichar);

				string refPath = folderInfo.Substring(ichar + 1);
				_selectedFileList.RemoveRange(0, _selectedFileList.Count);
				_selectedFileListIndex = 0;
				DmsVolume dmsVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(volumeFullPath);
				ServiceHelper.DmsManager.LoginProcedure(dmsVolume);
				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					DmsObject dmsObject = repository.VolumeGetDmsObjectFromID(dmsVolume, refPath);
					DmsFolder dmsFolder = dmsObject as DmsFolder;
					DmsFolder_LoadDocumentListInFolder(dmsFolder, includeSubFolder);
				}
				return true;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("DmsFolder_LoadDocumentList throw exception: ", ex);
			}
			return false;
		}

		/// <summary>
		/// Appends files with a PDF extension and recurses into subfolders only when
		/// includeSubFolder is set.
		/// </summary>
		private void DmsFolder_LoadDocumentListInFolder(DmsFolder dmsFolder, bool includeSubFolder)
		{
			try
			{
				DmsFile dmsFile = null;
				DmsFolder selectedFolder = null;
				DmsVolume dmsVolume = dmsFolder.Volume;
				ServiceHelper.DmsManager.LoginProcedure(dmsVolume);
				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					IList<DmsObject> children = repository.FolderGetChildren(dmsFolder);
					foreach (DmsObject dmsObject in children)
					{
						if (dmsObject is DmsCompound || dmsObject is DmsFile)
						{
							dmsFile = dmsObject as DmsFile;
							string extName = repository.VolumeContentType2DosExt(dmsVolume, dmsFile.ContentType).ToLower();
							if (extName.IndexOf("pdf") > -1)
							{
								_selectedFileList.Add(dmsObject);
							}
						}
						else if (dmsObject is DmsFolder)
						{
							if (includeSubFolder)
							{
								selectedFolder = dmsObject as DmsFolder;
								DmsFolder_LoadDocumentListInFolder(selectedFolder, includeSubFolder);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("DmsFolder_LoadDocumentList throw exception: ", ex);
			}
		}

		/// <summary>
		/// Size of the checked-folder list, 0 while it is null.
		/// </summary>
		public int GetCheckedFolderCount()
		{
			if (_checkedFolders != null)
			{
				return _checkedFolders.Count;
			}

			return 0;
		}

		/// <summary>
		/// Entry n of the checked-folder list, or an empty string while the list is null.
		/// </summary>
		public string GetCheckedFolders(int n)
		{
			if (_checkedFolders != null)
			{
				return _checkedFolders[n] as string;
			}

			return string.Empty;
		}

		/// <summary>
		/// Native object ID of the item's DmsObject, or an empty string for an unknown item or a
		/// volume.
		/// </summary>
		public string GetObjectID(string objectItem)
		{
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsObject)
				{
					DmsObject dmsObject = key2Value[1] as DmsObject;
					return dmsObject.NativeObjectID;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns the native object ID when the ID resolves to a file, and an empty string for
		/// other objects. A failed login or an error also leaves the string empty.
		/// </summary>
		public string GetObjectIDFromObjectID(string dmsName, string volumeName, string objectID)
		{
			string getObjectItem = string.Empty;
			try
			{
				string driverServiceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName);
				DmsVolume dmsVolume = ServiceHelper.DmsManager.GetVolume(driverServiceEndpoint, volumeName);
				string resultObjectItem = null;
				if (dmsName.Equals("File System"))
				{
					resultObjectItem = volumeName + objectID;
				}

				if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume))
				{
					using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
					{
						DmsObject dmsObject = repository.VolumeGetDmsObjectFromID(dmsVolume, objectID);
						if (dmsObject is DmsFile)
						{
							DmsFile dmsFile = dmsObject as DmsFile;
							getObjectItem = dmsFile.NativeObjectID;
						}
						else
						{
							return string.Empty;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetObjectIDFromObjectID throw exception: ", ex);
			}

			return getObjectItem;
		}

		/// <summary>
		/// Initial ID of the item's DmsObject, or an empty string otherwise.
		/// </summary>
		public string GetInitialID(string objectItem)
		{
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsObject)
				{
					DmsObject dmsObject = key2Value[1] as DmsObject;
					return dmsObject.InitialID;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Creation time as an OLE Automation date (a double counting days), or 0.0 when the item
		/// is not a file.
		/// </summary>
		public double GetFileCreatedDate(string objectItem)
		{
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsFile)
				{
					DmsFile dmsFile = key2Value[1] as DmsFile;
					return dmsFile.CreationTime.ToOADate();
				}
			}

			return 0.0d;
		}

		/// <summary>
		/// Last write time as an OLE Automation date, or 0.0 when the item is not a file.
		/// </summary>
		public double GetFileModifiedDate(string objectItem)
		{
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsFile)
				{
					DmsFile dmsFile = key2Value[1] as DmsFile;
					return dmsFile.LastWriteTime.ToOADate();
				}
			}

			return 0.0d;
		}

		/// <summary>
		/// Folders report "1.0", files their version label, anything else an empty string.
		/// </summary>
		public string GetVersionLabel(string objectItem)
		{
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsFolder)
				{
					return "1.0";
				}
				else if (key2Value[1] is DmsFile)
				{
					DmsFile dmsFile = key2Value[1] as DmsFile;
					return dmsFile.VersionLabel;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// GetDestFileObjectItem.
		/// </summary>
		/// <param name="srcObjectItem">[in] Source document object item</param>
		/// <param name="destRelPath">[in] Destionation relative path</param>
		/// <returns>If success returns object item of the dest object or return empty string if otherwise.</returns>
		public string GetDestFileObjectItem(string srcObjectItem, string destRelPath)
		{
			// Resolves destRelPath against the source file item and registers the file found as a
			// new object item with that file's own content type. Returns an empty string when the
			// source is not a file item or nothing is found.
			if (!_objectTable.Contains(srcObjectItem)) return string.Empty;

			DmsFile srcDmsFile = null;
			object[] key2Value = _objectTable[srcObjectItem] as object[];
			if (key2Value != null && key2Value.Length > 1 && key2Value[1] is DmsFile)
			{
				srcDmsFile = key2Value[1] as DmsFile;
			}
			else
			{
				return string.Empty;
			}

			DmsFile destDmsFile = null;
			// A DMS path is first looked up directly, using its extension as the content type. If
			// that fails, the path is split into DMS, volume and object name; the volume is
			// switched when it differs, and the extension is mapped to the volume's first matching
			// content type before a second lookup.
			if (PathHelper.IsDmsPath(destRelPath))
			{
				try
				{
					if (srcDmsFile != null)
					{
						DmsVolume srcDmsVolume = srcDmsFile.Volume;
						ServiceHelper.DmsManager.LoginProcedure(srcDmsVolume);
						using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
						{
							string contentType;
							contentType = Path.GetExtension(destRelPath).TrimStart(new char[] { '.' });
							destDmsFile = repository.VolumeGetDmsFileFromPath(srcDmsVolume, destRelPath, contentType);
							if (destDmsFile == null)
							{
								string dmsName = string.Empty;
								string volumeName = string.Empty;
								string objectName = string.Empty;
								bool ok = repository.SplitFullName(destRelPath, out dmsName, out volumeName, out objectName);
								if (ok)
								{
									if (srcDmsVolume.Name != volumeName)
									{
										srcDmsVolume = repository.GetVolume(ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName), volumeName);
										ServiceHelper.DmsManager.LoginProcedure(srcDmsVolume);
									}
									IList<string> dos = repository.VolumeDosExt2ContentType(srcDmsVolume, contentType);
									if (dos != null && dos.Count > 0) destDmsFile = repository.VolumeGetDmsFileFromPath(srcDmsVolume, objectName, dos[0]);
									else destDmsFile = repository.VolumeGetDmsFileFromPath(srcDmsVolume, objectName, contentType);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					if (Log.IsDebugEnabled)	Log.Debug(ex);
				}
			}
			else
			{
				try
				{
					if (srcDmsFile != null)
					{
						DmsObject parentObject;
						using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
						{
							parentObject = repository.ObjectGetParent(srcDmsFile);
						}
						// In the relative form, separators become '/' and each segment is walked
						// from the source file's parent. Example: "../sub/file.pdf" moves up once,
						// enters folder "sub", then matches "file.pdf" among its children.
						string[] destNames = destRelPath.Replace('\\', '/').Split(new char[] { '/' });
						string objName = string.Empty;
						bool found = false;
						for (int i = 0; i < destNames.Length; i++)
						{
							if (destNames[i] == "..")
							{
								using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
								{
									parentObject = repository.ObjectGetParent(parentObject);
								}
								continue;
							}

							string parentName = parentObject.Name;
							found = false;

							// A parent that is itself a file can only match through its own file
							// name.
							if (parentObject is DmsFile) {
								destDmsFile = parentObject as DmsFile;
								if (string.Compare(destNames[i], Path.GetFileName(destDmsFile.FullPath.Replace('\\', '/')), true) == 0)
								{
									found = true;
									break;
								}
								destDmsFile = null;
							}
							else
							{
								IList<DmsObject> children = null;
								try
								{
									using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
									{
										if (parentObject is DmsFolder) children = repository.FolderGetChildren(parentObject as DmsFolder);
										else if (parentObject is DmsFile) children = repository.FileGetCompoundChildren(parentObject as DmsFile) as IList<DmsObject>;
									}
									foreach (DmsObject dmsObject in children)
									{
										if (dmsObject is DmsCompound || dmsObject is DmsFile)
										{
											try
											{
												destDmsFile = dmsObject as DmsFile;
												objName = Path.GetFileName(destDmsFile.FullPath.Replace('\\', '/'));
											}
											catch
											{
												continue;
											}

											// Names compare without regard to case. A match
											// without a content type is treated as a container: it
											// becomes the parent and the walk goes on.
											if (string.Compare(destNames[i], objName, true) == 0)
											{
												if (!string.IsNullOrWhiteSpace(destDmsFile.ContentType))
												{
													found = true;
												}
												else
												{
													destDmsFile = null;
													parentObject = dmsObject;
												}
												break;
											}
											else if (i == (destNames.Length - 1)) // We also try to compare "test" with "test.doc"
											{
												try
												{
													using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
													{
														string dotExt = repository.VolumeContentType2DosExt(destDmsFile.Volume, destDmsFile.ContentType);
														if (objName.ToLower().EndsWith('.' + dotExt.ToLower()))
														{
															// Cuts the dot and the extension off the name, for
															// example 4 characters for "doc", before comparing.
															if (string.Compare(destNames[i], objName.Substring(0, objName.Length - dotExt.Length - 1), true) == 0)
															{
																found = true;
																break;
															}
														}
													}
												}
												catch (Exception ex)
												{
													if (Log.IsDebugEnabled) Log.Debug(ex);
												}
											}
											destDmsFile = null;
										}
										else if (dmsObject is DmsFolder)
										{
											// A folder whose name matches becomes the parent for
											// the next segment.
											if (string.Compare(dmsObject.Name, destNames[i], true) == 0)
											{
												parentObject = dmsObject;
												break;
											}
										}
									}
								}
								catch (Exception ex)
								{
									if (Log.IsDebugEnabled) Log.Debug(ex);
								}
							}

							if (found)
							{
								break;
							}
						}
					}
				}
				catch (Exception)
				{
					destDmsFile = null;
				}
			}

			if (destDmsFile == null)
			{
				return string.Empty;
			}

			string objectItem = Guid.NewGuid().ToString();
			_objectTable.Add(objectItem, new object[] { destDmsFile.ContentType, destDmsFile });

			return objectItem;
		}

		/// <summary>
		/// Logs out only when the item holds a DmsVolume; the entry itself stays in the table.
		/// </summary>
		public void LogOutDms(string volumeItem)
		{
			try
			{
				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					if (_objectTable.Contains(volumeItem))
					{
						object[] key2Value = _objectTable[volumeItem] as object[];
						if (key2Value[1] is DmsVolume)
						{
							repository.VolumeLogout(key2Value[1] as DmsVolume);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("LogOutDms throw exception: ", ex);
			}
		}

		/// <summary>
		/// nextVersion goes through its decimal string into NextVersion. Enum.Parse accepts numeric
		/// strings, so 1 becomes the member whose value is 1. Returns true after the check-in and
		/// false for a non-file item or an error.
		/// </summary>
		public bool CheckIn(string objectItem, int nextVersion)
		{
			try
			{
				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					if (_objectTable.Contains(objectItem))
					{
						object[] key2Value = _objectTable[objectItem] as object[];
						if (key2Value[1] is DmsFile)
						{
							repository.FileCheckIn(key2Value[1] as DmsFile, (NextVersion)Enum.Parse(typeof(NextVersion), Convert.ToString(nextVersion)));
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("CheckIn throw exception: ", ex);
			}

			return false;
		}

		/// <summary>
		/// Only drops the entry from the table; no DMS call is made.
		/// </summary>
		public void ReleaseObjectItem(string objectItem)
		{
			if (_objectTable.Contains(objectItem))
			{
				_objectTable.Remove(objectItem);
			}
		}

		public bool IsDmsVolume(string objectItem)
		{
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				return key2Value[1] is DmsVolume;
			}
			return false;
		}

		/// <summary>
		/// The volume's own name, or the owning volume's name for objects; an empty string for an
		/// unknown item.
		/// </summary>
		public string GetVolumeName(string objectItem)
		{
			string volumeName = string.Empty;
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsVolume)
				{
					volumeName = (key2Value[1] as DmsVolume).Name;
				}
				else
				{
					volumeName = (key2Value[1] as DmsObject).Volume.Name;
				}
			}
			return volumeName;
		}

		/// <summary>
		/// Downloads the file to localPath, using the content type stored with the item.
		/// </summary>
		public bool RetrieveContent(string objectItem, string localPath)
		{
			try
			{
				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					if (_objectTable.Contains(objectItem))
					{
						object[] key2Value = _objectTable[objectItem] as object[];
						if (key2Value[1] is DmsFile)
						{
							repository.FileGetFileWithContentType(key2Value[1] as DmsFile, Convert.ToString(key2Value[0]), localPath);
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("RetrieveContent throw exception: ", ex);
			}

			return false;
		}

		/// <summary>
		/// Checks in localPath with the content type given here instead of the one stored with the
		/// item.
		/// </summary>
		public bool CheckInEx2(string objectItem, string localPath, string contentType, int nextVersion)
		{
			try
			{
				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					if (_objectTable.Contains(objectItem))
					{
						object[] key2Value = _objectTable[objectItem] as object[];
						if (key2Value[1] is DmsFile)
						{
							repository.FileCheckInWithPath(key2Value[1] as DmsFile, localPath, contentType, (NextVersion)Enum.Parse(typeof(NextVersion), Convert.ToString(nextVersion)));
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("CheckInEx2 throw exception: ", ex);
			}

			return false;
		}

		/// <summary>
		/// Returns the content type stored with the item when it was created, which can differ from
		/// the file's own type given by GetPrimaryContentType.
		/// </summary>
		public string GetContentType(string objectItem)
		{
			string contentType = string.Empty;
			try
			{
				if (_objectTable.Contains(objectItem))
				{
					object[] key2Value = _objectTable[objectItem] as object[];
					if (key2Value[1] is DmsFile)
					{
						contentType = Convert.ToString(key2Value[0]);
					}
				}
			}
			catch (Exception ex)
			{
                if (Log.IsErrorEnabled) Log.Error("GetContentType throw exception: ", ex);
			}

			return contentType;
		}

		public string GetPrimaryContentType(string objectItem)
		{
			string contentType = string.Empty;
			try
			{
				if (_objectTable.Contains(objectItem))
				{
					object[] key2Value = _objectTable[objectItem] as object[];
					if (key2Value[1] is DmsFile)
					{
						DmsFile dmsFile = key2Value[1] as DmsFile;
						return dmsFile.ContentType;
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetPrimaryContentType throw exception: ", ex);
			}

			return contentType;
		}

		/// <summary>
		/// Checks in localPath using the content type stored with the item; nextVersion is parsed
		/// as in CheckIn.
		/// </summary>
		public bool CheckInEx(string objectItem, string localPath, int nextVersion)
		{
			try
			{
				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					if (_objectTable.Contains(objectItem))
					{
						object[] key2Value = _objectTable[objectItem] as object[];
						if (key2Value[1] is DmsFile)
						{
							repository.FileCheckInWithPath(key2Value[1] as DmsFile, localPath, Convert.ToString(key2Value[0]), (NextVersion)Enum.Parse(typeof(NextVersion), Convert.ToString(nextVersion)));
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("CheckInEx throw exception: ", ex);
			}

			return false;
		}

		/// <summary>
		/// Checks out the file; returns false for a non-file item or an error.
		/// </summary>
		public bool CheckOut(string objectItem)
		{
			try
			{
				using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
				{
					if (_objectTable.Contains(objectItem))
					{
						object[] key2Value = _objectTable[objectItem] as object[];
						if (key2Value[1] is DmsFile)
						{
							repository.FileCheckOut(key2Value[1] as DmsFile);
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("CheckOut throw exception: ", ex);
			}

			return false;
		}

		/// <summary>
		/// True only for a known item holding a DmsFile.
		/// </summary>
		public bool IsDmsFile(string objectItem)
		{
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				return key2Value[1] is DmsFile;
			}

			return false;
		}

		/// <summary>
		/// Returns the counter and then increments it: successive calls give 0, 1, 2.
		/// </summary>
		public int AddUserMapping(string dmsName, string volumeName, string userName, string passWord)
		{
			int result = _userMappingIndex++;
			_userMapping.Add(new UserMapping(result, dmsName, volumeName, userName, passWord));
			return result;
		}

		/// <summary>
		/// Finds the entry by index and changes it in place; an unknown index changes nothing.
		/// </summary>
		public void UpdateUserMapping(int index, string dmsName, string volumeName, string userName, string passWord)
		{
			UserMapping entry = null;
			foreach (UserMapping key2Value in _userMapping)
			{
				if (key2Value.Index == index)
				{
					entry = key2Value;
				}
			}

			if (entry != null)
			{
				entry.Dms			= dmsName;
				entry.Volume		= volumeName;
				entry.Username		= userName;
				entry.Password		= passWord;
			}
		}

		/// <summary>
		/// Removes the entry with that index; an unknown index changes nothing.
		/// </summary>
		public void RemoveUserMapping(int index)
		{
			UserMapping entry = null;
			foreach (UserMapping key2Value in _userMapping)
			{
				if (key2Value.Index == index)
				{
					entry = key2Value;
				}
			}

			if (entry != null)
			{
				_userMapping.Remove(entry);
			}
		}

		public void ClearUserMappings()
		{
			_userMapping.Clear();
		}

		/// <summary>
		/// For a file, returns the full path with its extension taken from the item's stored
		/// content type; for a folder, the full path. Paths on the "File System" repository are
		/// converted to local form. Returns an empty string for an unknown item or other objects.
		/// </summary>
		public string GetFullPath(string objectItem)
		{
			using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
			{
				string resultItem = string.Empty;
				if (_objectTable.Contains(objectItem))
				{
					object[] key2Value = _objectTable[objectItem] as object[];
					DmsVolume dmsVolume = null;

					if (key2Value[1] is DmsFile)
					{
						DmsFile dmsFile	= key2Value[1] as DmsFile;
						dmsVolume		= dmsFile.Volume;
						resultItem		= dmsFile.FullPath;
						string ext		= repository.VolumeContentType2DosExt(dmsVolume, Convert.ToString(key2Value[0]));
						int nExtIndex	= resultItem.LastIndexOf('.');
						resultItem		= resultItem.Substring(0, nExtIndex + 1) + ext;
					}
					else if (key2Value[1] is DmsFolder)
					{
						DmsFolder dmsFolder	= key2Value[1] as DmsFolder;
						dmsVolume			= dmsFolder.Volume;
						resultItem			= dmsFolder.FullPath;
					}

					if (dmsVolume != null && dmsVolume.DmsRepositoryName == "File System")
					{
						/*****************************************************
						 * Use File System Special Char Remove Function
						 *****************************************************/
						FileSystemUtil lclFile = new FileSystemUtil();
						resultItem = lclFile.ConvertToLocalPath(resultItem);
					}
				}

				return resultItem;
			}
		}

		public string GetFileName(string objectItem)
		{
			string fileName = string.Empty;
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsFile)
				{
					DmsFile dmsFile = key2Value[1] as DmsFile;
					return dmsFile.Name;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns -1 for an unknown item, 0 for a known item that is not a file, and the file's
		/// size otherwise.
		/// </summary>
		public long GetFileSize(string objectItem)
		{
			long fileSize = 0L;
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsFile)
				{
					DmsFile dmsFile = key2Value[1] as DmsFile;
					fileSize = dmsFile.Size;
				}
			}
			else
			{
				fileSize = -1;
			}

			return fileSize;
		}

		/// <summary>
		/// Initial ID of a folder item, or an empty string otherwise.
		/// </summary>
		public string GetInitialIDForSelectedFolder(string objectItem)
		{
			string result = string.Empty;
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsFolder)
				{
					DmsFolder dmsFolder = key2Value[1] as DmsFolder;
					return dmsFolder.InitialID;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Repository name for a volume item, driver name for other objects, or an empty string for
		/// an unknown item.
		/// </summary>
		public string GetDmsForSelectedFolder(string objectItem)
		{
			string result = string.Empty;
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsVolume)
				{
					result = (key2Value[1] as DmsVolume).DmsRepositoryName;
				}
				else
				{
					result = ServiceHelper.DmsManager.GetDriverName((key2Value[1] as DmsObject).Volume.DmsRepositoryName);
				}

				return result;
			}

			return string.Empty;
		}

		/// <summary>
		/// Always answers false, whatever the item.
		/// </summary>
		public bool IsCheckedOut(string objectItem)
		{
			return false;
		}


		/// <summary>
		/// Index of the first entry whose DMS, volume and user names match exactly, or -1 when none
		/// does.
		/// </summary>
		public int GetUserMappingIndex(string dmsName, string volumeName, string userName)
		{
			int result = -1;
			foreach (UserMapping key2Value in this._userMapping)
			{
				if (key2Value.Dms == dmsName && key2Value.Volume == volumeName && key2Value.Username == userName)
				{
					result = key2Value.Index;
					break;
				}
			}
			return result;
		}

		public void SetLastSelection(string lastSelection)
		{
			_lastSelection = lastSelection;
		}

		public string GetLastSelection()
		{
			return this._lastSelection;
		}

		/// <summary>
		/// Same answer as GetDmsForSelectedFolder: repository name for a volume, driver name for
		/// other objects.
		/// </summary>
		public string GetDmsName(string objectItem)
		{
			string result = string.Empty;
			if (_objectTable.Contains(objectItem))
			{
				object[] key2Value = _objectTable[objectItem] as object[];
				if (key2Value[1] is DmsVolume)
				{
					result = (key2Value[1] as DmsVolume).DmsRepositoryName;
				}
				else
				{
					result = ServiceHelper.DmsManager.GetDriverName((key2Value[1] as DmsObject).Volume.DmsRepositoryName);
				}
			}

			return result;
		}

		/// <summary>
		/// Each driver name is followed by ';', so two drivers A and B give "A;B;", and no drivers
		/// give an empty string.
		/// </summary>
		public string GetDmsList()
		{
			string result = string.Empty;
			foreach (object dsm in ServiceHelper.DmsManager.GetDriverNameList())
			{
				result += Convert.ToString(dsm) + ";";
			}

			return result;
		}

		/// <summary>
		/// Returns the driver's volume names, each followed by ';'. Gives an empty string for "File
		/// System", an unknown driver name or an error.
		/// </summary>
		public string GetDmsServerList(string dmsName)
		{
			string item = string.Empty;

			try
			{
				if (dmsName == "File System")
				{
					return item;
				}

				foreach (string dsm in ServiceHelper.DmsManager.GetDriverNameList())
				{
					if (dsm == dmsName)
					{
						string dmsVolume = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dsm);
						using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
						{
							IList<DmsVolume> volumes = repository.Volumes(dmsVolume);
							foreach (DmsVolume volume in volumes)
							{
								item += volume.Name + ";";
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
                if (Log.IsDebugEnabled) Log.Debug(ex);
			}

			return item;
		}

		/// <summary>
		/// Searches drivers whose name equals the fixed literal, finds the volume that owns
		/// objectID, logs in and returns its name. Returns an empty string when there is no such
		/// driver or an error occurs.
		/// </summary>
		public string GetDocumentumVolumeName(string objectID)
		{
			string volumeItem = string.Empty;
			try
			{
				foreach (string dsm in ServiceHelper.DmsManager.GetDriverNameList())
				{
					if (dsm == "Documentum")
					{
						string dmsVolume = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dsm);
						using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
						{
							IList<DmsVolume> volumes = repository.Volumes(dmsVolume);
							DmsVolume dmsVolume1 = repository.VolumeListFindVolumeFromID(volumes, objectID);
							ServiceHelper.DmsManager.LoginProcedure(dmsVolume1);
							volumeItem = dmsVolume1.Name;
						}
					}
				}
			}
			catch (Exception ex)
			{
                if (Log.IsDebugEnabled) Log.Debug(ex);
			}

			return volumeItem;
		}

		/// <summary>
		/// nodeName is an XPath expression. The document is loaded with XmlResolver null, so no
		/// external resources are fetched. Nothing is caught, so a load failure throws, and a
		/// missing node throws a NullReferenceException.
		/// </summary>
		public string GetNodeTextValue(string xmlPath, string nodeName)
		{
			string getValue = string.Empty;

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.PreserveWhitespace = true;
			doc.Load(xmlPath);
			XmlNode node = doc.SelectSingleNode(nodeName);
			getValue = node.InnerText;

			return getValue;
		}

		/// <summary>
		/// One row a stored rendition of the document: its VersionLabel and ContentType; null when
		/// the document is not stored.
		/// </summary>
		public DataRowCollection GetListObjectVersionLabels(string dms, string volume, string initialID)
		{
			// Example: version 2.0 with PDF and DOC renditions yields rows (2.0, PDF) and (2.0,
			// DOC). A version whose rendition query returns no tables adds nothing. Any error
			// gives null.
			DataRowCollection rows = null;
			try
			{
				VlmFile vlmFile = DataModelCreation.CreateVcmFile();
				DataRowCollection versions = vlmFile.GetVersionLabels(dms, volume, initialID);
				if (versions == null) return null;

				DataTable labels = new DataTable("VersionLabels");
				labels.Columns.Add("VersionLabel", typeof(string));
				labels.Columns.Add("ContentType", typeof(string));
				using (VELTATIA.TRS.WCF.DB.Repository.Interface.IDBDmsRenditionRepository renditions = vlmFile.GetDBDmsRenditionRepository())
				{
					foreach (DataRow version in versions)
					{
						DataSet ds = renditions.GetAllDmsRenditionByDmsVersionkey(Convert.ToInt64(version["DmsVersionKey"]));
						if ((ds?.Tables.Count ?? 0) == 0) continue;
						foreach (DataRow rendition in ds.Tables[0].Rows)
						{
							labels.Rows.Add(Convert.ToString(version["VersionLabel"]), Convert.ToString(rendition["ContentType"]));
						}
					}
				}
				rows = labels.Rows;
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("GetListObjectVersionLabels throw exception.", ex);
				return null;
			}
			return rows;
		}

		/// <summary>
		/// Always answers true, whatever the user ID.
		/// </summary>
		public bool IsSessionValid(string userID)
		{
			return true;
		}

		/// <summary>
		/// Always answers true.
		/// </summary>
		public bool IsSessionConnected()
		{
			return true;
		}

		#endregion

		#region Publication Notification API

		/// <summary>
		/// Replaces the map with all publications, asking the store with key -1. Returns true when
		/// at least one was loaded. An exception, including a null map from the store, gives false.
		/// </summary>
		public bool LoadAllPublicationInfo()
		{
			try
			{
				if (_publicationInfoMap != null)
				{
					_publicationInfoMap.Clear();
				}

				VlmPublicationInfo vlmPublicationInfo = DataModelCreation.CreateVcmPublicationInfo();
				_publicationInfoMap = vlmPublicationInfo.GetPublicationInfo(-1);

				string info = string.Empty;
				foreach (object node in _publicationInfoMap.Values)
				{
					PublicationInfo pubInfo = (PublicationInfo)node;
					info = string.Format("publication key:{0:D}, isQueue:{1}, date:{2}", pubInfo.PublicationKey, pubInfo.IsQueue.ToString(), pubInfo.PublishedDate);

					if (pubInfo.nodeInfo != null)
					{
						foreach (object infoObj in pubInfo.nodeInfo.Values)
						{
							PublicationNodeInfo node2 = (PublicationNodeInfo)infoObj;
							info = string.Format("Node info key[{0:D}], lastQueuedDate[{1}], lastModifiedDate[{2}]", node2.NodeKey, node2.LastQueueDate, node2.LastModifiedDate);
						}
					}
				}

				return (_publicationInfoMap.Count > 0);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("LoadAllPublicationInfo throw exception: ", ex);
			}

			return (false);
		}

		/// <summary>
		/// Same as LoadAllPublicationInfo, for one publication key.
		/// </summary>
		public bool LoadPublicationInfo(long publicationKey)
		{
			try
			{
				if (_publicationInfoMap != null)
				{
					_publicationInfoMap.Clear();
				}
				VlmPublicationInfo vlmPublicationInfo = DataModelCreation.CreateVcmPublicationInfo();
				_publicationInfoMap = vlmPublicationInfo.GetPublicationInfo(publicationKey);

				string info = string.Empty;
				foreach (object node in _publicationInfoMap.Values)
				{
					PublicationInfo pubInfo = (PublicationInfo)node;
					info = string.Format("publication key:{0:D}, isQueue:{1}, date:{2}", pubInfo.PublicationKey, pubInfo.IsQueue.ToString(), pubInfo.PublishedDate);

					if (pubInfo.nodeInfo != null)
					{
						foreach (object infoObj in pubInfo.nodeInfo.Values)
						{
							PublicationNodeInfo node2 = (PublicationNodeInfo)infoObj;
							info = string.Format("Node info key[{0:D}], lastQueuedDate[{1}], lastModifiedDate[{2}]", node2.NodeKey, node2.LastQueueDate, node2.LastModifiedDate);
						}
					}

				}

				return (_publicationInfoMap.Count > 0);
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled) Log.Error("LoadPublicationInfo throw exception: ", ex);
			}

			return (false);
		}

		/// <summary>
		/// isQueue is 1 when the publication is queued and 0 otherwise. Returns false when nothing
		/// is loaded or the key is missing, leaving 0 and DateTime.MinValue.
		/// </summary>
		public bool GetPublicationInfoData(long publicationKey, out int isQueue, out DateTime publishedDate)
		{
			isQueue = 0;
			publishedDate = DateTime.MinValue;

			if (_publicationInfoMap == null)
			{
				return false;
			}
			else if (_publicationInfoMap.ContainsKey(publicationKey))
			{
				PublicationInfo info = (PublicationInfo)_publicationInfoMap[publicationKey];
				if (info.IsQueue) isQueue = 1;
				publishedDate = info.PublishedDate;

				return true;
			}

			return false;
		}

		/// <summary>
		/// GetNodeStatus answers -1 when the node is not in the publication; then the result is
		/// false and status stays 0.
		/// </summary>
		public bool GetPublishedNodeInfo1(long publicationKey, long nodeKey, out int status)
		{
			string info = string.Format("Call GetPublishedNodeInfo1 publicationKey[{0}], nodeKey[{1}]", publicationKey, nodeKey);

			status = 0; //STATUS_NOT_PUBLISHED;
			if (_publicationInfoMap == null)
			{
				info = string.Format("Exception _publicationInfoMap is null");
				return false;
			}
			else if (_publicationInfoMap.ContainsKey(publicationKey))
			{
				info = string.Format("Found publicationKey[{0}]", publicationKey);
				PublicationInfo pubInfo = (PublicationInfo)_publicationInfoMap[publicationKey];

				int result = new VlmPublicationInfo().GetNodeStatus(pubInfo, nodeKey);

				if (result == -1) return false;
				status = result;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks each loaded publication and the first answer other than -1 wins. Hashtable order
		/// is unspecified, so when a node appears in several publications, the status reported is
		/// not fixed.
		/// </summary>
		public bool GetPublishedNodeInfo2(long nodeKey, out int status)
		{
			string info = string.Format("Call GetPublishedNodeInfo2 nodeKey[{0}]", nodeKey);

			status = 0; //STATUS_NOT_PUBLISHED;
			if (_publicationInfoMap == null)
			{
				info = string.Format("Exception _publicationInfoMap is null");
				return false;
			}

			foreach (object node in _publicationInfoMap.Values)
			{
				PublicationInfo pubInfo = (PublicationInfo)node;

				int result = new VlmPublicationInfo().GetNodeStatus(pubInfo, nodeKey);

				if (result != -1)
				{
					status = result;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Always answers true and changes no state.
		/// </summary>
		public bool AppLogOut()
		{
			//Do Nothing
			return true;
		}

		#endregion
		/// <summary>
		/// Clears the factory, then disposes the service helper and the data model creator, but
		/// only those that were created.
		/// </summary>
		public virtual void Dispose()
		{
			GetDataModelCreator = null;
			if (_serviceHelper != null)
			{
				_serviceHelper.Dispose();
			}
			if (_dataModelCreation != null)
			{
				_dataModelCreation.Dispose();
			}
		}
	}
}
