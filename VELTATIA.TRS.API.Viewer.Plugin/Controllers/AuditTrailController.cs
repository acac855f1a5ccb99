/*
 * Exposes the audit trail over HTTP: Add writes one entry, and two report endpoints return
 * records, either one page at a time or all that match. The report endpoints copy the posted
 * condition into the entity condition. They then rewrite the action type and object type filters
 * from text into comma-separated lists of enum ids, using GetActionTypeId and GetObjectTypeId,
 * before calling AuditTrailBusiness. Both id helpers use negative markers for the is-empty and
 * not-empty filter types. Any exception in an endpoint is logged and answered with status 502.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Security.Base;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using VELTATIA.TRS.API.Viewer.Plugin.Models.AuditTrail;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Entity;
using System.ComponentModel;
using Microsoft.Extensions.Localization;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    /// <summary>
    /// Routes resolve under api/viewer/AuditTrail, and each action adds its own segment.
    /// </summary>
    [Route("api/viewer/[controller]")]
    public class AuditTrailController : ViewerBaseController
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(AuditTrailController));
        const string SORT_COLUMN_NAME = "SortColumnName";
        const string SORT_TYPE = "SortType";
        const string ASDENDING = "Asc";
        const string DESCENDING = "Desc";

        /// <summary>
        /// Negative markers written into an id list in place of enum ids for the is-empty and
        /// not-empty filter types.
        /// </summary>
        const int FILTERTYPE_NOTISEMPTY = -1;
        const int FILTERTYPE_ISEMPTY = -2;
        public AuditTrailController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {

        }

        [HttpPost]
        [Route("Add")]
        public async Task<IActionResult> Add([FromBody] Models.AuditTrail.AuditTrail obj)
        {
            IActionResult ret;
            int result = -1;
            try
            {
                // When a viewer user with a name is signed in, their full name replaces the posted
                // user name; otherwise the posted name is kept.
                if(CurrentVwrUser != null && !string.IsNullOrEmpty(CurrentVwrUser.Name))
                {
                    obj.UserName = CurrentVwrUser.FullName;
                }
                // A missing audit time is filled with the server's local time.
                var auditTrailEntity = new VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailEntity
                {
                    UserName = obj.UserName,
                    AuditDateTime = obj.AuditDateTime ?? DateTime.Now,
                    ActionType = obj.ActionType,
                    ObjectType = obj.ObjectType,
                    Description = obj.Description,
                    Parameters = obj.Parameters,
                };
                ret = null;
                // The int returned by AuditTrailBusiness.Add becomes the body of the 200 response.
                result = AuditTrailBusiness.Add(auditTrailEntity);
                // The response object is created inside a started task and read only after that
                // task is awaited, so ret is set before it is returned.
                await Task.Factory.StartNew(() =>
                {
                    ret = Ok(result);
                });
            }
            catch (Exception err)
            {
                // Any failure, including one in the business call, is logged and answered with
                // 502.
                _log.Error("Failed to add audti trail into database", err);
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
            return ret;
        }

        [HttpPost]
        [Route("GetAuditTrailRecordByPaging")]
        public async Task<IActionResult> GetAuditTrailRecordByPaging([FromBody] AuditTrailReportPagingCondition condition)
        {
            IActionResult ret;
            try
            {

                var result = new VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReport();
                VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReportPagingCondition entityCondition = new VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReportPagingCondition();
                entityCondition.PageSize = condition.PageSize;
                entityCondition.PageIndex = condition.PageIndex;
                entityCondition.SortColumn = condition.SortColumn;
                entityCondition.SortType = condition.SortType;
                entityCondition.UserName = condition.UserName;
                entityCondition.ActionType = condition.ActionType;
                entityCondition.ObjectType = condition.ObjectType;
                entityCondition.FromDate = condition.FromDate;
                entityCondition.ToDate = condition.ToDate;

                // Each posted filter is copied into the entity form. A null filter list throws,
                // which ends in 502.
                condition.FilterObjectList.ForEach(item =>
                {
                    entityCondition.FilterObjectList.Add(new VELTATIA.TRS.Viewer.Entity.Report.FilterObject()
                    {
                        ColumnName = item.ColumnName,
                        DataType = item.DataType,
                        Type = item.Type,
                        Value = item.Value
                    });
                });

                // Filters are taken by position: the fourth holds the object type and the third
                // the action type, and their text is replaced by a list of enum ids. For example,
                // Equals "Export" in the third filter becomes the id of ActionType.Export alone. A
                // list with fewer than four filters throws, which ends in 502.
                entityCondition.FilterObjectList[3].Value = GetObjectTypeId(entityCondition.FilterObjectList[3].Value, entityCondition.FilterObjectList[3].Type);
                entityCondition.FilterObjectList[2].Value = GetActionTypeId(entityCondition.FilterObjectList[2].Value, entityCondition.FilterObjectList[2].Type);

                ret = null;
                // The paged query receives the converted condition, including its page size and
                // page index.
                result = AuditTrailBusiness.GetAuditTrailRecordByPaging(entityCondition);
                await Task.Factory.StartNew(() =>
                {
                    ret = Ok(result);
                });
            }
            catch (Exception err)
            {
                _log.Error("Fail to get AuditTrail Report", err);
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
            return ret;
        }

        /// <summary>
        /// Does the same conversion as the paged report, except that page size and page index are
        /// not copied from the request.
        /// </summary>
        [HttpPost]
        [Route("GetAllAuditTrailRecord")]
        public async Task<IActionResult> GetAllAuditTrailRecord([FromBody] AuditTrailReportPagingCondition condition)
        {
            IActionResult ret;
            try
            {

                var result = new VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReport();
                VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReportPagingCondition entityCondition = new VELTATIA.TRS.Viewer.AuditTrail.Entity.AuditTrailReportPagingCondition();
                entityCondition.SortColumn = condition.SortColumn;
                entityCondition.SortType = condition.SortType;
                entityCondition.UserName = condition.UserName;
                entityCondition.ActionType = condition.ActionType;
                entityCondition.ObjectType = condition.ObjectType;
                entityCondition.FromDate = condition.FromDate;
                entityCondition.ToDate = condition.ToDate;

                condition.FilterObjectList.ForEach(item =>
                {
                    entityCondition.FilterObjectList.Add(new VELTATIA.TRS.Viewer.Entity.Report.FilterObject()
                    {
                        ColumnName = item.ColumnName,
                        DataType = item.DataType,
                        Type = item.Type,
                        Value = item.Value
                    });
                });
                // Converts the object type and action type filters by position, exactly as the
                // paged report does.
                entityCondition.FilterObjectList[3].Value = GetObjectTypeId(entityCondition.FilterObjectList[3].Value, entityCondition.FilterObjectList[3].Type);
                entityCondition.FilterObjectList[2].Value = GetActionTypeId(entityCondition.FilterObjectList[2].Value, entityCondition.FilterObjectList[2].Type);

                ret = null;
                result = AuditTrailBusiness.GetAllAuditTrailRecord(entityCondition);
                await Task.Factory.StartNew(() =>
                {
                    ret = Ok(result);
                });
            }
            catch (Exception err)
            {
                _log.Error("Fail to get AuditTrail Report", err);
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
            return ret;
        }

        /// <summary>
        /// A text filter is compared with each ActionType member name, ignoring case, and the ids
        /// of the members that pass are joined with commas.
        /// </summary>
        public string GetActionTypeId(string value, FilterType filterType)
        {
            List<int> resultList = new List<int>();
            // Ids come out in the order Enum.GetValues returns the members.
            foreach (ActionType actionType in Enum.GetValues(typeof(ActionType)))
            {
                switch (filterType)
                {
                    case FilterType.Contains:
                        // Contains and NotContains lower-case both sides, while the other text
                        // types compare with invariant-culture, case-insensitive rules. All text
                        // types need a non-null value.
                        if (actionType.ToString().ToLower().Contains(value.ToLower()))
                        {
                            resultList.Add((int)actionType);
                        }
                        break;
                    case FilterType.NotContains:
                        if (!actionType.ToString().ToLower().Contains(value.ToLower()))
                        {
                            resultList.Add((int)actionType);
                        }
                        break;
                    case FilterType.EndWith:
                        if (actionType.ToString().EndsWith(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultList.Add((int)actionType);
                        }
                        break;
                    case FilterType.StartWith:
                        if (actionType.ToString().StartsWith(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultList.Add((int)actionType);
                        }
                        break;
                    case FilterType.Equals:
                        if (actionType.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultList.Add((int)actionType);
                        }
                        break;
                    case FilterType.NotEqual:
                        if (!actionType.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultList.Add((int)actionType);
                        }
                        break;

                    // The empty markers ignore the value and are added once per enum member, so an
                    // enum with three members gives "-2,-2,-2".
                    case FilterType.IsEmpty:
                        resultList.Add(FILTERTYPE_ISEMPTY);
                        break;
                    case FilterType.NotIsEmpty:
                        resultList.Add(FILTERTYPE_NOTISEMPTY);
                        break;
                }
            }
            // A text that matches no member, such as Equals "xyz", yields "-2" instead of an empty
            // list.
            if (resultList.Count == 0)
            {
                resultList.Add(FILTERTYPE_ISEMPTY);
            }
            // For example, ids 1 and 4 are joined as "1,4".
            return String.Join(",", resultList.Select(i => i.ToString()).ToArray());
        }
        /// <summary>
        /// Applies the same mapping to the members of ObjectType, with the same markers and the
        /// same "-2" when nothing matches.
        /// </summary>
        public string GetObjectTypeId(string value, FilterType filterType)
        {
            List<int> resultList = new List<int>();
            foreach (VELTATIA.TRS.Viewer.Entity.ObjectType objectType in Enum.GetValues(typeof(VELTATIA.TRS.Viewer.Entity.ObjectType)))
            {
                switch (filterType)
                {
                    case FilterType.Contains:
                        if (objectType.ToString().ToLower().Contains(value.ToLower()))
                        {
                            resultList.Add((int)objectType);
                        }
                        break;
                    case FilterType.NotContains:
                        if (!objectType.ToString().ToLower().Contains(value.ToLower()))
                        {
                            resultList.Add((int)objectType);
                        }
                        break;
                    case FilterType.EndWith:
                        if (objectType.ToString().EndsWith(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultList.Add((int)objectType);
                        }
                        break;
                    case FilterType.StartWith:
                        if (objectType.ToString().StartsWith(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultList.Add((int)objectType);
                        }
                        break;
                    case FilterType.Equals:
                        if (objectType.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultList.Add((int)objectType);
                        }
                        break;
                    case FilterType.NotEqual:
                        if (!objectType.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            resultList.Add((int)objectType);
                        }
                        break;

                    case FilterType.IsEmpty:
                        resultList.Add(FILTERTYPE_ISEMPTY);
                        break;
                    case FilterType.NotIsEmpty:
                        resultList.Add(FILTERTYPE_NOTISEMPTY);
                        break;
                }
            }
            if (resultList.Count == 0)
            {
                resultList.Add(FILTERTYPE_ISEMPTY);
            }
            return String.Join(",", resultList.Select(i => i.ToString()).ToArray());
        }

        /// <summary>
        /// Writes a debug line that puts the extra text between "Token is invalid. " and a closing
        /// period.
        /// </summary>
        protected void ProcessInvalidToken(string additionMessage = "")
        {
            _log.Debug("Token is invalid. " + additionMessage + ".");
        }
    }
}
