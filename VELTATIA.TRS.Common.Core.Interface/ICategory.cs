/*
 * Category contract backed by a WCF domain object; it is IComparable so categories can be sorted,
 * holds its products, and can be listed per user or fetched by name.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface ICategory : INamedObject, IComparable, Common.Data.Interface.IWCFObject<global::VELTATIA.TRS.Common.Data.Domain.IpubExplorer>
	{
		CollectionBase Products{get;set;}
		PubExplorerType PubExplorerType { get; }
		CollectionBase GetCategoryList(IUser user);
		ICategory GetCategory(string ctgName);
		ICategory GetCategoryByName(string name);
	}
}
