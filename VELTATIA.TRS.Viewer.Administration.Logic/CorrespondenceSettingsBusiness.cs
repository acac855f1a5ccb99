/*
 * Reads and writes three correspondence settings, each stored as XML in one application config
 * entry, and supplies pick lists for them. Each Update method rebuilds its whole entry from a list
 * and saves it through the base UpdateConfig. The matching Get method reads the entry back through
 * GetConfigByConfigEntry and parses one object per element. Document types, subtypes and units
 * come from SQL run against a docbase's dictionary tables, whose names are cached in static fields
 * after first use. Tortenex types, subtypes and classifications come from a proxy built per call
 * with the current user's DMS credential and the logged-in user.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.TortenexVault;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using VeltatiaUnity = Unity;

namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    public class CorrespondenceSettingsBusiness : BaseConfig, ICorrespondenceSettingsBusiness
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CorrespondenceSettingsBusiness));
        /// <summary>
        /// Static caches shared by all instances; an empty value means the name is not loaded yet.
        /// </summary>
        private static string _documentTypeTable = string.Empty;
        private static string _documentSubTypeTable = string.Empty;

        /// <summary>
        /// Same lazy cache the manager business keeps: one DB access per transaction flag, created
        /// on first request with the flag as constructor argument. It is virtual, so a subclass can
        /// supply its own.
        /// </summary>
        protected virtual IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            return isTransaction ?
                _dossierDBAccessWithTransaction ?? (_dossierDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>() { true }))
                : _dossierDBAccessWithoutTransaction ?? (_dossierDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>() { false }));
        }

        private IDossierDBAccess _dossierDBAccessWithTransaction = null;
        private IDossierDBAccess _dossierDBAccessWithoutTransaction = null;

        public CorrespondenceSettingsBusiness(IConfigDBAccess dbAccess, UserManagement.Entity.TrsVwrUser user) :
            base(dbAccess, user)
        {
        }

        /// <summary>
        /// Filled by Unity property injection when the object is resolved through the container;
        /// each Tortenex lookup calls it to get the logged-in user, so it must be set before those
        /// calls.
        /// </summary>
        [VeltatiaUnity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Read from the FirstDoc.DocumentTypeTable viewer setting on first use, falling back to
        /// the built-in name when that setting is missing or empty. Once set, the static field is
        /// never empty again, so later changes to the setting are not read again.
        /// </summary>
        private static string DocumentTypeTable
        {
            get
            {
                if (string.IsNullOrEmpty(_documentTypeTable))
                {
                    _documentTypeTable = ViewerAppSettings.GetViewerConfigValue<string>("FirstDoc.DocumentTypeTable", string.Empty);
                    if (string.IsNullOrEmpty(_documentTypeTable))
                    {
                        _documentTypeTable = "dict_entries";
                    }
                }

                return _documentTypeTable;
            }
        }

        /// <summary>
        /// Same pattern for the subtype table, which both the subtype and the unit queries use.
        /// </summary>
        private static string DocumentSubTypeTable
        {
            get
            {
                if (string.IsNullOrEmpty(_documentSubTypeTable))
                {
                    _documentSubTypeTable = ViewerAppSettings.GetViewerConfigValue<string>("FirstDoc.DocumentSubTypeTable", string.Empty);
                    if (string.IsNullOrEmpty(_documentSubTypeTable))
                    {
                        _documentSubTypeTable = "FDK_RELATED_DICT_VW";
                    }
                }

                return _documentSubTypeTable;
            }
        }

        /// <summary>
        /// Returns the text of each active entry in the FDRD_DOCUMENT_TYPE dictionary of the given
        /// docbase. The query has no DISTINCT, so repeated texts stay repeated. Any exception, from
        /// the query or the conversion, is logged and gives an empty list, because the assignment
        /// never happens.
        /// </summary>
        public List<string> GetDocumentType(string docbase, DmsCredential dmsCredential)
        {
            string sqlQuery = string.Format("select \"text\" from {0} where dict_name = 'FDRD_DOCUMENT_TYPE' and status='A'", DocumentTypeTable);

            List<string> documentTypeList = new List<string>();
            try
            {
                documentTypeList = ConvertDataTableToListString(DmsAccessUtil.ExecuteQuery(docbase, sqlQuery, dmsCredential));
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Unable to get document type frome docbase '{0}' due to the exception '{1}'.", docbase, ex);
            }

            return documentTypeList;
        }

        public List<string> GetDocumentSubType(string docbase, string documentType, DmsCredential dmsCredential)
        {
            // The arguments are swapped against their order in the text: {0} is the type and {1}
            // the table. Single quotes in the type are doubled so it stays one literal, e.g. A'B
            // becomes 'A''B'; a null type is formatted as an empty string, giving the condition
            // level1=''. The relation name selects the four-level type, subtype, unit, subunit
            // chain.
            string sqlQuery = string.Format(@"select distinct level2 from {1} where level1='{0}' and  status1='A' and status2='A'
                    and relation_name='FDRD_DOCUMENT_TYPE~FDRD_DOCUMENT_SUBTYPE~FDRD_DOCUMENT_UNIT~FDRD_DOCUMENT_SUBUNIT'", documentType?.Replace("'", "''"), DocumentSubTypeTable);

            List<string> documentSubTypeList = new List<string>();
            try
            {
                documentSubTypeList = ConvertDataTableToListString(DmsAccessUtil.ExecuteQuery(docbase, sqlQuery, dmsCredential));
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Unable to get document sub type frome docbase '{0}' and document type '{1}' due to the exception '{2}'.", docbase, documentType, ex);
            }

            return documentSubTypeList;
        }

        public List<string> GetDocumentUnit(string docbase, string documentType, string documentSubtype, DmsCredential dmsCredential)
        {
            // Same chain one level deeper: the type and subtype must both match and be active, and
            // the unit itself must be active too. {0} and {1} are the escaped type and subtype,
            // {2} the table.
            string sqlQuery = string.Format(@"select distinct level3 from {2} where level1='{0}' and  status1='A' 
                    and level2='{1}' and  status2='A' and status3='A'
                    and relation_name='FDRD_DOCUMENT_TYPE~FDRD_DOCUMENT_SUBTYPE~FDRD_DOCUMENT_UNIT~FDRD_DOCUMENT_SUBUNIT'", documentType?.Replace("'", "''"), documentSubtype?.Replace("'", "''"), DocumentSubTypeTable);

            List<string> documentUnitList = new List<string>();
            try
            {
                documentUnitList = ConvertDataTableToListString(DmsAccessUtil.ExecuteQuery(docbase, sqlQuery, dmsCredential));
            }
            catch (Exception ex)
            {
                _log.ErrorFormat(@"Unable to get document sunit frome docbase '{0}', document type '{1}' and document sub type '{2}' due to the exception '{3}'.", docbase, documentType, documentSubtype, ex);
            }

            return documentUnitList;
        }

        /// <summary>
        /// Takes the first column of every row as text; a DBNull cell becomes an empty string. A
        /// null table or one with no rows gives an empty list, never null.
        /// </summary>
        protected List<string> ConvertDataTableToListString(DataTable dt)
        {
            List<string> lst = new List<string>();
            if (null != dt && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    lst.Add(dr[0].ToString());
                }
            }

            return lst;
        }

        #region CorrespondenceDMSSetting
        /// <summary>
        /// Each FolderName element yields one setting, in document order; names are trimmed and
        /// then decoded with XmlConvert.DecodeName, which undoes the EncodeName used when saving.
        /// </summary>
        public List<CorrespondenceDMS> GetDMSConfigSetting()
        {
            List<CorrespondenceDMS> list = new List<CorrespondenceDMS>();
            // An empty value gives an empty list. A null entity is not handled here, unlike in the
            // Tortenex getter.
            ConfigEntity configEntity = GetConfigByConfigEntry("GARVANEX.Correspondence.DMS");
            if (!string.IsNullOrEmpty(configEntity.ConfigValue))
            {

                XmlDocument xml = new XmlDocument();
                //Keep the characters of the space
                xml.PreserveWhitespace = true;
                xml.LoadXml(configEntity.ConfigValue);
                // The absolute path requires a CorrespondenceDMS root; elements under any other
                // root are not read.
                foreach (XmlNode node in xml.DocumentElement.SelectNodes("/CorrespondenceDMS/FolderName"))
                {
                    CorrespondenceDMS setting = new CorrespondenceDMS();
                    // Trim runs before DecodeName, so an escaped space at either end of a name is
                    // kept.
                    setting.FolderName = XmlConvert.DecodeName(node.InnerText.Trim());
                    list.Add(setting);
                }
            }

            return list;
        }

        /// <summary>
        /// Writes every folder name as one FolderName element under a CorrespondenceDMS root,
        /// replacing the whole entry; an empty list saves an empty root.
        /// </summary>
        public bool UpdateDMSConfigSetting(List<CorrespondenceDMS> list)
        {
            ConfigEntity config = new ConfigEntity();
            StringBuilder sbConfig = new StringBuilder();
            sbConfig.AppendLine("<CorrespondenceDMS>");
            foreach (CorrespondenceDMS item in list)
            {
                // EncodeName turns characters not allowed in an XML name into _xHHHH_ escapes,
                // e.g. My Folder becomes My_x0020_Folder, so characters such as < and & never
                // reach the XML raw.
                sbConfig.AppendLine(string.Format("<FolderName>{0}</FolderName>", XmlConvert.EncodeName(item.FolderName)));
            }
            sbConfig.Append("</CorrespondenceDMS>");

            config.ConfigEntry = "GARVANEX.Correspondence.DMS";
            config.ConfigValue = sbConfig.ToString();
            config.ConfigType = ConfigType.Application;

            return UpdateConfig(config);
        }

        #endregion

        #region CorrespondenceFDRD Setting
        /// <summary>
        /// Each FirstDoc element becomes one entry; its children are matched by name, unknown ones
        /// are skipped and a missing one leaves that property unset. Without PreserveWhitespace the
        /// loader drops the indentation the update writes, and Trim clears whatever remains.
        /// </summary>
        public List<CorrespondenceFDRD> GetFDRDConfigSetting()
        {
            List<CorrespondenceFDRD> list = new List<CorrespondenceFDRD>();
            ConfigEntity config = GetConfigByConfigEntry("GARVANEX.Correspondence.FD");
            if (!string.IsNullOrEmpty(config.ConfigValue))
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(config.ConfigValue);
                // Unlike the DMS getter, the path is run from the document node; with an absolute
                // path the result is the same, FirstDoc elements directly under a CorrespondenceFD
                // root.
                foreach (XmlNode node in xml.SelectNodes("/CorrespondenceFD/FirstDoc"))
                {
                    CorrespondenceFDRD fdrd = new CorrespondenceFDRD();
                    foreach (XmlNode subNode in node.ChildNodes)
                    {
                        switch (subNode.Name)
                        {
                            case "Docbase":
                                fdrd.Docbase = subNode.InnerText.Trim();
                                break;
                            case "DocumentType":
                                fdrd.DocumentType = subNode.InnerText.Trim();
                                break;
                            case "DocumentSubType":
                                fdrd.DocumentSubType = subNode.InnerText.Trim();
                                break;
                            case "DocumentUnit":
                                fdrd.DocumentUnit = subNode.InnerText.Trim();
                                break;
                            default:
                                break;
                        }
                    }
                    // An entry is added even when the FirstDoc element has none of the known
                    // children.
                    list.Add(fdrd);
                }
            }

            return list;
        }

        /// <summary>
        /// The whole entry is rewritten from the list, so an empty list saves an empty root. A null
        /// property throws on Replace. The stored text reads back as it was saved.
        /// </summary>
        public bool UpdateFDRDConfigSetting(List<CorrespondenceFDRD> list)
        {
            ConfigEntity config = new ConfigEntity();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<CorrespondenceFD>");
            foreach (CorrespondenceFDRD item in list)
            {
                // Only & and < are escaped. The values are read back with Trim, so the indentation inside
                // the elements is harmless.
                sb.AppendLine(String.Format("<FirstDoc>\r\n                        <Docbase>{0}</Docbase>\r\n                        <DocumentType>{1}</DocumentType>\r\n                        <DocumentSubType>{2}</DocumentSubType>\r\n                        <DocumentUnit>{3}</DocumentUnit>\r\n                      </FirstDoc>",
                    item.Docbase.Replace("&", "&amp;").Replace("<", "&lt;"),
                    item.DocumentType.Replace("&", "&amp;").Replace("<", "&lt;"),
                    item.DocumentSubType.Replace("&", "&amp;").Replace("<", "&lt;"),
                    item.DocumentUnit.Replace("&", "&amp;").Replace("<", "&lt;")));
            }
            sb.Append("</CorrespondenceFD>");

            // Same entry name the getter reads, so a save replaces what GetFDRDConfigSetting
            // returns.
            config.ConfigEntry = "GARVANEX.Correspondence.FD";
            config.ConfigValue = sb.ToString();
            config.ConfigType = ConfigType.Application;
            return UpdateConfig(config);
        }

        #endregion

        #region Tortenex Correspondence Setting
        /// <summary>
        /// When the entry does not exist it is created with an empty CorrespondenceVV root; a
        /// failed AddConfig returns null, while success returns an empty list. Callers must tell
        /// null, meaning the entry could not be created, from an empty list.
        /// </summary>
        public List<CorrespondenceTortenex> GetTortenexConfigSetting()
        {
            List<CorrespondenceTortenex> list = new List<CorrespondenceTortenex>();
            ConfigEntity config = GetConfigByConfigEntry("GARVANEX.Correspondence.VV");
            if (config == null)
            {
                config = new ConfigEntity();
                config.ConfigEntry = "GARVANEX.Correspondence.VV";
                config.ConfigType = ConfigType.Application;
                config.ConfigValue = "<CorrespondenceVV></CorrespondenceVV>";
                if (!AddConfig(config))
                {
                    return null;
                }
            }
            else
            {
                XmlDocument xml = new XmlDocument();
                //Keep the characters of the space
                xml.PreserveWhitespace = true;
                xml.LoadXml(config.ConfigValue);
                // The absolute path means only TortenexVault elements directly under a
                // CorrespondenceVV root are read.
                foreach (XmlNode node in xml.DocumentElement.SelectNodes("/CorrespondenceVV/TortenexVault"))
                {

                    CorrespondenceTortenex tortenex = new CorrespondenceTortenex();
                    // Child elements map by name to Volume, Type, SubType and Classification; with
                    // whitespace preserved, the indentation text nodes between them reach the
                    // default branch and are ignored.
                    foreach (XmlNode subNode in node.ChildNodes)
                    {
                        switch (subNode.Name)
                        {
                            case "Volume":
                                tortenex.Volume = subNode.InnerText.Trim();
                                break;
                            case "Type":
                                tortenex.Type = subNode.InnerText.Trim();
                                break;
                            case "SubType":
                                tortenex.SubType = subNode.InnerText.Trim();
                                break;
                            case "Classification":
                                tortenex.Classification = subNode.InnerText.Trim();
                                break;
                            default:
                                break;
                        }
                    }
                    list.Add(tortenex);
                }
            }

            return list;
        }

        /// <summary>
        /// Rebuilds the whole VV entry from the list. Volume and Type use plain Replace, so a null
        /// there throws; SubType and Classification use ?., so a null formats as an empty element
        /// and reads back as an empty string, e.g. a null SubType is saved as
        /// &lt;SubType&gt;&lt;/SubType&gt; and returned as an empty string.
        /// </summary>
        public bool UpdateTortenexConfigSetting(List<CorrespondenceTortenex> list)
        {
            ConfigEntity config = new ConfigEntity();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<CorrespondenceVV>");
            foreach (CorrespondenceTortenex item in list)
            {
                // The first child is indented with tabs and the rest with spaces; the getter trims
                // every value, so neither reaches the objects.
                sb.AppendLine(string.Format("<TortenexVault>\r\n\t\t\t\t\t\t<Volume>{0}</Volume>\r\n                        <Type>{1}</Type>\r\n                        <SubType>{2}</SubType>\r\n                        <Classification>{3}</Classification>\r\n                      </TortenexVault>",
                    item.Volume.Replace("&", "&amp;").Replace("<", "&lt;"),
                    item.Type.Replace("&", "&amp;").Replace("<", "&lt;"),
                    item.SubType?.Replace("&", "&amp;").Replace("<", "&lt;"),
                    item.Classification?.Replace("&", "&amp;").Replace("<", "&lt;")));
            }
            sb.Append("</CorrespondenceVV>");

            config.ConfigEntry = "GARVANEX.Correspondence.VV";
            config.ConfigValue = sb.ToString();
            config.ConfigType = ConfigType.Application;

            return UpdateConfig(config);
        }

        /// <summary>
        /// Builds a proxy for the volume from the current user's DMS credential and the logged-in
        /// user, calls the all-types API and returns its types only when CheckResponse passes;
        /// otherwise the list is empty.
        /// </summary>
        public List<VaultType> GetTortenexTypes(string volume)
        {
            List<VaultType> list = new List<VaultType>();
            // The as cast gives null when the login service user is not a TrsUser, and that null
            // is passed on to the proxy unchanged.
            var user = GetServiceHelper().LoginService.User as TRS.Common.Security.Base.TrsUser;
            var dmsCredential = DmsAccessUtil.CreateDmsCredential(this.CurrentUser);
            TortenexProxy proxy = new TortenexProxy(dmsCredential, volume, user);
            var types = proxy.GetRequest<VaultTypes>(TortenexApi.GetAllTypes);
            if (types.CheckResponse())
            {
                list.AddRange(types.Types);
            }
            return list;
        }
        /// <summary>
        /// Unlike the type lookup, the request goes to the full URL the caller passes rather than
        /// to a named API; the volume is still given to the proxy.
        /// </summary>
        public List<VaultSubType> GetTortenexSubTypes(string volume, string url)
        {
            List<VaultSubType> list = new List<VaultSubType>();
            var dmsCredential = DmsAccessUtil.CreateDmsCredential(this.CurrentUser);
            var user = GetServiceHelper().LoginService.User as TRS.Common.Security.Base.TrsUser;
            TortenexProxy proxy = new TortenexProxy(dmsCredential, volume, user);
            var subTypes = proxy.GetRequestByFullUrl<VaultSubTypes>(url);
            if (subTypes.CheckResponse())
            {
                list.AddRange(subTypes.SubTypes);
            }
            return list;
        }
        /// <summary>
        /// Same pattern as GetTortenexSubTypes. A failed response gives an empty list.
        /// </summary>
        public List<VaultClassification> GetTortenexClassifications(string volume, string url)
        {
            List<VaultClassification> list = new List<VaultClassification>();
            var dmsCredential = DmsAccessUtil.CreateDmsCredential(this.CurrentUser);
            var user = GetServiceHelper().LoginService.User as TRS.Common.Security.Base.TrsUser;
            TortenexProxy proxy = new TortenexProxy(dmsCredential, volume, user);
            var classifications = proxy.GetRequestByFullUrl<VaultClassifications>(url);
            if (classifications.CheckResponse())
            {
                list.AddRange(classifications.Classifications);
            }
            return list;
        }
        #endregion
    }
}
