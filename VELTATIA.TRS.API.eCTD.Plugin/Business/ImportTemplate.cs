using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Data;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using System.Reflection;
using System.Linq;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.API.eCTD.Plugin.Models;

using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class ImportTemplate : BaseLogic, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        [Dependency]
        public Lazy<ITemplateManager> GetTemplateManager { get; set; }

        [Dependency]
        public Func<ITemplateMapping> CreateTemplateMapping { get; set; }

        [Dependency]
        public Func<AppSetting> AppSetting { get; set; }

        public async Task<ApiResult> GetTemplatesListAsync(List<string> fileNames)
        {
            var result = new ApiResult();
            foreach (var fileName in fileNames)
            {
                try
                {
                    var xmlDoc = await LoadTemplate(fileName);
                    var accept = false;
                    var type = string.Empty;

                    var header = xmlDoc.SelectSingleNode("/ectdxpress-template");
                    if (header != null)
                    {
                        accept = true;
                        type = "Template";
                    }
                    else if (xmlDoc.SelectSingleNode("/ectdxpress-mapping") != null)
                    {
                        accept = true;
                        type = "Mapping";
                    }
                    if (accept)
                    {
                        var t = new ImportTemplateModel();
                        t.Type = type;
                        t.Path = fileName;
                        result.Result.Add(t);
                    }
                }
                catch (Exception ex)
                {
                    result.Messages.Add(new ErrorMessage() { Message = ex.Message + " in file " + fileName, Type = MessageType.Error });
                }
            }
            return await Task.FromResult(result);
        }

        public async Task<ApiResult> ImportTemplatesAsync(List<ImportTemplateModel> templates, bool isUpdate, Dictionary<string, string> dictMessage)
        {
            var result = new ApiResult();
            var isLicense = true;

            foreach (var template in templates)
            {
                if ("template".Equals(template.Type, StringComparison.OrdinalIgnoreCase))
                {
                    await ImportEctdTemplateAsync(template.Path, isUpdate, result, dictMessage);
                    if (!result.Success)
                    {
                        isLicense = false;
                        break;
                    }
                }
                else if ("mapping".Equals(template.Type, StringComparison.OrdinalIgnoreCase))
                    await ImportMappingAsync(template.Path, result);
            }


            if (isLicense)
            {
                try
                {
                    ServiceHelper.TemplateManager.RefreshCacheAsync();
					ServiceHelper.TemplateManager.UpdateEctdTemplateSchemaTimeStamp();
				}
				catch (Exception ex)
                {
                    Log.Error("ImportTemplatesAsync throw an error", ex);
                }
            }
            return await Task.FromResult(result);
        }

        private string GetAttributeValue(XmlNode node, string attrName)
        {
            string result = string.Empty;
            foreach (XmlAttribute attr in node.Attributes)
            {
                if (attr.Name == attrName)
                {
                    result = attr.Value;
                    break;
                }
            }
            return result;
        }

        private async Task ImportEctdTemplateAsync(string filePath, bool isUpdate, ApiResult result, Dictionary<string, string> dictMessage)
        {
            string type = null;
            string version = null;
            string name = null;
            string category = null;
            string parentTemplateNodeID = null;
            string templateXml = null;

            try
            {
                var xmlDoc = await LoadTemplate(filePath);
                var header = xmlDoc.SelectSingleNode("/ectdxpress-template/header");
                foreach (XmlNode headerChild in header.ChildNodes)
                {
                    if (!(headerChild is XmlWhitespace))
                    {
                        switch (headerChild.Name)
                        {
                            case "specification":
                                {
                                    //type
                                    type = GetAttributeValue(headerChild, "name");
                                    //version
                                    version = GetAttributeValue(headerChild, "version");
                                    break;
                                }
                            case "template-info":
                                {
                                    //template name
                                    name = GetAttributeValue(headerChild, "name");
                                    //category
                                    category = GetAttributeValue(headerChild, "category");
                                    //parenttemplatenodeid
                                    parentTemplateNodeID = GetAttributeValue(headerChild, "parenttemplatenodeid");
                                    break;
                                }
                            default: break;
                        }
                    }
                }
                templateXml = xmlDoc.InnerXml;
            }
            catch (Exception ex)
            {
                result.Messages.Add(new ErrorMessage() { Message = ex.ToString(), Type = MessageType.Error });
                return;
            }

            var isInsert = true;
            var ectdTemplate = CreateObjectGenerator().ResolveEctdTemplate(category, type, version);
            if (ectdTemplate != null)
            {
                ectdTemplate.DataModel.Type = type;
                ectdTemplate.DataModel.Version = version;
                ectdTemplate.DataModel.TemplateName = name;
                ectdTemplate.DataModel.ParentTemplateNodeId = parentTemplateNodeID;
                ectdTemplate.DataModel.Category = category;
                ectdTemplate.DataModel.TemplateXml = templateXml;
            }
            else
            {
                result.Messages.Add(new ErrorMessage() { Message = string.Format(dictMessage["Error.Import.Template"], type), Type = MessageType.Error });
                result.Success = false;
                return;
            }

            var tempalte = ectdTemplate?.GetEctdTemplate(category, name, type, version);
            if (tempalte != null)
            {
                ectdTemplate.DataModel.TemplateKey = tempalte.DataModel.TemplateKey;
                if (isUpdate)
                {
                    ((VELTATIA.TRS.Common.Security.Interface.IDbObject)ectdTemplate).UpdateDb();
                }
                isInsert = false;
            }

            if (isInsert)
            {
                var dt = this.GetTemplateManager.Value.GetAllDBTemplates();
                var existingTemplateRow = dt.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(r => r["TemplateName"].ToString() == ectdTemplate.DataModel.TemplateName && r["Version"].ToString() == ectdTemplate.DataModel.Version && r["Type"].ToString() == ectdTemplate.DataModel.Type && r["Category"].ToString() == ectdTemplate.DataModel.Category);

                if (existingTemplateRow == null)
                {
                    ((VELTATIA.TRS.Common.Security.Interface.IDbObject)ectdTemplate).InsertDb();
                }
            }
        }

        /// <summary>
        /// Stores the template-node-to-element mappings of an ectdxpress-mapping file for its DTD type and
        /// version: a mapping already stored for the template node is updated, others are added.
        /// </summary>
        private async Task ImportMappingAsync(string filePath, ApiResult result)
        {
            try
            {
                var xmlDoc = await LoadTemplate(filePath);
                string dtdType = string.Empty, dtdVersion = string.Empty;
                foreach (XmlNode node in xmlDoc.SelectSingleNode("/ectdxpress-mapping").ChildNodes)
                {
                    if (node is XmlElement && !string.IsNullOrEmpty(GetAttributeValue(node, "dtd-type")))
                    {
                        dtdType = GetAttributeValue(node, "dtd-type");
                        dtdVersion = GetAttributeValue(node, "dtd-version");
                    }
                }
                foreach (XmlNode node in xmlDoc.SelectNodes("/ectdxpress-mapping/mappings/*"))
                {
                    var templateNodeId = GetAttributeValue(node, "templatenodeid");
                    var mapping = CreateTemplateMapping().FromTemplateNodeID(templateNodeId, dtdType, dtdVersion) ?? CreateTemplateMapping();
                    mapping.DtdType = dtdType;
                    mapping.DtdVersion = dtdVersion;
                    mapping.TemplateNodeId = templateNodeId;
                    mapping.ElementName = GetAttributeValue(node, "element");
                    if (Enum.TryParse(GetAttributeValue(node, "module"), true, out VELTATIA.TRS.Common.Data.Interface.Enums.Modules module))
                        mapping.Module = module;
                    mapping.Save();
                }
            }
            catch (Exception ex)
            {
                Log.Error("ImportMappingAsync throw exception", ex);
                result.Messages.Add(new ErrorMessage() { Message = ex.Message + " in file " + filePath, Type = MessageType.Error });
            }
        }

        public new Task<XmlDocument> LoadTemplate(string elnerenTemplate, string contentTypeFile = null)
        {
            try
            {
                IServiceHelper aServiceHelper = GetServiceHelper();
                elnerenTemplate = elnerenTemplate.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                var aDmsVolume = aServiceHelper.DmsManager.GetDmsVolumeFromFullPath(elnerenTemplate);
                if (aDmsVolume == null)
                    return null;

                if (aServiceHelper.DmsManager.LoginProcedure(aDmsVolume, null))
                {
                    // Get File content.
                    string contentType = string.Empty;
                    var aCt = string.Empty;
                    if (!string.IsNullOrEmpty(contentTypeFile))
                        contentType = contentTypeFile;
                    else
                        contentType = Path.GetExtension(elnerenTemplate).Replace(".", "");

                    var volumeName = aDmsVolume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    var index = elnerenTemplate.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).IndexOf(volumeName);
                    var elnerenFileRel = elnerenTemplate.Substring(index + aDmsVolume.Name.Length);

                    using (var dmsMetaRepository = aServiceHelper.GetDmsMetaRepository())
                    {
                        var aDmsFile = dmsMetaRepository.VolumeGetDmsFileFromPath(aDmsVolume, elnerenFileRel, contentType);

                        try
                        {
                            aCt = dmsMetaRepository.FileGetChecksumNoContentype(aDmsFile);
                            var response = dmsMetaRepository.FileGetStreamWithContentType(aDmsFile, contentType, aCt);
                            if (response.Success)
                            {
                                var results = new XmlDocument();
                                results.Load(response.Stream);
                                return Task.FromResult(results);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            throw ex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("LoadTemplate throw exception", ex);

                throw ex;
            }

            return null;
        }

        public override void Dispose()
        {
            base.Dispose();
            CreateObjectGenerator = null;
            GetTemplateManager = null;
            CreateTemplateMapping = null;
        }
    }
}
