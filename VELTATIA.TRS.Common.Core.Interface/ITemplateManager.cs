/*
 * Contract for looking up eCTD templates by id, name, category, type and version. It also walks
 * their parent and child links, resolves root and node-extension templates for a schema or folder
 * node, and keeps a cache of templates. On the generic methods, T must be a class with a
 * parameterless constructor, which lets a lookup create instances of the concrete template type.
 */
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface ITemplateManager
	{
		IEnumerable<IEctdTemplate> GetAllEctdTemplates();
		IEctdTemplate GetEctdTemplateById<T>(long id) where T : class, IEctdTemplate, new();
		IEctdTemplate GetEctdTemplateByName<T>(string templateName) where T : class, IEctdTemplate, new();

		/// <summary>
		/// Gets ectd templates.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="templateType">type</param>
		/// <param name="version">version</param>
		/// <param name="parentTemplateNodeId">parent template node id</param>
		/// <returns></returns>
		IEnumerable<IEctdTemplate> GetEctdTemplates<T>(string templateType, string version, string parentTemplateNodeId) where T : class, IEctdTemplate, new();

		/// <summary>
		/// Gets ectd templates.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="templateType">type</param>
		/// <param name="version">version</param>
		/// <returns></returns>
		IEnumerable<IEctdTemplate> GetEctdTemplates<T>(string templateType, string version) where T : class, IEctdTemplate, new();

		/// <summary>
		/// Gets ectd templates.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="category">category</param>
		/// <returns></returns>
		IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory<T>(string category) where T : class, IEctdTemplate, new();

		/// <summary>
		/// Gets ectd templates.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="category">category</param>
		/// <param name="type">type</param>
		/// <param name="version">version</param>
		/// <returns></returns>
		IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory<T>(string category, string type, string version) where T : class, IEctdTemplate, new();
		/// <summary>
		/// Two overloads: one finds the template by name under a given parent template, the other
		/// by name plus type and version.
		/// </summary>
		IEctdTemplate GetEctdTemplate<T>(string category, string templateName, IEctdTemplate parentTemplate) where T : class, IEctdTemplate, new();
		IEctdTemplate GetEctdTemplate<T>(string category, string templateName, string type, string version) where T : class, IEctdTemplate, new();
		/// <summary>
		/// When no version is given, "1.0" is used.
		/// </summary>
		IEctdTemplate GetNodeExtensionTemplate<T>(string version = "1.0") where T : class, IEctdTemplate, new();
		IEctdTemplate GetParent<T>(T ectdTemplate) where T : class, IEctdTemplate, new();
		IEnumerable<IEctdTemplate> GetChildren<T>(T ectdTemplate) where T : class, IEctdTemplate, new();
		IEnumerable<ITemplate> RootTemplates { get; }
		IEnumerable<ITemplate> NodeExtensionTemplates { get; }
		/// <summary>
		/// Singular counterpart to NodeExtensionTemplates; it returns one template rather than a
		/// sequence.
		/// </summary>
		ITemplate NodeExtensionTemplate { get; }
		ITemplateNode GetTemplateNode(IFolderNode folderNode);
		ITemplate GetRootTemplate(ISchemaInfo schemaInfo);
		/// <summary>
		/// Returns an array filtered by category, whereas GetRootTemplate returns a single template
		/// for the schema.
		/// </summary>
		ITemplate[] SelectRootTemplates(ISchemaInfo schemaInfo, string category);

		/// <summary>
		/// Template管理工具新增/复制/删除Template之后,需要调用该方法
		/// </summary>
		void UpdateEctdTemplateSchemaTimeStamp();
		/// <summary>
		/// Same signature as GetEctdTemplateById, but named as the variant that skips the cache.
		/// </summary>
		IEctdTemplate GetEctdTemplateByIdNoCache<T>(long id) where T : class, IEctdTemplate, new();
		void AddCacheTemplate(IEctdTemplate ectdTemplate);
		List<IEctdTemplate> GetCacheTemplate();
		DataSet GetDataSetTemplate();
		DataSet GetAllDBTemplates();
		/// <summary>
		/// Returns void rather than a Task, so a caller cannot await the refresh or observe when it
		/// ends.
		/// </summary>
		void RefreshCacheAsync();
	}
}
