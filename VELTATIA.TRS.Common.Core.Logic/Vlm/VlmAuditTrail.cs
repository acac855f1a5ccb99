/*
 * Holds one user history entry and turns the audit trail service's records into lists of these
 * entries for display. Unity builds each instance, injecting the factory properties and then
 * calling Initialize, which creates the VlmUser helper that GetISMHistoryList relies on.
 * GetISMHistoryList keeps only users that the helper accepts as VLM stand-alone IDs, pulls each
 * chosen user's VLM history, and turns each resource ID and its arguments into text through
 * GetString. It then copies the fields into new instances made by the same factory. The repository
 * methods work on DataModel, while Db2Object and the history list fill the separate flat
 * properties.
 */
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unity;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    [Serializable()]
    public class VlmAuditTrail : History, IWCFObject<VelvovoUserhistory>
    {
        private Int32 _UserKey = 0;		//UserKey
        private Int32 _ActionCode = 0;	//Action Code
        /// <summary>
        /// Defaults to midnight of the current day until a record sets it.
        /// </summary>
        private DateTime _ActionDate = DateTime.Today;	//Log Date
        private string _Description = "";	//Description
        private long _ID; 	//ID
        private string _Name;

        private VlmUser _vcmUser = null;

        public VelvovoUserhistory DataModel { get; set; } = new VelvovoUserhistory();
        [InjectionConstructor]
        public VlmAuditTrail() { }

        /// <summary>
        /// Unity calls this after property injection, so CreateVcmUser is already set; until it
        /// runs, Name is null and the user helper is missing.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            Name = string.Empty;

            _vcmUser = CreateVcmUser.Invoke();
        }

        public int UserKey { get => _UserKey; set => _UserKey = value; }
        public long ID { get => _ID; set => _ID = value; }
        public string Name { get => _Name; set => _Name = value; }
        public string Description { get => _Description; set => _Description = value; }
        public DateTime ActionDate { get => _ActionDate; set => _ActionDate = value; }
        public int ActionCode { get => _ActionCode; set => _ActionCode = value; }
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<VlmAuditTrail> CreateVcmAuditTrail { get; set; }

        [Dependency]
        public Func<VlmUser> CreateVcmUser { get; set; }

        [Dependency]
        public Func<IDBUserHistoryRepository> GetDBUserHistoryRepository { get; set; }

        public void InsertDb()
        {
            // ID takes the key the repository returns for the added model.
            ID = GetDBUserHistoryRepository.Invoke().AddNew(DataModel).Value;
        }
        public void DeleteDb()
        {
            // Deletion uses DataModel.HistoryKey, not ID, so the model's key must be set first.
            GetDBUserHistoryRepository.Invoke().Delete(DataModel.HistoryKey);
        }

        public void UpdateDb()
        {
            GetDBUserHistoryRepository.Invoke().Update(DataModel);
        }

        /// <summary>
        /// Fills the flat properties only; DataModel is left unchanged, so UpdateDb and DeleteDb
        /// are unaffected by this call.
        /// </summary>
        public void Db2Object(DataRow row)
        {
            ID = Convert.ToInt64(row["AUDITTRAILKEY"]);
            Name = Convert.ToString(row["USERNAME"]);
            UserKey = Convert.ToInt32(row["USERKEY"]);
            Description = Convert.ToString(row["DESCRIPTION"]);
            ActionCode = Convert.ToInt32(row["ACTIONCODE"]);
            ActionDate = Convert.ToDateTime(row["ACTIONDATE"]);
        }

        public void LogOutAudittrail(string productName)
        {
            // Records a VLM logoff for the logged-in user, with that user's name and productName
            // as the two arguments of the resource text.
            GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(
                                    GetServiceHelper.Invoke().LoginService.User.ID
                                    , (int)AuditTrailIdentifier.VLM
                                    , "AuditTrail.User.LoggedOff.2"
                                    , new string[] { GetServiceHelper.Invoke().LoginService.User.Name, productName }));
        }

        /// <summary>
        /// If the resource service throws, the fallback is the resource ID followed by each
        /// non-empty argument, comma-separated: resource ID X with arguments bob and Tool gives X,
        /// bob, Tool.
        /// </summary>
        public string GetString(IResourceService resourceService, string resourceId, object[] parameters)
        {
            try
            {
                string strMsg = resourceService.GetString(resourceId, parameters);

                return strMsg;
            }
            catch (Exception) { }

            string strDefaultMsg = resourceId;

            foreach (var param in parameters)
            {
                string szParam = Convert.ToString(param);
                if (!(StringHelper.IsNullOrEmpty(szParam, true)))
                    strDefaultMsg += string.Format(", {0}", szParam);
            }
            return strDefaultMsg;
        }

        public ArrayList GetISMHistoryList(string userName)
        {
            IResourceService resourceService = GetServiceHelper.Invoke().ResourceService;	//Get Resource

            // Get All User
            ArrayList userArrayList = _vcmUser.GetVlmUser();
            // Iterating over a ToArray copy lets users be removed from the list without breaking
            // the enumeration.
            foreach (VELTATIA.TRS.Common.Security.Base.TrsUser user in userArrayList.ToArray())
            {
                if (!_vcmUser.IsVlmStandAloneID(user.ID))
                {
                    userArrayList.Remove(user);
                }
            }

            ArrayList AuditTrailArrayList = new ArrayList();

            foreach (VELTATIA.TRS.Common.Security.Base.TrsUser user in userArrayList)
            {
                if (!_vcmUser.IsVlmStandAloneID(user.ID))
                {
                    continue;
                }
                // The name "All User" selects every remaining user; otherwise only a name
                // comparing equal to userName matches.
                if (user.Name.CompareTo(userName) == 0 || userName == "All User")
                {
                    IEnumerable<IHistory> history = GetServiceHelper.Invoke().AuditTrailService.GetHistoryList(user.ID, (int)AuditTrailIdentifier.VLM);

                    foreach (TrsHistory trsHistory in history)
                    {
                        // Entries without a resource ID produce no row.
                        if (trsHistory.ResourceId == string.Empty)
                        {
                            continue;
                        }

                        string strDescription = GetString(resourceService, trsHistory.ResourceId, trsHistory.Arguments.ToArray());		//Get Description

                        VlmAuditTrail auditTrail = CreateVcmAuditTrail.Invoke();
                        // SubjectId must fit in an Int32, since Convert.ToInt32 throws
                        // OverflowException for larger values.
                        auditTrail.ID = Convert.ToInt32(trsHistory.SubjectId);			//Audit Trail Key
                        auditTrail.Name = trsHistory.UserName;							//Get User Full Name
                        auditTrail.UserKey = Convert.ToInt32(user.ID);							//User Key
                        auditTrail.ActionCode = trsHistory.ActionCode;					//Action ID
                        auditTrail.Description = strDescription;						//Action Description
                        auditTrail.ActionDate = trsHistory.LogDate;						//Audit Trail Create Date

                        AuditTrailArrayList.Add(auditTrail);
                    }
                }
            }
            return AuditTrailArrayList;
        }

        /// <summary>
        /// Builds a new model from the row without touching this instance's DataModel.
        /// </summary>
        public VelvovoUserhistory Data2Object(DataRow row)
        {
            return row.ConvertToModel<VelvovoUserhistory>();
        }
    }
}
