/*
 * Reads and writes submission gateway settings and per-center settings as XML strings stored in
 * config entries, using the BaseConfig helpers. The gateway settings live under one fixed entry.
 * Each center lives under an entry made of a fixed prefix plus the center name; it is saved by
 * config key but read and removed by entry name. Save methods build the XML by hand, and the
 * readers parse it back with XDocument, trimming only the gateway fields. The save and remove
 * methods turn any exception into false.
 */
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    public class AdminSubmissionGatewayBusiness : BaseConfig, IAdminSubmissionGatewayBusiness
    {
        public AdminSubmissionGatewayBusiness(IConfigDBAccess dbAccess, TrsVwrUser user) : base(dbAccess, user)
        {

        }
        /// <summary>
        /// Returns an empty model when the entry is missing or has an empty value, and leaves a
        /// field null when its element is absent. Malformed XML makes XDocument.Parse throw, and
        /// nothing here catches it.
        /// </summary>
        public AdminSubmissionGatewayModel GetAdminSubmissionGatewayConfig()
        {
            ConfigEntity configEntity = GetConfigByConfigEntry("VELTATIA.Submission.GetWay");
            AdminSubmissionGatewayModel model = new AdminSubmissionGatewayModel();
            if (!string.IsNullOrEmpty(configEntity?.ConfigValue))
            {
                var doc = XDocument.Parse(configEntity?.ConfigValue);
                var root = doc.Root;
                model.APIHost = root.Element("APIHost")?.Value?.Trim();
                model.ClientId = root.Element("ClientId")?.Value?.Trim();
                model.ClientSecret = root.Element("ClientSecret")?.Value?.Trim();
                model.Email = root.Element("Email")?.Value?.Trim();
            }
            return model;
        }

        /// <summary>
        /// Example: APIHost "h&amp;1" is written as "&lt;APIHost&gt;h&amp;amp;1&lt;/APIHost&gt;".
        /// The whole value is wrapped in an AdminSubmissionGatewayModel root element, which the
        /// reader does not check by name.
        /// </summary>
        public bool SaveAdminSubmissionGateWay(AdminSubmissionGatewayModel model)
        {
            try
            {
                StringBuilder strXml = new StringBuilder();
                ConfigEntity entity = new ConfigEntity();

                strXml.AppendLine("<AdminSubmissionGatewayModel>");
                // Only '&' and '<' are escaped for XML. A null field writes an empty element.
                strXml.AppendLine($@"<APIHost>{model.APIHost?.Replace("&", "&amp;").Replace("<", "&lt;")}</APIHost>
				<ClientId>{model.ClientId?.Replace("&", "&amp;").Replace("<", "&lt;")}</ClientId>
				<ClientSecret>{model.ClientSecret?.Replace("&", "&amp;").Replace("<", "&lt;")}</ClientSecret>
				<Email>{model.Email?.Replace("&", "&amp;").Replace("<", "&lt;")}</Email>");
                strXml.Append("</AdminSubmissionGatewayModel>");

                entity.ConfigEntry = "VELTATIA.Submission.GetWay";
                entity.ConfigType = ConfigType.String;
                entity.ConfigValue = strXml.ToString();

                // Whether to update or add is decided by the fixed entry name. UpdateConfig's
                // result is not used, so true means only that no exception was thrown.
                ConfigEntity itemUpdate = GetConfigByConfigEntry("VELTATIA.Submission.GetWay");
                if (itemUpdate != null)
                {
                    UpdateConfig(entity);
                    return true;
                }

                AddConfig(entity);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Collects every entry that starts with the center prefix and skips any with a blank
        /// value. If any single value fails to parse, the whole method returns null rather than a
        /// partial list.
        /// </summary>
        public List<FdaEsgCenterModel> GetFdaEsgCentersConfig() 
        {
            var listResult = new List<FdaEsgCenterModel>();
            var configs = base.GetConfigsByPrefix("VELTATIA.SubmissionGateWay.Center");

            foreach (var config in configs)
            {
                if (string.IsNullOrWhiteSpace(config.ConfigValue))
                    continue;

                try
                {
                    var doc = XDocument.Parse(config.ConfigValue);
                    var root = doc.Root;
                    var cfg = new FdaEsgCenterModel   
                    {
                        ConfigKey = config.ConfigKey,
                        Center = root.Element("Center")?.Value,
                        Description = root.Element("Description")?.Value,
                        SubmissionTypes = root.Element("SubmissionTypes")?.Elements("Type")
                            .Select(x =>
                                new FdaEsgSubmissionType
                                {
                                    Subtype = x.Value,
                                    InActive = string.Equals(x.Attribute("inactive")?.Value, "true", StringComparison.OrdinalIgnoreCase)
                                }
                                ).ToList() ?? new List<FdaEsgSubmissionType>(),
                        InActive = string.Equals(root.Element("Center")?.Attribute("inactive")?.Value, "true", StringComparison.OrdinalIgnoreCase)
                    };

                    listResult.Add(cfg);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return listResult;
        }

        /// <summary>
        /// The entry name is built from model.Center. Existence is checked by ConfigKey, not by
        /// entry name, so a model whose key matches a stored row goes to UpdateConfigEntry even if
        /// Center has changed.
        /// </summary>
        public bool SaveFdaEsgCenter(FdaEsgCenterModel model)
        {
            try
            {
                string configEntry = "VELTATIA.SubmissionGateWay.Center." + model.Center;
                ConfigEntity entity = new ConfigEntity();

                StringBuilder strXml = new StringBuilder();
                strXml.AppendLine("<FdaEsgCenterModel>");
                // Example: InActive true with Center "X" writes "<Center
                // inactive=\"true\">X</Center>". The attribute is omitted entirely when InActive
                // is false.
                var centerInactiveAttr = model.InActive
                    ? " inactive=\"true\""
                    : "";
                strXml.AppendLine($"<Center{centerInactiveAttr}>{model.Center?.Replace("&", "&amp;").Replace("<", "&lt;")}</Center>");
                strXml.AppendLine($"<Description>{model.Description?.Replace("&", "&amp;").Replace("<", "&lt;")}</Description>");

                strXml.AppendLine("<SubmissionTypes>");
                if (model.SubmissionTypes != null)
                {
                    foreach (var t in model.SubmissionTypes)
                    {
                        // A null item in SubmissionTypes writes an empty "<Type></Type>", which
                        // reads back as an active subtype with an empty value.
                        var typeInactiveAttr = t?.InActive == true
                            ? " inactive=\"true\""
                            : "";
                        strXml.AppendLine($"<Type{typeInactiveAttr}>{t?.Subtype?.Replace("&", "&amp;").Replace("<", "&lt;")}</Type>");
                    }
                }
                strXml.AppendLine("</SubmissionTypes>");
                strXml.AppendLine("</FdaEsgCenterModel>");

                entity.ConfigEntry = configEntry;
                entity.ConfigType = ConfigType.String;
                entity.ConfigValue = strXml.ToString();
                entity.ConfigKey = model.ConfigKey;

                ConfigEntity itemUpdate = GetConfigByConfigKey(model.ConfigKey);
                if (itemUpdate != null)
                {
                    return UpdateConfigEntry(entity);
                }

                return AddConfig(entity);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks the center up by entry name and returns false when no such entry exists, without
        /// touching storage.
        /// </summary>
        public bool RemoveFdaEsgCenter(string center)
        {
            try
            {
                string configEntry = "VELTATIA.SubmissionGateWay.Center." + center;

                ConfigEntity itemDelete = GetConfigByConfigEntry(configEntry);

                if (itemDelete != null)
                {
                    return DeleteConfig(itemDelete);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a default model, not null, when the entry is missing. Parse errors propagate to
        /// the caller. The field mapping matches GetFdaEsgCentersConfig.
        /// </summary>
        public FdaEsgCenterModel GetESGConfigByCenter(string center)
        {
            var fdaEsgCenterModel = new FdaEsgCenterModel();

            string configEntry = "VELTATIA.SubmissionGateWay.Center." + center;
            var config = GetConfigByConfigEntry(configEntry);
            if (config != null)
            {
                var doc = XDocument.Parse(config.ConfigValue);
                var root = doc.Root;
                fdaEsgCenterModel = new FdaEsgCenterModel
                {
                    ConfigKey = config.ConfigKey,
                    Center = root.Element("Center")?.Value,
                    Description = root.Element("Description")?.Value,
                    SubmissionTypes = root.Element("SubmissionTypes")?.Elements("Type")
                            .Select(x =>
                                new FdaEsgSubmissionType
                                {
                                    Subtype = x.Value,
                                    InActive = string.Equals(x.Attribute("inactive")?.Value, "true", StringComparison.OrdinalIgnoreCase)
                                }
                                ).ToList() ?? new List<FdaEsgSubmissionType>(),
                    InActive = string.Equals(root.Element("Center")?.Attribute("inactive")?.Value, "true", StringComparison.OrdinalIgnoreCase)
                };
            }

            return fdaEsgCenterModel;
        }
    }
}
