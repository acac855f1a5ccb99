using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.Viewer.AuditTrail.Service.Impl
{
    /// <summary>
    /// Writes and reads the viewer's audit trail. The description format of an action comes from
    /// the audit trail description file (description elements with name and value; the name is
    /// matched without leading dots and case), read once a process.
    /// </summary>
    public class AuditTrailService : BaseService, IAuditTrailService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Lazy<Dictionary<string, string>> Descriptions = new Lazy<Dictionary<string, string>>(LoadDescriptions);

        public int Add(AuditTrailEntity auditTrail)
        {
            try
            {
                if (auditTrail.AuditDateTime == null)
                {
                    auditTrail.AuditDateTime = DateTime.Now;
                }
                if (string.IsNullOrEmpty(auditTrail.UserName))
                {
                    auditTrail.UserName = CurrentUser?.Name;
                }
                return (int)CreateDBAccess().Add(auditTrail);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot add the audit trail entry.", ex);
                throw;
            }
            finally
            {
                ProcessServiceOperationCompleted();
            }
        }

        public string GetConfiguration(string action)
        {
            var key = (action ?? string.Empty).TrimStart('.').ToLowerInvariant();
            return Descriptions.Value.TryGetValue(key, out var description) ? description : string.Empty;
        }

        public AuditTrailReport GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition)
        {
            try
            {
                return CreateDBAccess().GetAuditTrailRecordByPaging(condition);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get the audit trail report.", ex);
                throw;
            }
            finally
            {
                ProcessServiceOperationCompleted();
            }
        }

        private static IAuditTrailDBAccess CreateDBAccess()
        {
            return DIContainerAccess.Instance.Resolve<IAuditTrailDBAccess>(new List<object> { false });
        }

        private static Dictionary<string, string> LoadDescriptions()
        {
            var descriptions = new Dictionary<string, string>();
            var path = TemplatePath.AuditTrailDescriptionFormatConfigPath;
            if (!File.Exists(path))
            {
                Log.WarnFormat("No audit trail description file at {0}", path);
                return descriptions;
            }
            try
            {
                foreach (var element in XDocument.Load(path).Descendants("description"))
                {
                    var key = (element.Attribute("name")?.Value ?? string.Empty).TrimStart('.').ToLowerInvariant();
                    if (key.Length > 0)
                    {
                        descriptions[key] = element.Attribute("value")?.Value ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("The audit trail description file cannot be read.", ex);
            }
            return descriptions;
        }
    }
}
