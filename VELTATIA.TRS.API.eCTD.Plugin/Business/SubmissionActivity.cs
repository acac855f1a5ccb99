/*
 * Tracks which users are currently active on a submission. GetSubmissionActivity reads stored
 * activity rows for a submission key into models with display names. CheckSubmissionActivity acts
 * as a heartbeat for one user: it adds or refreshes that user's row, keeps other rows updated
 * within the last 10 seconds, and deletes older rows through the same service. Services come in as
 * Unity-injected factory delegates, and two of them are resolved lazily and then cached. In both
 * methods any exception is logged, and the list built up to that point is returned.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using Unity;
using VELTATIA.TRS.API.eCTD.Plugin.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class SubmissionActivity
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Calls the factory on first access and caches the result; it stays null if no factory was
        /// injected, so later member access would throw and end up in the callers' catch blocks.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        private ISubmissionActivity _submissionActivityService;

        [Dependency]
        public Func<ISubmissionActivity> GetSubmissionActivityService { get; set; }

        /// <summary>
        /// Same lazy, cached resolution as ServiceHelper, and it is shared by every read, add,
        /// update and delete below.
        /// </summary>
        public ISubmissionActivity SubmissionActivityService
        {
            get
            {
                if (_submissionActivityService == null && GetSubmissionActivityService != null)
                {
                    _submissionActivityService = GetSubmissionActivityService();
                }
                return _submissionActivityService;
            }
        }

        [Dependency]
        public Func<IDBUserGroupRepository> GetDBUserGroupRepository { get; set; }

        /// <summary>
        /// Not cached, so each use calls the factory again, which includes once per row in
        /// GetSubmissionActivity.
        /// </summary>
        [Dependency]
        public Func<UserBusiness> userServiceFunc { get; set; }

        /// <summary>
        /// Reads only the first table and maps columns by position: 0 is the key, 1 the user name,
        /// 2 the last activity date, and 1, 3 and 4 are passed to GetDisplayedName.
        /// </summary>
        public List<SubmissionActivityModel> GetSubmissionActivity(long submissionKey)
        {
            var modelList = new List<SubmissionActivityModel>();
            try
            {
                
                    DataSet submissionActivityDataSet = SubmissionActivityService.GetSubmissionActivity(submissionKey);

                    foreach (DataRow dr in submissionActivityDataSet.Tables[0].Rows)
                    {
                        var model = new SubmissionActivityModel();
                        model.SubmissionKey = Convert.ToInt64(dr.ItemArray[0]);
                        model.UserName = Convert.ToString(dr.ItemArray[1]);
                        // Stored as text and parsed back with DateTime.Parse in
                        // CheckSubmissionActivity, so this string must round-trip under the
                        // current culture.
                        model.LastActivityDate = dr.ItemArray[2].ToString();
                        model.DisplayedName = userServiceFunc().GetDisplayedName(Convert.ToString(dr.ItemArray[1]), Convert.ToString(dr.ItemArray[3]), Convert.ToString(dr.ItemArray[4]));
                        modelList.Add(model);
                    }
                
            }

            catch (Exception exp)
            {
                Log.Error("GetSubmissionActivity: " + exp.Message);
            }
            return modelList;
        }

        /// <summary>
        /// The method contains no awaits, so the list is computed synchronously and then wrapped by
        /// Task.FromResult.
        /// </summary>
        public async Task<List<SubmissionActivityModel>> CheckSubmissionActivity(long submissionKey, string userName)
        {
            {
                var modelListOnlyReturn = new List<SubmissionActivityModel>();
                try
                {
                    List<SubmissionActivityModel> modelList = GetSubmissionActivity(submissionKey);
                    // Chooses between registering a new row for the caller and refreshing the row
                    // the caller already has.
                    if (modelList.Where(x => x.SubmissionKey == submissionKey && x.UserName.Equals(userName)).FirstOrDefault() == null)
                    {
                        // The caller appears in the result only when the add echoes back the same
                        // user name; stale rows are pruned either way.
                        if (SubmissionActivityService.AddNewSubmissionActivity(submissionKey, userName).Equals(userName))
                        {
                            var user = ServiceHelper.LoginService.User.GetUser(userName, false);
                            var displayedName = userServiceFunc().GetDisplayedName(userName, user.DataModel.FirstName, user.DataModel.LastName);
                            var model = new SubmissionActivityModel()
                            {
                                SubmissionKey = submissionKey,
                                UserName = userName,
                                LastActivityDate = DateTime.Now.ToString(),
                                DisplayedName = displayedName
                            };
                            modelListOnlyReturn.Add(model);
                        }

                        foreach (var item in modelList)
                        {
                            // Example: a row dated 3 seconds ago gives a diff of 3 and is kept,
                            // while one dated 12 seconds ago is deleted. Here the caller had no
                            // prior row, so only other users' rows are checked.
                            TimeSpan diff = DateTime.Now.Subtract(DateTime.Parse(item.LastActivityDate));

                            if (diff.TotalSeconds < Convert.ToDouble(10))
                            {
                                modelListOnlyReturn.Add(item);
                            }
                            else
                            {
                                SubmissionActivityService.DeleteSubmissionActivity(item.SubmissionKey, item.UserName);
                            }
                        }
                    }
                    else
                    {
                        // The caller's own row is refreshed and always returned with the current
                        // time, however old its stored date was.
                        SubmissionActivityService.UpdateSubmissionActivity(submissionKey, userName);

                        var model = new SubmissionActivityModel()
                        {
                            SubmissionKey = submissionKey,
                            UserName = userName,
                            LastActivityDate = DateTime.Now.ToString(),
                            DisplayedName = modelList.Find(x => x.UserName == userName).DisplayedName
                        };
                        modelListOnlyReturn.Add(model);

                        foreach (var item in modelList)
                        {
                            TimeSpan diff = DateTime.Now.Subtract(DateTime.Parse(item.LastActivityDate));

                            if (diff.TotalSeconds < Convert.ToDouble(10))
                            {
                                // Skips the caller's loaded row so it does not duplicate the fresh
                                // model added above.
                                if (item.SubmissionKey != submissionKey || !item.UserName.Equals(userName))
                                {
                                    modelListOnlyReturn.Add(item);
                                }
                            }
                            else
                            {
                                // The caller's row is never deleted here even if its stored date
                                // was old, because it was just updated.
                                if (item.SubmissionKey != submissionKey || !item.UserName.Equals(userName))
                                {
                                    SubmissionActivityService.DeleteSubmissionActivity(item.SubmissionKey, item.UserName);
                                }
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    Log.Error("GetSubmissionActivity: " + exp.Message);
                }
                // The result is sorted by user name, including when an exception cut processing
                // short.
                return await Task.FromResult(modelListOnlyReturn.OrderBy(x => x.UserName).ToList());
            }
        }
    }
}
