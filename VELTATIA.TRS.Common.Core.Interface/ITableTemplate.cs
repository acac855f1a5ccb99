using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// A table template kept as a publication template and compared through IComparable, so lists
	/// of them can be sorted.
	/// </summary>
	public interface ITableTemplate : IPubTemplate, IComparable, IWCFObject<IpubTemplate>
	{
		CollectionBase GetTableTemplateList();
		/// <summary>
		/// Lists the publications that use this template, for checking before it is deleted or
		/// edited.
		/// </summary>
		CollectionBase AllPublicationsUsingThisTable();
		/// <summary>
		/// Loads several templates in one call; an empty key array gives an empty result.
		/// </summary>
		CollectionBase GetTableTemplateBykeys(long[] keys);

		/// <summary>
		/// Creates a new template object according to the given template file
		/// </summary>
		/// <param name="sourceContent"></param>
		/// <returns></returns>
		ITableTemplate CreateTableTemplate(DmsContent sourceContent);

		/// <summary>
		/// Delete table items from database.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="existTable"></param>
		/// <returns></returns>
		bool DeleteTableTemplate(long key, bool existTable);
		/// <summary>
		/// Takes a table id rather than a template key.
		/// </summary>
		CollectionBase GetAllPublicationsUsingTOCTableTmp(long tableId);

		/// <summary>
		/// Removes the object (and components) both from memory and from the persistent data layer.
		/// </summary>
		void Remove();

		/// <summary>
		/// Edit the table template.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="sourceContent"></param>
		/// <returns></returns>
		ITableTemplate EditTable(long key, DmsContent sourceContent);
	}
}
