/*
 * Produces audit history for configuration objects, shown in the user's time zone, as view models,
 * as an archive list for submissions, or as an XML export. The user's time zone is resolved once
 * in the constructor through the injected login and user services and reused by every method.
 * Entries come from the audit trail service, and their text is built from a resource id and
 * arguments through the inherited GetString. Only the configuration and database configuration
 * history types are accepted; other types throw.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public class History : BaseAdminLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        readonly Func<ApiLoginService> _apiLoginService;
        readonly Func<ApiUserService> _apiUserService;
        /// <summary>
        /// Set once in the constructor. Every conversion in this class uses it, so an instance
        /// keeps the time zone that held when it was created.
        /// </summary>
        private readonly string _timeZoneCurrentUser = string.Empty;

        public History(Func<ApiLoginService> apiLoginService,
                       Func<ApiUserService> apiUserService)
        {
            this._apiLoginService = apiLoginService;
            this._apiUserService = apiUserService;
            // Both factories are called during construction, not on first use.
            _timeZoneCurrentUser = this._apiUserService().GetCurrentTimeZoneUser(this._apiLoginService().User);
        }

        public async Task<List<HistoryModel>> GetHistoryList(long historyObjectId, UserGroupType historyType)
        {
            try
            {
                var resourceService = this.ServiceHelper.ResourceService;
                var subject = ConvertHistoryTypeToSubjectType(historyType);

                // LogDate is converted in place on each entry before the model is built from it.
                var historyModels = this.ServiceHelper.AuditTrailService.GetHistoryList(historyObjectId, (int)subject)
                                  .Cast<TrsHistory>()
                                  .Select(a =>
                                   {
                                       a.LogDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(a.LogDate, this._timeZoneCurrentUser);
                                       return new HistoryModel(a, this.GetString(resourceService, a.ResourceId, a.Arguments.ToArray()));
                                   }).ToList();
                // The work runs synchronously, and the result is wrapped in a completed task.
                return await Task.FromResult<List<HistoryModel>>(historyModels);
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, unlike GetArchiveHistoryList, which logs them
                // and returns an empty list.
                History.Log.Error("GetHistoryList throw error: ", ex);
                throw;
            }
        }


        /// <summary>
        /// Returns an empty list when the resource id setting is missing or when any step fails,
        /// because failures are logged and swallowed.
        /// </summary>
        public async Task<List<HistoryModel>> GetArchiveHistoryList(long[] submissionKeys)
        {
            var resourceService = this.ServiceHelper.ResourceService;
            var historyModels = new List<HistoryModel>();

            const string Prefix = "AuditTrail.Submission.";

            try
            {
                var resourcesString = ConfigurationManager.AppSettings["AuditTrail.ArchiveHistory.ResourceIds"];
                if (string.IsNullOrEmpty(resourcesString))
                {
                    return new List<HistoryModel>();
                }

                // Entries are trimmed and get the AuditTrail.Submission. prefix unless they
                // already have it, and empty entries are dropped. For example, "Created;
                // AuditTrail.Submission.Deleted" becomes AuditTrail.Submission.Created and
                // AuditTrail.Submission.Deleted.
                string[] resources = resourcesString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(x => x.Trim())
                                            .Select(x => x.StartsWith(Prefix) ? x : Prefix + x)
                                            .ToArray();

                var historyList = this.ServiceHelper.AuditTrailService.GetArchiveHistoryList(submissionKeys, resources);

                //Same Client Setting avoids server-side Timezone mixing/conflict 
                string format = this._apiUserService().GetUserDateTimeFormat(this._apiLoginService().User);
                // ActionDate is turned into display text with the user's own format after the zone
                // conversion, so callers get a string, not a DateTime.
                historyModels = historyList.Cast<TrsHistory>()
                                  .Select(a =>
                                  {
                                      HistoryModel historyModel = new HistoryModel();
                                      historyModel.Action = this.GetString(resourceService, a.ResourceId, a.Arguments.ToArray());
                                      historyModel.ActionBy = a.UserName;
                                      historyModel.ActionDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(a.LogDate, this._timeZoneCurrentUser).ToString(format);
                                      return historyModel;
                                  }).ToList();

                return await Task.FromResult<List<HistoryModel>>(historyModels);
            }
            catch (Exception ex)
            {
                History.Log.Error("GetArchiveHistoryList throw error: ", ex);
            }
            return historyModels;
        }

        /// <summary>
        /// Configurations and DatabaseConfigurations both map to ConfigureSetting, the subject that
        /// GeneralSettingsBusiness uses when it audits settings changes; any other type throws.
        /// </summary>
        SubjectType ConvertHistoryTypeToSubjectType(UserGroupType historyType)
        {
            switch (historyType)
            {
                case UserGroupType.Configurations:
                case UserGroupType.DatabaseConfigurations:
                    return SubjectType.ConfigureSetting;
                default: throw new Exception("ConvertHistoryTypeToSubjectType throw error: Can't parse HistoryType to SubjectType");
            }
        }

        /// <summary>
        /// Builds a Histories document with one Object element that holds the object's name and
        /// type, and one History element for each non-null entry.
        /// </summary>
        public async Task<XmlDocument> ExportAsXml(UserGroupType historyType, string historyObjectName, long historyObjectId)
        {
            string utcOffet = this._apiUserService().GetUTCOffet();
            string format = this._apiUserService().GetUserDateTimeFormat(this._apiLoginService().User);
            // Falls back to a 12-hour month/day/year format when the user has none.
            format = string.IsNullOrEmpty(format) ? "MM/dd/yyyy hh:mm:ss tt" : format;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Histories/>");

            XmlNode object_node = doc.CreateElement("Object");
            doc.DocumentElement.AppendChild(object_node);

            // For example, Configurations gives the type text Configurations History.
            string ResoucreType = historyType.ToString() + " History";

            this.CreateXmlNode(doc, ref object_node, "name", historyObjectName);
            this.CreateXmlNode(doc, ref object_node, "type", ResoucreType);
            var subjectType = ConvertHistoryTypeToSubjectType(historyType);
            var resourceService = this.ServiceHelper.ResourceService;

            foreach (TrsHistory history in this.ServiceHelper.AuditTrailService.GetHistoryList(historyObjectId, (int)subjectType)
                               )
            {
                if (history != null)
                {
                    XmlNode history_node = doc.CreateElement("History");
                    object_node.AppendChild(history_node);
                    DateTime logDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(history.LogDate, this._timeZoneCurrentUser);
                    // The UTC offset string from the user service follows the formatted time.
                    this.CreateXmlNode(doc, ref history_node, "datetime", logDate.ToString(format) + " " + utcOffet);
                    this.CreateXmlNode(doc, ref history_node, "user", history.UserName);
                    history_node.InnerText = this.GetString(resourceService, history.ResourceId, history.Arguments.ToArray());
                }
            }

            // The declaration is added last, before the root, so the document begins with an XML
            // 1.0 declaration that states UTF-8 encoding.
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            xmldecl.Encoding = "UTF-8";
            XmlElement root = doc.DocumentElement;
            doc.InsertBefore(xmldecl, root);

            return await Task.FromResult<XmlDocument>(doc);
        }
    }
}
